/*
 * Shows a card list page with two toolbar icons that toggle the view model's search and sort
 * panels, and a popup offering ways to add a pass. The constructor builds that popup's content,
 * and the content's callback dismisses InputPopup. Appearing records the source page, subscribes
 * the view model to theme changes and applies CardsFilter. Disappearing removes that subscription.
 */
using System;
using CardManager.Config;
using CardManager.Models;
using CardManager.Standard.Resx;
using Syncfusion.XForms.PopupLayout;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xamarin.Forms.Xaml;
using CardManager.CustomControls;
using CardManager.Views.Cards.ListPages.Base;

namespace CardManager.Views.Cards.DisplayPages.ListPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CardsPage : CardsPageBase
	{
		int? previousIndex = null;
		internal static SfPopupLayout popupLayout;
		Controls.AddPassOptionsView passView;
		
		public int CardsFilter
		{
			set
			{
				// An equal value returns early, so a repeated set raises no change notification.
				if (CardsFilter == value)
					return;
				SetValue(CardsFilterProperty, value);
				OnPropertyChanged(nameof(CardsFilter));
			}

			get { return (int)GetValue(CardsFilterProperty); }
		}

		public CardsPage()
		{
			InitializeComponent();
			
			Shell.SetTitleView(this, new NavBar());

			// Without a view model, neither the popup nor the toolbar items are created.
			if(VM is null)
				return;
			
			VM.SearchCardVisible = false;
			
			SetupPopup();

			var optionsBtn = new ToolbarItem
			{
				IconImageSource = new FontImageSource
				{
					FontFamily = "MaterialIconFont",
					Glyph = "\uDB81\uDCBF",
					Size = 25,
				},
				Order = ToolbarItemOrder.Primary,
				Command = new CoreCommand(obj => {
					if(VM is null)
						return;
					
					// Opening the sort overlay also closes the search panel; the search button
					// does not close the overlay in turn.
					VM.DisplaySortOverlay = !VM.DisplaySortOverlay;
					
					if(VM.SearchCardVisible)
						VM.SearchCardVisible = false;
				})
			};

			var searchCardToolBarItem = new ToolbarItem
			{
				IconImageSource = new FontImageSource
				{
					FontFamily = "MaterialIconFont",
					Glyph = "\uDB80\uDF49",
					Size = 25,
				},
				Order = ToolbarItemOrder.Primary,
				Command = new CoreCommand(obj =>
				{
					if(VM is null)
						return;
					VM.SearchCardVisible = !VM.SearchCardVisible;
				})
			};
			// Search is added first, so it comes before the sort button.
			ToolbarItems.Add(searchCardToolBarItem);
			ToolbarItems.Add(optionsBtn);

		}

		~CardsPage()
		{
			if (passView != null)
				passView.callBack -= HideDisplayAddPass;
		}
		
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			Application.Current.RequestedThemeChanged -= VM.Current_RequestedThemeChanged;
		}

		private void SegmentedControl_SelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
		{
			previousIndex = e.Index;
		}

		void SetupPopup()
		{
			// The popup is held in a static field, so each new page replaces any earlier
			// instance's popup.
			popupLayout = new SfPopupLayout();
			var popupLayoutView = popupLayout.PopupView;
			popupLayoutView.ShowFooter = false;
			popupLayoutView.ShowCloseButton = false;
			popupLayoutView.HeaderTitle = AppResources.AddPass;
			popupLayoutView.HeightRequest = 150;
			passView = new Controls.AddPassOptionsView()
			{
				BindingContext = BindingContext
			};
			
			passView.callBack += HideDisplayAddPass;
			// The template returns the same passView instance each time rather than building new
			// content.
			popupLayoutView.ContentTemplate = new DataTemplate(() => passView);
		}
		public void DisplayAddPassChoices(Object sender, EventArgs args)
		{
			InputPopup.Show();
		}

		void HideDisplayAddPass()
		{
			InputPopup.Dismiss();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			VM.SourcePage = SourceEnum.CardsPage;
			Application.Current.RequestedThemeChanged += VM.Current_RequestedThemeChanged;
			// The returned task is not awaited, so filtering may finish after the page has
			// appeared.
			SystemServices.FilterCardsAsync((AvailableCardsFilterEnum)CardsFilter);
		}
	}
}
