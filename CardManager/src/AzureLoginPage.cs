/*
 * Builds a code-only welcome page with a welcome title, an encryption notice, a get-started
 * button, a sign-in button and a terms line, all bound to an AccountViewModel. The view model's
 * HideLoginObjects flag switches the layout between two states. When it is false, both buttons and
 * the terms label show. When it is true, they hide and the activity indicator runs instead.
 */
using System;
using CardManager.Extensions;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using Plugin.StoreReview;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xamarin.Forms.Shapes;
using Syncfusion.XForms.Buttons;

namespace CardManager
{
    public class AzureLoginPage : CorePage<AccountViewModel>
    {
        /// <summary>
        /// Returning true cancels the default back navigation, so the hardware back button cannot
        /// leave this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        public AzureLoginPage()
        {
            // The Shell navigation bar is hidden on this page.
            Shell.SetNavBarIsVisible(this, false);
            // Dynamic resources are looked up by key and re-applied when the resource changes,
            // unlike the fixed values in the initialisers. Where both are set, the resource value
            // takes over.
            SetDynamicResource(BackgroundProperty, "backGroundColorPrimary");
            var welcometLabel = new Label {
                Margin = 20, Text=AppResources.Welcome, HorizontalTextAlignment=TextAlignment.Center,
                FontSize=AppStyles.FontSizeExtraLarge, TextColor=AppStyles.TextColorMedium,
            };
            welcometLabel.SetDynamicResource(Label.TextColorProperty, "blueStandard");

            var encryptionlabel = new Label { FontSize = AppStyles.FontSizeStandard, 
                HorizontalTextAlignment = TextAlignment.Center, Text=AppResources.EncryptionNotice,
            };
            encryptionlabel.SetDynamicResource(Label.TextColorProperty, "textColorPrimary");

            // The LoginCommand and ContinueNoSigninCommand come from the view model (VM), which
            // must be available before the constructor body runs.
            var microsoftbutton = new SfButton
            {
                BackgroundColor = Color.Transparent,
                Text = AppResources.ExistingLogin,
                AutomationId = "btnSignIn",
                Command = VM.LoginCommand,

            };
            // InvertBoolConverter makes each control visible only while HideLoginObjects is false;
            // the activity indicator below binds the same flag without inversion.
            microsoftbutton.SetBinding(IsVisibleProperty, nameof(AccountViewModel.HideLoginObjects), converter: new InvertBoolConverter());
            microsoftbutton.SetDynamicResource(SfButton.TextColorProperty, "grayMedium");

            var skipbutton = new CoreButton
            {
                Style = AppStyles.buttonPrimary,
                Text = AppResources.GetStarted,
                AutomationId = "btnNoSignIn",
                Command = VM.ContinueNoSigninCommand,
            };
            skipbutton.SetBinding(IsVisibleProperty, nameof(AccountViewModel.HideLoginObjects), converter: new InvertBoolConverter());

            var termslabel = new Label();
            termslabel.SetBinding(IsVisibleProperty, nameof(AccountViewModel.HideLoginObjects), converter: new InvertBoolConverter()); 
            // Each link span gets its own TapGestureRecognizer, so only the tapped words open
            // their document through SystemServices.
            var termsspan = new Span { FontSize = AppStyles.FontSizeStandard, Text = AppResources.TermsOfService, TextColor = Color.Blue, TextDecorations = TextDecorations.Underline };
            termsspan.SetDynamicResource(Label.TextColorProperty, "blueStandard");
            termsspan.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command((obj) => { SystemServices.OpenTermsOfService(); }) });
            var privacyspan = new Span { FontSize = AppStyles.FontSizeStandard, Text = AppResources.PrivacyPolicy, TextDecorations = TextDecorations.Underline };
            privacyspan.SetDynamicResource(Label.TextColorProperty, "blueStandard");
            privacyspan.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command((obj) => { SystemServices.OpenPrivacyPolicy(); }) });
            // The trailing space here and the padded " & " keep the four spans from running
            // together when they are joined into one line.
            var agreespan = new Span { FontSize = AppStyles.FontSizeStandard, Text = AppResources.AgreeTop+" ", TextColor=AppStyles.textColorPrimary };
            agreespan.SetDynamicResource(Label.TextColorProperty, "textColorPrimary");
            var agreespan2 = new Span { FontSize = AppStyles.FontSizeStandard, Text = " & ", TextColor = AppStyles.textColorPrimary };
            agreespan2.SetDynamicResource(Label.TextColorProperty, "textColorPrimary");


            // The spans read in this order: agreement text, terms link, ampersand, privacy link.
            termslabel.FormattedText = new FormattedString
            {
                Spans = { agreespan, termsspan, agreespan2, privacyspan }
            };

            var activityIndicator = new ActivityIndicator();
            activityIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "blueStandard");
            // The spinner runs exactly while the buttons are hidden, because it binds the same
            // flag without a converter.
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(AccountViewModel.HideLoginObjects));

            Content = new StackLayout
            {
                Children =
                {
                    welcometLabel,
                    encryptionlabel,
                    skipbutton,
                    microsoftbutton,
                    termslabel,
                    activityIndicator
                },
                Spacing = 30,
                Margin = new Thickness(40)
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Navigation is logged on every appearance, after the base handler has run.
            SystemServices.LogNavigation(null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
