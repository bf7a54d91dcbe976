using System.Windows.Input;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Standard.Resx;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager
{
    /// <summary>
    /// Behind FeedbackPage and ConfirmationPage. Sending hands the rating, comments and email to
    /// DbManager.SendFeedback, which posts them or keeps them for later, then shows the thanks.
    /// </summary>
    public class FeedbackViewModel : CoreViewModel
    {
        double _rating;
        public double Rating { get { return _rating; } set { if (_rating == value) { return; } _rating = value; OnPropertyChanged("Rating"); } }

        string _comments;
        public string Comments { get { return _comments; } set { if (Equals(_comments, value)) { return; } _comments = value; OnPropertyChanged("Comments"); } }

        string _emailAddress;
        public string EmailAddress { get { return _emailAddress; } set { if (Equals(_emailAddress, value)) { return; } _emailAddress = value; OnPropertyChanged("EmailAddress"); } }

        public ICommand SendFeedbackCommand { get; }
        public ICommand GoBackCommand { get; }

        public FeedbackViewModel()
        {
            SendFeedbackCommand = new CoreCommand(async obj =>
            {
                LoadingMessageOverlay = AppResources.SendingFeedback;
                IsLoadingOverlay = true;
                await Db.SendFeedback(new FeedbackModel { Rating = Rating, Comments = Comments, EmailAddress = EmailAddress });
                IsLoadingOverlay = false;
                await AppExtensions.PopToOrCreateAsync<ConfirmationPage>();
            }, null, null);

            GoBackCommand = new CoreCommand(async obj => await Shell.Current.Navigation.PopToRootAsync(), null, null);
        }

        public override void OnViewMessageReceived(string key, object obj)
        {

        }
    }
}
