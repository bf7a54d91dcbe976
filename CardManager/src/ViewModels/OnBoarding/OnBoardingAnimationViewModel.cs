/*
 * Drives the onboarding walkthrough. The constructor builds three slides, plus a fourth on iOS,
 * and each slide gets its own item page whose binding context is that slide. Next moves
 * SelectedIndex forward until the last slide, and pressing it there leaves onboarding. Skip leaves
 * onboarding at once. Both exits go through MoveToNextPage. It marks onboarding as done and
 * replaces the application's main page: on iOS without the pro version it installs AppShell and
 * opens the purchase page, and otherwise it opens AzureLoginPage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Syncfusion.SfRotator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Models.OnBoarding;
using System.Windows.Input;
using Xamarin.Forms.CommonCore;
using CardManager.Views.OnBoarding;
using CardManager.Services;

namespace CardManager.ViewModels.OnBoarding
{
    [Preserve(AllMembers = true)]
    public class OnBoardingAnimationViewModel : CoreViewModel
    {
        ObservableCollection<Boarding> _boardings;
        string _nextButtonText;
        bool _isSkipButtonVisible;
        /// <summary>
        /// Starts at 0, the first slide, and rises only through Next.
        /// </summary>
        int _selectedIndex;
        ICommand _skipCommand;
        ICommand _nextCommand;

        public OnBoardingAnimationViewModel()
        {
            // The commands are made once here, and the bound view calls them for its buttons.
            SkipCommand = new Command(Skip);
            NextCommand = new Command(Next);

            Boardings = new ObservableCollection<Boarding>
            {
                new Boarding
                {
                    ImagePath = "add_card.png",
                    Header = Standard.Resx.AppResources.OnboardingTitle1,
                    Content = Standard.Resx.AppResources.OnboardingBody1,
                    RotatorItem = new WalkthroughItemPage()

                },
                new Boarding
                {
                    ImagePath = "track_balance.png",
                    Header = Standard.Resx.AppResources.OnboardingTitle2,
                    Content = Standard.Resx.AppResources.OnboardingBody2,
                    RotatorItem = new WalkthroughItemPage()
                },
                new Boarding
                {
                    ImagePath = "edit_photo.png",
                    Header = Standard.Resx.AppResources.OnboardingTitle3,
                    Content = Standard.Resx.AppResources.OnboardingBody3,
                    RotatorItem = new WalkthroughItemPage()
                }
            };

            // Only iOS gets the fourth slide, so the slide count differs by platform; for this
            // reason Next counts the rotator's items instead of using a fixed number.
            if(Device.RuntimePlatform == Device.iOS)
            {
                Boardings.Add(new Boarding
                {
                    ImagePath = "apple_wallet.png",
                    Header = Standard.Resx.AppResources.OnboardingTitle4,
                    Content = Standard.Resx.AppResources.OnboardingBody4,
                    RotatorItem = new WalkthroughItemPage()
                });
            }

            // Each item page is bound to its own Boarding, so each page shows that slide's image,
            // header and content.
            foreach (Boarding boarding in Boardings)
                boarding.RotatorItem.BindingContext = boarding;
        }

        #region relays
        public ObservableCollection<Boarding> Boardings
        {
            get => _boardings;
            set
            {
                // Unchanged values return early so no needless PropertyChanged is raised; the
                // other setters follow the same pattern.
                if (Equals(_boardings, value))
                {
                    return;
                }

                _boardings = value;
                OnPropertyChanged(nameof(Boardings));
            }
        }

        public string NextButtonText
        {
            get => _nextButtonText;
            set
            {
                // Ordinal comparison, so any difference in case counts as a change.
                if (string.Equals(_nextButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _nextButtonText = value;
                OnPropertyChanged(nameof(NextButtonText));
            }
        }

        public bool IsSkipButtonVisible
        {
            get => _isSkipButtonVisible;
            set
            {
                if (_isSkipButtonVisible == value)
                {
                    return;
                }

                _isSkipButtonVisible = value;
                OnPropertyChanged(nameof(IsSkipButtonVisible));
            }
        }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (_selectedIndex == value)
                {
                    return;
                }

                _selectedIndex = value;
                OnPropertyChanged(nameof(SelectedIndex));
            }
        }
        #endregion

        #region commands
        public ICommand SkipCommand
        {
            get => _skipCommand;
            set
            {
                if (Equals(_skipCommand, value))
                {
                    return;
                }

                _skipCommand = value;
                OnPropertyChanged(nameof(SkipCommand));
            }
        }
        public ICommand NextCommand
        {
            get => _nextCommand;
            set
            {
                if (Equals(_nextCommand, value))
                {
                    return;
                }

                _nextCommand = value;
                OnPropertyChanged(nameof(NextCommand));
            }
        }

        /// <summary>
        /// Returns true when the index is already at or past the last slot, and advances it
        /// otherwise. With 4 items, indexes 0, 1 and 2 each advance by one; at 3 it returns true
        /// with no increment. With 0 items, 0 &gt;= -1 returns true.
        /// </summary>
        bool ValidateAndUpdateSelectedIndex(int itemCount)
        {
            if (SelectedIndex >= itemCount - 1)
                return true;
            SelectedIndex++;
            return false;
        }

        void Skip(object obj)
        {
            MoveToNextPage();
        }

        void Next(object obj)
        {
            // The command parameter is expected to be the SfRotator, and its ItemsSource is
            // counted as a sequence of objects.
            var itemCount = ((IEnumerable<object>)(obj as SfRotator).ItemsSource).Count();
            if (ValidateAndUpdateSelectedIndex(itemCount))
                MoveToNextPage();
        }

        void MoveToNextPage()
        {
            // The flag is set before any navigation, so both Skip and the last Next mark
            // onboarding as completed.
            Config.AppData.AppHistory.CompletedOnboarding = true;
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (!PurchasesService.Instance.HasProVersion())
                {
                    // AppShell becomes the main page before the purchase page is opened, so users
                    // without pro still have the shell behind the purchase page.
                    Application.Current.MainPage = new AppShell();
                    Navigator.NavigateToPurchasePage(SourceEnum.OnBoardingPage);
                    return;
                }
                Application.Current.MainPage = new AzureLoginPage();
                return;
            }
            // On platforms other than iOS there is no pro check, and the login page is always
            // shown.
            Application.Current.MainPage = new AzureLoginPage();
        }
        #endregion

        /// <summary>
        /// The onboarding screen handles no view messages.
        /// </summary>
        public override void OnViewMessageReceived(string key, object obj)
        {

        }
    }
}
