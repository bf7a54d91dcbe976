/*
 * Builds the view for one product row on the purchases page in code: a bold name, an optional info
 * button, a word-wrapped description and a price button. Bindings without an explicit source read
 * from the row's binding context, which is the product item. The two commands come from the
 * nearest ancestor whose binding context is a PurchasesViewModel, and each receives the row item
 * as its parameter. Colors and styles are looked up through FindResource, which searches
 * parentValues first and then the application's resources, so parentValues must be assigned before
 * LoadDataTemplate runs.
 */
namespace CardManager.Views.Purchases
{
    using Xamarin.Forms;
    using Xamarin.Forms.CommonCore;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    
    
    public partial class PurchasesPage : CoreAbsoluteLayoutPage<global::CardManager.ViewModels.PurchasesViewModel>
    {
        private sealed partial class ProductRowTemplate
        {
            /// <summary>The elements around the row, nearest first (the page).</summary>
            internal object[] parentValues;

            /// <summary>
            /// Each call builds and returns a new element tree. A horizontal outer stack holds the
            /// details column on the left and the purchase button at the end.
            /// </summary>
            internal object LoadDataTemplate()
            {
                global::Xamarin.Forms.StackLayout outerLayout = new global::Xamarin.Forms.StackLayout();
                outerLayout.Padding = new global::Xamarin.Forms.Thickness(10d, 5d);
                outerLayout.Orientation = global::Xamarin.Forms.StackOrientation.Horizontal;

                global::Xamarin.Forms.StackLayout detailsLayout = new global::Xamarin.Forms.StackLayout();
                // StartAndExpand lets the details column take the remaining width, which keeps the
                // purchase button against the right edge.
                detailsLayout.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.StartAndExpand;
                detailsLayout.Spacing = 2d;

                global::Xamarin.Forms.StackLayout titleLayout = new global::Xamarin.Forms.StackLayout();
                titleLayout.Margin = new global::Xamarin.Forms.Thickness(0d);
                titleLayout.Orientation = global::Xamarin.Forms.StackOrientation.Horizontal;

                global::Xamarin.Forms.Label nameLabel = new global::Xamarin.Forms.Label();
                nameLabel.FontAttributes = global::Xamarin.Forms.FontAttributes.Bold;
                nameLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("Name"));
                // SetOnAppTheme takes the light-theme value first and the dark-theme value second.
                // Both resources are looked up now, so a missing key throws while the template
                // loads rather than when the theme changes.
                nameLabel.SetOnAppTheme<object>(global::Xamarin.Forms.Label.TextColorProperty, FindResource("textColorPrimaryLight"), FindResource("textColorPrimaryDark"));
                titleLayout.Children.Add(nameLabel);

                global::Xamarin.Forms.ImageButton infoButton = new global::Xamarin.Forms.ImageButton();
                infoButton.Margin = new global::Xamarin.Forms.Thickness(0d);
                infoButton.Padding = new global::Xamarin.Forms.Thickness(0d);
                infoButton.SetOnAppTheme<object>(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, FindResource("white-grayLight"), FindResource("white-grayDark"));
                // The row's binding context is the product, not the view model, so the command is
                // found by walking up to the first ancestor whose BindingContext is a
                // PurchasesViewModel.
                infoButton.SetBinding(global::Xamarin.Forms.ImageButton.CommandProperty, new global::Xamarin.Forms.Binding("DisplayPurchaseInfoCommand", source: new global::Xamarin.Forms.RelativeBindingSource(global::Xamarin.Forms.RelativeBindingSourceMode.FindAncestorBindingContext, typeof(global::CardManager.ViewModels.PurchasesViewModel))));
                // Binding to "." passes the whole row item, so the command learns which product
                // was tapped.
                infoButton.SetBinding(global::Xamarin.Forms.ImageButton.CommandParameterProperty, new global::Xamarin.Forms.Binding("."));
                infoButton.HeightRequest = 20d;
                // Visibility follows InfoText after the value passes through the converter stored
                // under nullInvisibleConverter.
                infoButton.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("InfoText", converter: (global::Xamarin.Forms.IValueConverter)FindResource("nullInvisibleConverter")));
                infoButton.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Start;
                infoButton.WidthRequest = 20d;

                // The icon size of 20 matches the button's 20 by 20 size request and its zero
                // padding, so the glyph fills the button.
                global::Xamarin.Forms.FontImageSource infoIcon = new global::Xamarin.Forms.FontImageSource();
                infoIcon.FontFamily = "MaterialIconFont";
                infoIcon.Glyph = "\uDB80\uDEFD";
                infoIcon.Size = 20d;
                infoIcon.SetOnAppTheme<object>(global::Xamarin.Forms.FontImageSource.ColorProperty, FindResource("blueStandardLight"), FindResource("blueStandardDark"));
                infoButton.Source = infoIcon;
                titleLayout.Children.Add(infoButton);
                detailsLayout.Children.Add(titleLayout);

                global::Xamarin.Forms.Label descriptionLabel = new global::Xamarin.Forms.Label();
                descriptionLabel.LineBreakMode = global::Xamarin.Forms.LineBreakMode.WordWrap;
                descriptionLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("Description"));
                descriptionLabel.SetOnAppTheme<object>(global::Xamarin.Forms.Label.TextColorProperty, FindResource("textColorPrimaryLight"), FindResource("textColorPrimaryDark"));
                detailsLayout.Children.Add(descriptionLabel);
                outerLayout.Children.Add(detailsLayout);

                global::Xamarin.Forms.Button purchaseButton = new global::Xamarin.Forms.Button();
                // This uses the same ancestor lookup as the info button, so both commands resolve
                // on the same view model.
                purchaseButton.SetBinding(global::Xamarin.Forms.Button.CommandProperty, new global::Xamarin.Forms.Binding("PurchaseItemCommand", source: new global::Xamarin.Forms.RelativeBindingSource(global::Xamarin.Forms.RelativeBindingSourceMode.FindAncestorBindingContext, typeof(global::CardManager.ViewModels.PurchasesViewModel))));
                purchaseButton.SetBinding(global::Xamarin.Forms.Button.CommandParameterProperty, new global::Xamarin.Forms.Binding("."));
                purchaseButton.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.End;
                purchaseButton.Style = (global::Xamarin.Forms.Style)FindResource("buttonGray");
                // The button's text is the bound LocalizedPrice, so the price doubles as the buy
                // action.
                purchaseButton.SetBinding(global::Xamarin.Forms.Button.TextProperty, new global::Xamarin.Forms.Binding("LocalizedPrice"));
                purchaseButton.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Start;
                outerLayout.Children.Add(purchaseButton);
                return outerLayout;
            }

            private object FindResource(string key)
            {
                // The elements are searched nearest first, so a key defined closer to the row
                // hides the same key defined farther out, and the first match wins.
                foreach (object parent in parentValues)
                {
                    // Forms keeps IResourcesProvider (which says whether Resources exist) internal,
                    // so each parent's Resources is read; the page's is set by InitializeComponent.
                    if (parent is global::Xamarin.Forms.VisualElement element && element.Resources.TryGetValue(key, out object value))
                    {
                        return value;
                    }
                }
                // The application dictionary is consulted only after every parent has been
                // checked, and only when an Application instance exists.
                if (global::Xamarin.Forms.Application.Current != null && global::Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out object appValue))
                {
                    return appValue;
                }
                // An unknown key ends template loading with this exception, and its message
                // includes the missing key.
                throw new global::System.Collections.Generic.KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
