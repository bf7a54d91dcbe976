/*
 * Builds a dimmed black panel with a spinning white activity indicator and a centred loading
 * message below it, placed about a third of the way down the screen.
 */
using Xamarin.Forms;

namespace CardManager
{
    public class LoadingOverlay : StackLayout
    {
        public LoadingOverlay()
        {
            this.BackgroundColor = Color.Black;
            this.Opacity = 0.6;

            // The height is cut to an integer before scaling, so a height of 800.5 gives 800 *
            // 0.33 = 264 as the indicator's top margin.
            var topMargin = (int)Xamarin.Forms.CommonCore.CoreSettings.ScreenSize.Height * 0.33;

            var activityIndicator = new ActivityIndicator()
            {
                Color = Color.White,
                IsRunning = true,
                IsEnabled = true,
                Scale = 2,
                Margin = new Thickness(20, topMargin, 20, 0)
            };

            var label = new Label()
            {
                TextColor = Color.White,
                FontSize = 18,
                Text = "Data needed for this page is currently loading...",
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20, 20, 20, 20)
            };

            Children.Add(activityIndicator);
            Children.Add(label);
        }
    }
}
