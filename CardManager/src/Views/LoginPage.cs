using CardManager.Standard.Resx;
using Xamarin.Forms;

namespace CardManager
{
    /// <summary>
    /// Shown modally when a stored sign-in is no longer accepted: the message and a button that
    /// closes the page.
    /// </summary>
    public class LoginPage : ContentPage
    {
        public LoginPage(string message)
        {
            SetDynamicResource(BackgroundColorProperty, "backGroundColorPrimary");
            var messageLabel = new Label { Text = message, HorizontalTextAlignment = TextAlignment.Center };
            messageLabel.SetDynamicResource(Label.TextColorProperty, "textColorPrimary");
            var okButton = new Button
            {
                Text = AppResources.Ok,
                Command = new Command(async () => await Navigation.PopModalAsync())
            };
            okButton.SetDynamicResource(StyleProperty, "buttonPrimary");
            Content = new StackLayout
            {
                Margin = new Thickness(40),
                Spacing = 30,
                VerticalOptions = LayoutOptions.Center,
                Children = { messageLabel, okButton }
            };
        }
    }
}
