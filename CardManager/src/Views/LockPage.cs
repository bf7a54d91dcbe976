/*
 * Page built from its XAML layout and typed to LockPageViewModel; it ignores the hardware back
 * button, so users cannot leave it that way.
 */
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace CardManager.Views {

    public partial class LockPage : CoreAbsoluteLayoutPage<LockPageViewModel> {

        public LockPage() {
            InitializeComponent();
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the page is not popped from
        /// navigation.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}
