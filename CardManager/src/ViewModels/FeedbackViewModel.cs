using System.Threading.Tasks;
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

        // True while no email address is saved: only then does the page show its email field.
        bool _noPriorEmail = true;
        public bool NoPriorEmail { get { return _noPriorEmail; } set { if (_noPriorEmail == value) { return; } _noPriorEmail = value; OnPropertyChanged("NoPriorEmail"); OnPropertyChanged("LabelEmail"); } }

        // The prompt above the email field; with a saved address (sent in place of a blank one) none is asked for.
        public string LabelEmail => NoPriorEmail ? AppResources.EmailNeededPrompt : string.Empty;

        public async Task CheckPriorEmailAsync() => NoPriorEmail = string.IsNullOrWhiteSpace(await SystemServices.GetEmailAddress());

        public ICommand SendFeedbackCommand { get; }
        public ICommand GoBackCommand { get; }

        public FeedbackViewModel()
        {
            SendFeedbackCommand = new CoreCommand(async obj =>
            {
                LoadingMessageOverlay = AppResources.SendingFeedback;
                IsLoadingOverlay = true;
                // With a saved address the field is hidden, so a blank goes and SendFeedback fills in the saved one.
                await Db.SendFeedback(new FeedbackModel { Rating = Rating, Comments = Comments, EmailAddress = NoPriorEmail ? EmailAddress : null });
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
