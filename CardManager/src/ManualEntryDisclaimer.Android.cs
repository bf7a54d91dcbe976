/*
 * Shows an info icon and a manually-entered notice in one horizontal row. When the row is tapped
 * it runs the bindable Command, passing the view itself as the parameter. The tap handler is
 * attached in the constructor and detached in the finalizer.
 */
using System;
using Xamarin.Forms;

namespace CardManager
{
	public class ManualEntryDisclaimer : ContentView
	{
		TapGestureRecognizer _gesture;

		public ManualEntryDisclaimer()
		{
			var fontSize = 14;

			var icon = new Label()
			{
				Text = "ⓘ",
				TextColor = Color.FromHex("#5858A8"),
				FontSize = fontSize * 1.5,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			var label = new Label()
			{
				Style = AppStyles.LabelPrimaryTruncate,
				Text = Standard.Resx.AppResources.ManuallyEntered,
				TextColor = Color.FromHex("#5858A8"),
				FontSize = fontSize,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center
			};

			_gesture = new TapGestureRecognizer();
			_gesture.Tapped += Gesture_Tapped;

			Content = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = 5,
				Margin = new Thickness(5, 0, 0, -10),
				Children = { icon, label },
				GestureRecognizers = { _gesture }
			};
		}

		public static readonly BindableProperty CommandProperty = BindableProperty.Create(
			 "Command", typeof(System.Windows.Input.ICommand), typeof(ManualEntryDisclaimer), null, BindingMode.TwoWay, null, null);

		public System.Windows.Input.ICommand Command
		{
			get { return (System.Windows.Input.ICommand)GetValue(CommandProperty); }
			set
			{
				if (Equals(Command, value))
				{
					return;
				}
				SetValue(CommandProperty, value);
				OnPropertyChanged("Command");
			}
		}

		void Gesture_Tapped(object sender, System.EventArgs e)
		{
			// With no Command set, a tap does nothing; CanExecute is not checked before Execute.
			Command?.Execute(this);
		}

		~ManualEntryDisclaimer()
		{
			// The handler is removed only when the recognizer was created, which the constructor
			// always does.
			if (_gesture != null)
				_gesture.Tapped -= Gesture_Tapped;
		}
	}
}
