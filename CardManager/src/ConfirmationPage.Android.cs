/*
 * Builds a confirmation screen in code over FeedbackViewModel. It shows a response label and a
 * Done button whose Command binds to GoBackCommand on the binding context, and the Shell nav bar
 * is hidden. Each time the page appears it resets the view model's Rating to 0 and logs the
 * navigation. When it disappears it removes its animations after the base handler runs.
 */
using CardManager.Extensions;
using Plugin.StoreReview;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager
{
	public class ConfirmationPage : CorePage<FeedbackViewModel>
	{
		public ConfirmationPage()
		{
			Title = Standard.Resx.AppResources.Confirmation;
			this.SetDynamicResource(VisualElement.BackgroundColorProperty, "backGroundColorPrimary");
		  
			NeedOverrideSoftBackButton = false;
			Shell.SetNavBarIsVisible(this, false);

			var doneBtn = new CoreButton
			{
				Style = AppStyles.buttonSecondary,
				Text = Standard.Resx.AppResources.Done
			};
			doneBtn.SetBinding(Button.CommandProperty, "GoBackCommand");

			var label = new Label
			{
				Text = Standard.Resx.AppResources.FeedbackResponse,
				Style = AppStyles.LabelPrimary,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			};
			label.SetDynamicResource(Label.TextColorProperty, "textColorPrimary");

			Content = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Children = {
					new StackLayout
					{
						// SwitchPlatform picks one of its three values by Device.RuntimePlatform,
						// so spacing and margin differ per platform; AppExtensions decides which
						// argument applies to which platform.
						Spacing = AppExtensions.SwitchPlatform(Device.RuntimePlatform, 16d, 35d, 0d),
						Margin = AppExtensions.SwitchPlatform(Device.RuntimePlatform, new Thickness(30,20,30,80), new Thickness(30,30,30,80), new Thickness(10,5,10,40)),
						Orientation = StackOrientation.Vertical,
						Children = {label,doneBtn}
					}
				}
			};

		}
		protected override void OnAppearing()
		{
			// The shared view model's rating is cleared here, so a later visit to the feedback
			// form starts with no stars.
			VM.Rating = 0;
			SystemServices.LogNavigation(null);
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			this.RemoveAnimations();
		}
	}
}
