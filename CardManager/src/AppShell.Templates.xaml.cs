/*
 * Builds parts of the shell's UI in code. One template lays out each flyout item as a grid with a
 * bound icon and title. Another creates a CardsPage with a given filter. Resources are looked up
 * on the shell first, then on the application. A converter passes values to the view unchanged and
 * turns edited values back into decimal strings.
 */
using System;

using CardManager.Views.Cards.DisplayPages.ListPages;
using System.Globalization;
using CardManager.Extensions;
using CardManager.Standard.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CardManager
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// A key missing from the shell's own resources falls back to the application's dictionary,
        /// whose indexer throws if the key is absent there too.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }

        private DataTemplate CreateFlyoutItemTemplate()
        {
            // The factory runs once per flyout item, so each item gets its own grid, bound to that
            // item's FlyoutIcon and Title.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Style = (Style)FindResource("FlyoutItemStyle")
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });

                var icon = new Image
                {
                    Margin = new Thickness(20, 10, 10, 10),
                    HeightRequest = 20
                };
                icon.SetBinding(Image.SourceProperty, "FlyoutIcon");
                grid.Children.Add(icon);

                // The cast requires fontSizeSmall to be stored as a double; any other boxed type
                // throws.
                var title = new Label
                {
                    FontSize = (double)FindResource("fontSizeSmall"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(title, 1);
                title.SetBinding(Label.TextProperty, "Title");
                title.SetOnAppTheme<object>(Label.TextColorProperty,
                    FindResource("textColorPrimaryLight"),
                    FindResource("textColorPrimaryDark"));
                grid.Children.Add(title);

                return grid;
            });
        }

        private static DataTemplate CreateCardsPageTemplate(int cardsFilter)
        {
            return new DataTemplate(() =>
            {
                var page = new CardsPage();
                var filterType = CardsPage.CardsFilterProperty.ReturnType;
                // If the bindable property is enum-typed, the int is converted first, so 2 becomes
                // the member with value 2, matching the property's type.
                page.SetValue(CardsPage.CardsFilterProperty,
                    filterType.IsEnum ? Enum.ToObject(filterType, cardsFilter) : cardsFilter);
                return page;
            });
        }
    }

    public class DecimalCultureConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The culture argument is ignored; formatting follows the current culture.
            return value.ToSafeDecimalStringCurrentCulture();
        }
    }
}
