/*
 * Code-behind for a page whose layout comes from compiled XAML, which pairs page visibility with
 * AdsService.Instance: SetEvents runs each time the page appears and DisableEvents each time it
 * disappears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.CommonCore;
using Plugin.MtAdmob;
using CardManager.Services;
using CardManager.ViewModels;

namespace CardManager.Views.Images
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageRotator : CoreAbsoluteLayoutPage<ImageRotatorViewModel>
    {
        public ImageRotator()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AdsService.Instance.SetEvents();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with SetEvents in OnAppearing, so repeated navigation alternates the two
            // calls.
            AdsService.Instance.DisableEvents();
        }

    }
}
