/*
 * Builds the purchases page in code: two product-row templates and a selector go into Resources,
 * then a scrolling stack of status label, loading block, store available/unavailable cards,
 * product list, restore button and debug reset buttons. Each element binds by path to the view
 * model, whose flags decide which of them show.
 */
using CardManager.CustomControls;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using CardManager.Views.Purchases.Controls;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.CommonCore;

namespace CardManager.Views.Purchases
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PurchasesPage : CoreAbsoluteLayoutPage<PurchasesViewModel>
	{
		private void InitializeComponent()
		{
			var normalTemplate = new DataTemplate(LoadNormalTemplate);
			var lastCellTemplate = new DataTemplate(LoadLastCellTemplate);
			var purchaseDataTemplateSelector = new PurchaseDataTemplateSelector
			{
				LastCellTemplate = lastCellTemplate,
				NormalTemplate = normalTemplate
			};

			Resources = new ResourceDictionary
			{
				{ "normalTemplate", normalTemplate },
				{ "lastCellTemplate", lastCellTemplate },
				{ "purchaseDataTemplateSelector", purchaseDataTemplateSelector }
			};

			Title = AppResources.Purchases;
			SetDynamicResource(BackgroundColorProperty, "backGroundColorPrimary");

			var mainLayout = new StackLayout
			{
				Margin = new Thickness(20),
				Spacing = 5
			};

			var availableImagesLabel = new Label
			{
				Padding = new Thickness(0, 0, 0, 10),
				FontAttributes = FontAttributes.Bold,
				VerticalTextAlignment = TextAlignment.Center
			};
			availableImagesLabel.SetBinding(Label.TextProperty, "AvailableImagesText");
			availableImagesLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("textColorPrimaryLight"), ResourceColor("textColorPrimaryDark"));
			mainLayout.Children.Add(availableImagesLabel);

			var loadingLayout = new StackLayout();
			loadingLayout.SetBinding(IsVisibleProperty, "IsStoreLoading");

			var loadingIndicator = new ActivityIndicator();
			loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsStoreLoading");
			loadingIndicator.SetAppThemeColor(ActivityIndicator.ColorProperty, ResourceColor("blueStandardLight"), ResourceColor("blueStandardDark"));
			loadingLayout.Children.Add(loadingIndicator);

			var loadingLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Center,
				Text = AppResources.LoadingStore
			};
			loadingLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("textColorPrimaryLight"), ResourceColor("textColorPrimaryDark"));
			loadingLayout.Children.Add(loadingLabel);
			mainLayout.Children.Add(loadingLayout);

			var storeAvailableCard = new PancakeView
			{
				Padding = new Thickness(10)
			};
			storeAvailableCard.SetAppThemeColor(BackgroundColorProperty, ResourceColor("white-grayLight"), ResourceColor("white-grayDark"));
			storeAvailableCard.SetBinding(IsVisibleProperty, "IsStoreAvailable");
			storeAvailableCard.Style = (Style)Application.Current.Resources["card"];

			var storeAvailableLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 8
			};
			var storeAvailableIcon = new FontImageSource
			{
				FontFamily = "MaterialIconFont",
				Glyph = "\uDB80\uDD2C",
				Size = 20
			};
			storeAvailableIcon.SetAppThemeColor(FontImageSource.ColorProperty, ResourceColor("blueStandardLight"), ResourceColor("blueStandardDark"));
			storeAvailableLayout.Children.Add(new Image { Source = storeAvailableIcon });

			var storeAvailableLabel = new Label
			{
				Text = AppResources.StoreAvailable
			};
			storeAvailableLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("textColorPrimaryLight"), ResourceColor("textColorPrimaryDark"));
			storeAvailableLayout.Children.Add(storeAvailableLabel);
			storeAvailableCard.Content = storeAvailableLayout;
			mainLayout.Children.Add(storeAvailableCard);

			var storeUnavailableCard = new PancakeView
			{
				Padding = new Thickness(10)
			};
			storeUnavailableCard.SetAppThemeColor(BackgroundColorProperty, ResourceColor("white-grayLight"), ResourceColor("white-grayDark"));
			storeUnavailableCard.SetBinding(IsVisibleProperty, "DisplayStoreUnavailable");
			storeUnavailableCard.Style = (Style)Application.Current.Resources["card"];

			var storeUnavailableLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 8
			};
			var storeUnavailableIcon = new FontImageSource
			{
				FontFamily = "MaterialIconFont",
				Glyph = "\uDB83\uDC30",
				Size = 20,
				Color = Color.Red
			};
			storeUnavailableLayout.Children.Add(new Image { Source = storeUnavailableIcon });

			var storeUnavailableLabel = new Label
			{
				Text = AppResources.StoreNotAvailable
			};
			storeUnavailableLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("textColorPrimaryLight"), ResourceColor("textColorPrimaryDark"));
			storeUnavailableLayout.Children.Add(storeUnavailableLabel);
			storeUnavailableCard.Content = storeUnavailableLayout;
			mainLayout.Children.Add(storeUnavailableCard);

			var productsCard = new PancakeView
			{
				Padding = new Thickness(0, 10)
			};
			productsCard.SetAppThemeColor(BackgroundColorProperty, ResourceColor("white-grayLight"), ResourceColor("white-grayDark"));
			productsCard.SetBinding(IsVisibleProperty, "IsStoreAvailable");
			productsCard.Style = (Style)Application.Current.Resources["card"];

			var productsLayout = new StackLayout();
			BindableLayout.SetItemTemplateSelector(productsLayout, purchaseDataTemplateSelector);
			productsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Products");
			productsCard.Content = productsLayout;
			mainLayout.Children.Add(productsCard);

			var restoreButton = new SfButton
			{
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.Center,
				Text = AppResources.RestorePurchasesTitle,
				VerticalOptions = LayoutOptions.Start
			};
			restoreButton.SetBinding(SfButton.CommandProperty, "RestorePurchasesCommand");
			restoreButton.SetBinding(IsVisibleProperty, "IsStoreAvailable");
			restoreButton.SetAppThemeColor(SfButton.TextColorProperty, ResourceColor("textColorPrimaryLight"), ResourceColor("textColorPrimaryDark"));
			mainLayout.Children.Add(restoreButton);

			mainLayout.Children.Add(CreateDebugButton("ResetPurchasesCommand", "Reset Purchases (Debug)"));
			mainLayout.Children.Add(CreateDebugButton("ResetSubscriptionsCommand", "Reset Subscriptions (Debug)"));
			mainLayout.Children.Add(CreateDebugButton("ResetCheckedPreviousPurchasesCommand", "Set Checked Previous Purchases to False (Debug)"));

			Content = new ScrollView
			{
				Content = mainLayout
			};
		}

		// The XAML's purchaseItemTemplate: a product row above a separator.
		private object LoadNormalTemplate()
		{
			var layout = new StackLayout();
			// Each normal row is the last-cell row plus a separator.
			layout.Children.Add((View)LoadLastCellTemplate());
			layout.Children.Add(new SeparatorBar());
			return layout;
		}

		// The last product's row, with no separator under it (PurchasesPage.ProductRow.xaml.cs).
		private object LoadLastCellTemplate()
		{
			// Passes the page as the row's only parent value.
			return new ProductRowTemplate { parentValues = new object[] { this } }.LoadDataTemplate();
		}

		private static SfButton CreateDebugButton(string commandPath, string text)
		{
			var button = new SfButton
			{
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.Center,
				Text = text,
				VerticalOptions = LayoutOptions.Start
			};
			button.SetBinding(SfButton.CommandProperty, commandPath);
			// All three debug buttons share this one visibility flag.
			button.SetBinding(IsVisibleProperty, "IsResetPurchasesVisible");
			button.SetDynamicResource(SfButton.TextColorProperty, "blueStandard");
			return button;
		}

		private static Color ResourceColor(string key)
		{
			// The cast throws if the stored value is not a Color.
			return (Color)Application.Current.Resources[key];
		}
	}
}
