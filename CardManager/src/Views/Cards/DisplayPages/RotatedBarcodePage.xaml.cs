/*
 * Shows the view model's card and raises the screen brightness while the page is visible,
 * restoring the earlier level when it leaves. Appearing, disappearing and back-press each run the
 * view model's cancel-font command with the displayed card's type id, which is null when no card
 * is set.
 */
using System;
using System.Threading.Tasks;
using CardManager.Config;
using CardManager.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager.Views.Cards.DisplayPages
{
    public partial class RotatedBarcodePage : CoreAbsoluteLayoutPage<DisplayCardViewModel>
	{
        public RotatedBarcodePage()
		{
			InitializeComponent ();

            // The toolbar close item pops this page through the app's navigation helper, with no
            // confirmation step.
            var closeButton = new ToolbarItem
            {
                IconImageSource = new FontImageSource
                {
                    FontFamily = "MaterialIconFont",
                    Glyph = "\uDB82\uDC86",
                    Size = 25
                },
                Order = ToolbarItemOrder.Primary,
                Command = new CoreCommand(obj => Extensions.AppExtensions.PopPage())
            };
            ToolbarItems.Add(closeButton);
        }

        protected override void OnDisappearing()
        {
            VM.CancelChangeBarCodeFontCommand.Execute(VM.DisplayedCard?.CardTypeId);
            base.OnDisappearing();
            // Puts back the level held in AppData.PreviousBrightness, undoing the maximum that
            // OnAppearing applied.
            SystemServices.ChangeBrightness(AppData.PreviousBrightness);
            this.RemoveAnimations();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            VM.CancelChangeBarCodeFontCommand.Execute(VM.DisplayedCard?.CardTypeId);
            // Because the method is async void, OnAppearing returns to its caller first, and the
            // maximum brightness is set about 500 ms later.
            await Task.Delay(500);
            SystemServices.ChangeBrightness(AppData.MaxBrightness);
        }

        protected override bool OnBackButtonPressed()
        {
            VM.CancelChangeBarCodeFontCommand.Execute(VM.DisplayedCard?.CardTypeId);
            return base.OnBackButtonPressed();
        }
    }
}
