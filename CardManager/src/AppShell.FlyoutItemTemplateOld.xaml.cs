/*
 * Builds in code the template for each Shell flyout row: a two-column grid with a bound icon on
 * the left and a bound title on the right. Style and colors are looked up by key, first in the
 * shell's resources and then in the application's.
 */
using Xamarin.Forms;

namespace CardManager
{
    public partial class AppShell : Shell
    {
        DataTemplate CreateFlyoutItemTemplate()
        {
            // The factory runs once per flyout item, so each row gets its own controls bound to
            // that item's FlyoutIcon and Title.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Style = (Style)FindStaticResource("FlyoutItemStyle")
                };
                // The icon column is fixed at 45 units, and the star column gives the title the
                // remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });

                var icon = new Image
                {
                    Margin = new Thickness(10),
                    HeightRequest = 25
                };
                icon.SetBinding(Image.SourceProperty, "FlyoutIcon");
                grid.Children.Add(icon);

                var title = new Label();
                Grid.SetColumn(title, 1);
                title.SetBinding(Label.TextProperty, "Title");
                // The text color follows the app theme, switching between the light and dark
                // resources when the theme changes.
                title.SetOnAppTheme(Label.TextColorProperty,
                    FindStaticResource("textColorPrimaryLight"),
                    FindStaticResource("textColorPrimaryDark"));
                title.VerticalTextAlignment = TextAlignment.Center;
                grid.Children.Add(title);

                return grid;
            });
        }

        object FindStaticResource(string key)
        {
            // Keys found on the shell win, and any other key falls back to the application
            // dictionary with no further lookup.
            if (Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
