/*
 * Serves as the shared base page for card lists built on a CardsViewModel-bound absolute layout
 * page. It adds a change-notifying header title and an active flag that notifies both bindings and
 * IsActiveChanged subscribers. It also strips running animations when the page disappears.
 */
using System;
using CardManager.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xamarin.Forms.PancakeView;

namespace CardManager.Views.Cards.ListPages.Base
{
    public class CardsPageBase : CoreAbsoluteLayoutPage<CardsViewModel>
    {
        public event EventHandler IsActiveChanged;

        string _headerTitle;
        public string HeaderTitle
        {
            get => _headerTitle;
            set
            {
                // Assigning an equal string is ignored, so bindings see no redundant
                // PropertyChanged.
                if (string.Equals(_headerTitle, value))
                    return;

                _headerTitle = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Track the active state of the page
        /// </summary>
        bool _isActive;
        public bool IsActive
        {
            get => _isActive;
            set
            {
                // Setting the same value does nothing, so IsActiveChanged fires only on a real
                // transition.
                if (_isActive == value)
                {
                    return;
                }

                _isActive = value;
                // PropertyChanged is raised before IsActiveChanged, so bindings update before
                // event subscribers run.
                OnPropertyChanged(nameof(IsActive));
                IsActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public CardsPageBase() : base()
        {
            BackgroundColor = Color.White;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs after the base handler so that animations still attached to this page are
            // removed once it leaves the screen.
            this.RemoveAnimations();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
    }
}
