/*
 * Builds a merchant map page with Cancel, Save and a map-icon button in the shell title bar, and
 * passes taps on the map to the view model. The constructor builds the title bar after
 * InitializeComponent and binds the buttons to view-model commands. The icon button sends the view
 * model's address fields to MapService.Instance.OpenInMap. OnAppearing adds the map's click
 * handler and OnDisappearing removes it, so taps are handled only while the page is showing.
 */
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xamarin.Forms.Maps;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.PlatformConfiguration;
using CardManager.Styles;
using Xamarin.Forms.Xaml;
using CardManager.Services;

namespace CardManager.Views.Maps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MerchantMap : CoreAbsoluteLayoutPage<MerchantMapViewModel>
    {
        public MerchantMap()
        {
            InitializeComponent();
            ConfigureEntryControls();

			// Icon button for opening the address in a map; its command does nothing until the
			// view model and its merchant info exist.
			var mapIcon = new ImageButton()
			{
				Source = new FontImageSource()
				{
					FontFamily = "MaterialIconFont",
					Glyph = "\uDB80\uDF90",
					Color = Color.White,
					Size = 25
				},
				Command = new Command(async () =>
				{
					if (VM == null || VM.CurrentCardMerchantInfo == null)
					{
						return;
					}
					await MapService.Instance.OpenInMap(VM.AddressPosition, VM.CurrentCard.Merchant, VM.Street, VM.CurrentCardMerchantInfo.SubThoroughfare, VM.CurrentCardMerchantInfo.City, VM.CurrentCardMerchantInfo.Country, VM.CurrentCardMerchantInfo.PostalCode);
				})
			};

			var cancelButton = new Button
			{
				BackgroundColor = Color.Transparent,
				Text = AppResources.Cancel,
				TextColor = Color.White,
				Command = VM.CancelCommand
			};

			// EndAndExpand pushes Save and the icon to the right, away from Cancel.
			var saveButton = new Button
			{
				BackgroundColor = Color.Transparent,
				Text = AppResources.Save,
				TextColor = Color.White,
				Padding = new Thickness(0, 0, 5, 0),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Command = VM.SaveAddressCommand
			};

            // Children are laid out left to right in the order listed.
            Shell.SetTitleView(this, new StackLayout
			{
                Orientation = StackOrientation.Horizontal,
                Children = { cancelButton, saveButton, mapIcon }
            });
		}

		/// <summary>
		/// Subscribing here and unsubscribing in OnDisappearing keeps one handler attached per
		/// visible period, so repeated appearances don't stack handlers.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			(MapControl?.Content as Map).MapClicked += HandleMapClicked;
		}

		/// <summary>
		/// Passes the tapped geographic position to the view model's tap command.
		/// </summary>
		void HandleMapClicked(object sender, MapClickedEventArgs ev)
		{
			VM.ExecuteTapMap.Execute(ev.Position);
		}

		protected override void OnDisappearing()
        {
			base.OnDisappearing();

			(MapControl.Content as Map).MapClicked -= HandleMapClicked;
        }

		void ConfigureEntryControls()
		{
		}
	}
}
