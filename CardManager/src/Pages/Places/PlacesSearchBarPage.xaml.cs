/*
 * Builds a merchant search page with a places autocomplete bar, a results list, a spinner, a
 * manual-add button and a tappable logo credit line. All of them sit on an AddEditCardViewModel
 * exposed as VM. When the search text becomes non-empty, the list hides and the spinner runs. When
 * places arrive, the view model receives them, the spinner stops, and the list shows only if there
 * is at least one prediction. Tapping a row passes it to the view model's CompanySelectedCommand.
 * Leaving the page clears the search text and results, and appearing hides the manual-add button
 * until the view model shows it again.
 */
using System;
using System.Globalization;
using System.Linq;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using DurianCode.PlacesSearchBar;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager.Pages.Places
{
	public class PlacesSearchBarPage : CoreAbsoluteLayoutPage<AddEditCardViewModel>
	{
		/// <summary>
		/// Kept as fields because the event handlers and lifecycle overrides below toggle their
		/// visibility and running state after construction.
		/// </summary>
		PlacesBar search_bar;
		CustomControls.ListControl results_list;
		ActivityIndicator spinner;
		public PlacesSearchBarPage ()
		{
			// Color
			this.SetDynamicResource (BackgroundColorProperty, "backGroundColorPrimary");

			//Search Bar
			var twoLetterCountryCode = RegionInfo.CurrentRegion.TwoLetterISORegionName ?? "us";
			// The bar searches establishments, filtered to the current region's code; a region
			// code of GB gives the filter string "country:GB".
			search_bar = new PlacesBar () {
				Style = (Style)Application.Current.Resources ["searchBarStandard"],
				Type = PlaceType.Establishment,
				Components = new Components ($"country:{twoLetterCountryCode}"),
				MinimumSearchText = 2,
				Placeholder = AppResources.SearchForMerchant
			};
			search_bar.PlacesRetrieved += Search_Bar_PlacesRetrieved;
			search_bar.TextChanged += Search_Bar_TextChanged;
			// Two-way binding lets OnDisappearing clear the visible bar text simply by emptying
			// VM.SearchBarText.
			search_bar.SetBinding (SearchBar.TextProperty, new Binding ("SearchBarText", BindingMode.TwoWay));

			// Spinner
			spinner = new ActivityIndicator () {
				Margin = new Thickness (0, 5),
				IsRunning = false
			};

			// List
			results_list = new CustomControls.ListControl {
				VerticalOptions = LayoutOptions.StartAndExpand,
				ItemTemplate = new DataTemplate (typeof (PlacesDetailsCell)),
				Style = AppStyles.ListViewStyle,
				Margin = new Thickness (0, 5),
				IsVisible = false,
				ItemClickCommand = new Command (arg => PlacesList_ItemTapped ((AutoCompletePrediction)arg)),
			};
			results_list.SetDynamicResource (BackgroundColorProperty, "backGroundColorPrimary");
			// Rows come from the view model's PlacesResults, but whether the list is visible is
			// decided by the handlers below, not by this binding.
			results_list.SetBinding (
				ItemsView<Cell>.ItemsSourceProperty, 
				new Binding ("PlacesResults", BindingMode.OneWay)); 

			// Powered By Clearbit span
			var clearBitSpan = new Span {
				FontSize = AppStyles.FontSizeStandard,
				Text = AppResources.LogosDisclaimer,
				TextDecorations = TextDecorations.Underline
			};
			clearBitSpan.SetDynamicResource (Span.TextColorProperty, "blueStandard");
			// Tapping the credit span opens the logo provider's website through the system
			// launcher.
			clearBitSpan.GestureRecognizers.Add (new TapGestureRecognizer () {
				Command = new Command ((obj) => Launcher.OpenAsync (new Uri ("https://clearbit.com")))
			});

			// Powered By Clearbit label
			var poweredByClearbitLabel = new Label {
				Margin = new Thickness (10, 5, 10, 20),
				HorizontalOptions = LayoutOptions.Center,
				FormattedText = new FormattedString {
					Spans = { clearBitSpan }
				}
			};
			poweredByClearbitLabel.SetDynamicResource (BackgroundColorProperty, "backGroundColorPrimary"); 

			// Add merchant manually button
			var manualAddMerchantButton = new Button {
				Margin = new Thickness (35, 20, 35, 5),
				Text = AppResources.AddManuallyNotFound
			};
			manualAddMerchantButton.SetDynamicResource (StyleProperty, "buttonPrimary");
			manualAddMerchantButton.SetBinding (Button.CommandProperty, "ManualAddCommand");
			// Visibility is driven by the view model; OnAppearing resets it to false on every
			// appearance.
			manualAddMerchantButton.SetBinding (IsVisibleProperty, "IsAddManualButtonVisible");

			// New Separator
			var separatorView = new CustomControls.SeparatorBar ();
			separatorView.SetDynamicResource (BackgroundColorProperty, "blueStandard");

			StackLayout searchWithIOSView () 
			{
				var searchStackLayout = new StackLayout ();
				searchStackLayout.Children.Add (search_bar);
				searchStackLayout.Children.Add (separatorView);
				searchStackLayout.Children.Add (results_list);
				searchStackLayout.Children.Add (spinner);
				searchStackLayout.Margin = AppStyles.StackLayoutMarginPlaces;
				return searchStackLayout;
			}

			// Unlike the iOS layout, this one fills the available height and removes the spacing
			// between the bar, separator, list and spinner.
			StackLayout searchWithDroidView () 
			{
				var searchStackLayout = new StackLayout {
					VerticalOptions = LayoutOptions.FillAndExpand,
					Spacing = 0
				};
				searchStackLayout.Children.Add (search_bar); 
				searchStackLayout.Children.Add (separatorView);
				searchStackLayout.Children.Add (results_list);
				searchStackLayout.Children.Add (spinner);
				searchStackLayout.Margin = AppStyles.StackLayoutMarginPlaces;
				return searchStackLayout;
			}

			StackLayout searchSectionView;
			// Both layouts hold the same four controls; only the spacing and vertical fill differ.
			if (Device.RuntimePlatform == Device.iOS)	
				searchSectionView = searchWithIOSView ();
			else
				searchSectionView = searchWithDroidView ();

			// View
			Content = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					searchSectionView,
					manualAddMerchantButton,
					poweredByClearbitLabel
				}
			};
		}

		/// <summary>
		/// The view model receives the results before the list is revealed, so PlacesResults is
		/// already updated when it becomes visible.
		/// </summary>
		void Search_Bar_PlacesRetrieved (object sender, AutoCompleteResult result)
		{
			VM.Search_Bar_PlacesRetrieved (result);
			spinner.IsRunning = false;
			spinner.IsVisible = false;
			// A null result, a null prediction list or an empty one all hide the list.
			if (result?.AutoCompletePlaces != null && result.AutoCompletePlaces?.Any () == true)
				results_list.IsVisible = true;
			else
				results_list.IsVisible = false;
		}

		void Search_Bar_TextChanged (object sender, TextChangedEventArgs e)
		{
			// Any non-empty text starts the spinner and hides stale rows until PlacesRetrieved
			// fires; clearing the text stops the spinner and shows the list again.
			if (!string.IsNullOrEmpty (e.NewTextValue)) {
				results_list.IsVisible = false;
				spinner.IsVisible = true;
				spinner.IsRunning = true;
			} else {
				results_list.IsVisible = true;
				spinner.IsRunning = false;
				spinner.IsVisible = false;
			}
		}

		void PlacesList_ItemTapped (AutoCompletePrediction selectedCompany)
		{
			// A tap whose argument is null or casts to null does nothing, so the command never
			// receives a null company.
			if (selectedCompany == null)
				return; 
			VM.CompanySelectedCommand.Execute (selectedCompany);
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			// Resetting here means the next visit starts with an empty bar and no leftover
			// results.
			VM.SearchBarText = string.Empty;
			VM.PlacesResults.Clear ();
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			// disable manual add button until we know we need it
			VM.IsAddManualButtonVisible = false;
		}
	}
}
