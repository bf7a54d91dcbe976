/*
 * Shows a card page with toolbar buttons for brightness, rotation and, on iOS, a photo rotator,
 * each wired to view model commands. On appearing it enables ad events, cancels any pending
 * barcode font change, records this page as the source, waits half a second and then saves the
 * current screen brightness into shared app data. On disappearing it cancels the font change
 * again, disables ad events and restores that saved brightness, so the two overrides must run as a
 * pair.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CardManager.CustomControls;
using CardManager.Services;
using CardManager.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager.Views.Cards.DisplayPages
{
    public partial class DisplayCardPage : CoreAbsoluteLayoutPage<DisplayCardViewModel>
    {
        public DisplayCardPage()
        {
            InitializeComponent();
            Shell.SetTitleView(this, new NavBar());

            var brightnessToolBarItem = new ToolbarItem
            {
                IconImageSource = new FontImageSource
                {
                    FontFamily = "MaterialIconFont",
                    Glyph = "\uDB80\uDCDE",
                    Size = 25,
                },
                Order = ToolbarItemOrder.Primary,
                Command = VM?.ToggleBrightnessCommand
            };

            // The fixed glyph above is replaced by a binding to BrightnessGlyph, so the icon
            // follows the view model's brightness state through the page's BindingContext.
            brightnessToolBarItem.SetBinding(MenuItem.IconImageSourceProperty, new Binding(nameof(VM.BrightnessGlyph)));

            var rotateToolBarItem = new ToolbarItem
            {
                IconImageSource = new FontImageSource
                {
                    FontFamily = "MaterialIconFont",
                    Glyph = "\uDB82\uDC85",

                    Size = 25,
                },
                Order = ToolbarItemOrder.Primary,
                Command = VM?.RotateCardCommand
            };

            ToolbarItems.Add(brightnessToolBarItem);
            ToolbarItems.Add(rotateToolBarItem);


            // The third item is built only on iOS, and its command parameter is the card displayed
            // at construction time.
            if (Device.RuntimePlatform == Device.iOS)
                new HideableToolbarItem
                {
                    IconImageSource = new FontImageSource
                    {
                        FontFamily = "MaterialIconFont",
                        Glyph = "\uDB80\uDEE9",

                        Size = 25,
                    },
                    Order = ToolbarItemOrder.Primary,
                    Command = VM?.ShowPhotoRotatorCommand,
                    CommandParameter = VM?.DisplayedCard,
                    PageParent = this,
                    ToolBarItemIsVisible = true
                }
                    .SetBinding(HideableToolbarItem.ToolBarItemIsVisibleProperty,
                        nameof(DisplayCardViewModel.IsSmallScreen));
        }

        protected override void OnDisappearing()
        {
            VM?.CancelChangeBarCodeFontCommand.Execute(null);
            base.OnDisappearing();
            
            AdsService.Instance.DisableEvents();
            // This restores the brightness saved in OnAppearing, undoing any brightness change
            // made while the page was shown.
            SystemServices.ChangeBrightness(Config.AppData.PreviousBrightness);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            AdsService.Instance.SetEvents();
            VM?.CancelChangeBarCodeFontCommand.Execute(null);
            VM.SourcePage = Models.SourceEnum.DisplayCardPage;

            await Task.Delay(500);
            
            // The brightness is read only after the half-second delay, so the saved value is
            // whatever the system reports at that moment.
            Config.AppData.PreviousBrightness = SystemServices.GetBrightness();
            
            // The flag is cleared after the brightness is saved, so the saved value is read before
            // this assignment runs.
            VM.IsFullBrightness = false;
        }
    }
}
