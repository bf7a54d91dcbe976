using System.ComponentModel;
using System.Linq;
using CardManager.Standard.Resx;
using CardManager.ViewModels.OnBoarding;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xamarin.Forms.Xaml;

namespace CardManager.Views.OnBoarding
{
    /// <summary>
    /// The first-run walkthrough: one slide per Boarding, faded in as it is shown; Next on the
    /// last slide reads Get Started and Skip is hidden there.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnBoardingAnimationPage : CorePage<OnBoardingAnimationViewModel>
    {
        public OnBoardingAnimationPage()
        {
            InitializeComponent();
            VM.PropertyChanged += OnViewModelPropertyChanged;
            // The first slide is set up here because no SelectedIndex change has been raised yet.
            ShowSlide();
        }

        void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(OnBoardingAnimationViewModel.SelectedIndex))
                ShowSlide();
        }

        void ShowSlide()
        {
            // With no Boardings, Count - 1 is -1, so index 0 counts as the last slide: Get Started
            // shows and Skip is hidden.
            var isLast = VM.SelectedIndex >= VM.Boardings.Count - 1;
            VM.NextButtonText = isLast ? AppResources.GetStarted : AppResources.Next;
            VM.IsSkipButtonVisible = !isLast;

            // ElementAtOrDefault gives null for an index out of range, which skips the animation
            // instead of throwing.
            if (VM.Boardings.ElementAtOrDefault(VM.SelectedIndex)?.RotatorItem is ContentView slide && slide.Content is Layout<View> layout)
            {
                foreach (var view in layout.Children)
                {
                    // Both animations start together without being awaited and run for 400 ms
                    // each.
                    view.FadeTo(1, 400);
                    view.TranslateTo(0, 0, 400);
                }
            }
        }
    }
}
