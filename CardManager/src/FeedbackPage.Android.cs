/*
 * Builds the feedback form in code over FeedbackViewModel. The form has a five-star rating, a
 * comments editor inside a bordered frame, an email field and a send button. Rating, Comments and
 * EmailAddress are bound to the view model, and the email field is visible only while NoPriorEmail
 * is true. Every appearance restores the saved brightness, clears the rating and comments, and
 * starts a check for a saved email address.
 */
using CardManager.Config;
using CardManager.Extensions;
using Syncfusion.SfRating.XForms;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager
{
	public class FeedbackPage : CorePage<FeedbackViewModel>
	{
		public FeedbackPage()
		{
			SetDynamicResource(VisualElement.BackgroundColorProperty, "backGroundColorPrimary");

			Title = Standard.Resx.AppResources.SendFeedback;

			var letUsKnow = new Label
			{
				Text = Standard.Resx.AppResources.FeedbackPrompt,
				Style = AppStyles.LabelPrimary,
				LineBreakMode = LineBreakMode.WordWrap,
				AutomationId = "lblLetUsKnow"
			};
			letUsKnow.SetDynamicResource(Label.TextColorProperty, "textColorPrimary");

			var deviceWidth = DeviceDisplay.MainDisplayInfo.Width;

			var rateApp = new SfRating
			{
				ItemCount = 5,
				ItemSize = 48,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				ItemSpacing =deviceWidth>800?15:5,
				RatingSettings=new SfRatingSettings { RatedFill=Color.Gold,UnRatedFill=Color.WhiteSmoke}
			};
			// The binding is two-way so a tapped star count writes back to Rating, and setting
			// Rating to 0 on appearing clears the stars.
			rateApp.SetBinding(SfRating.ValueProperty, new Binding("Rating", BindingMode.TwoWay));

			var commentsLabel = new Label { Text = Standard.Resx.AppResources.FeedbackCommentsPrompt, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 20, 0, 0) };
			commentsLabel.SetDynamicResource(Label.TextColorProperty, "textColorPrimary");


			//Editor appears gray on iOS so using frame to still allow indiciating multi-lines of text
			var commentsEditor = new Editor
			{
				HeightRequest = 150,
				Keyboard = Keyboard.Text
			};
			commentsEditor.SetDynamicResource(VisualElement.BackgroundColorProperty, "lightColor");
			commentsEditor.SetDynamicResource(Editor.TextColorProperty, "darkColor");
			commentsEditor.SetBinding(Editor.TextProperty, new Binding("Comments", BindingMode.TwoWay));

			// A padding of 1 lets the frame's border show as a thin line around the editor.
			var commentsBox = new Frame
			{
				Padding = 1,
				HasShadow = false,
				Content = commentsEditor,
				BorderColor=Color.DarkSlateGray
			};

			var emailPrompt = new Label { Text = Standard.Resx.AppResources.EmailNeededPrompt, Style = AppStyles.LabelPrimary, Margin = new Thickness(0, 25, 0, 0) };
			emailPrompt.SetDynamicResource(Label.TextColorProperty, "textColorPrimary");
			// Once a binding context is present, the LabelEmail binding replaces the prompt text
			// set above.
			emailPrompt.SetBinding(Label.TextProperty, "LabelEmail");
			var emailEntry = new Entry
			{
				Placeholder = Standard.Resx.AppResources.EmailAddress,
				Keyboard = Keyboard.Email,
				ReturnType = ReturnType.Done
			};
			emailEntry.SetBinding(Entry.TextProperty, "EmailAddress");
			emailEntry.SetDynamicResource(Entry.TextColorProperty, "darkColor");
			emailEntry.SetDynamicResource(VisualElement.BackgroundColorProperty, "lightColor");

			var emailFrame = new SfTextInputLayout
			{ 
				ContainerType= ContainerType.Filled,
				InputView = emailEntry,
				Margin = new Thickness(0,0,0,20),
				BackgroundColor=Color.Transparent

			};
			// The email input is shown only while NoPriorEmail is true; otherwise it takes no
			// space in the stack.
			emailFrame.SetBinding(VisualElement.IsVisibleProperty, "NoPriorEmail");
			emailFrame.SetDynamicResource(SfTextInputLayout.ContainerBackgroundColorProperty, "lightColor");

			var submitCommentsBtn = new Button
			{
				Text = Standard.Resx.AppResources.SendFeedback,
				Command = VM.SendFeedbackCommand
			};
			submitCommentsBtn.SetDynamicResource(VisualElement.StyleProperty, "buttonPrimary");

			StackLayout mainStack = new StackLayout
			{
				Children = {
					letUsKnow,
					rateApp,
					commentsLabel,
					commentsBox,
					emailPrompt,
					emailFrame,
					submitCommentsBtn
				},
				Padding = new Thickness(30, 20)
			};

			Content = new ScrollView
			{

				Content = new ContentView
				{
					Content = mainStack
				}
			};

		}

		/// <summary>
		/// Restores the brightness saved in AppData.PreviousBrightness, then clears Rating and
		/// Comments so every visit starts empty, and asks again whether an email address is saved.
		/// </summary>
		protected override void OnAppearing()
		{
			SystemServices.ChangeBrightness(AppData.PreviousBrightness);
			VM.Rating = 0;
			VM.Comments = string.Empty;
			// The check is started without awaiting it, so anything it sets on the view model
			// arrives after the page has appeared.
			VM.CheckPriorEmailAsync().Forget();
			SystemServices.LogNavigation(null);
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			this.RemoveAnimations();
		}
	}
}
