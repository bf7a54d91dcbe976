/*
 * Base content view for the pass add/edit pages. It lazily builds a scan button and a dialog-mode
 * date-time picker, then wires both up in the constructor. The scan button opens the scanning page
 * and hides while the bound IsReadOnly is true. The picker gets its own view model with
 * SelectedTime two-way bound to its selection, and a column-loaded handler sizes its columns per
 * platform.
 */
using CardManager.CustomControls;
using CardManager.Services;
using CardManager.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xamarin.Forms.CommonCore.Helpers;
using Xamarin.Forms.CommonCore.ViewModels;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using TextInputLayout = Syncfusion.XForms.TextInputLayout.SfTextInputLayout;

namespace CardManager.Views.Cards.AddEditPages
{
    public class AddEditPassBase : ContentView
    {
		private TextInputLayout txtNotes;
		private TextInputLayout _txtPin;
		private ImageButton notesButton;
		private ImageButton cardNumberButton;
		private Grid notesGrid;
		private Entry txtNotesEntry;
		private Entry _txtPinEntry;
		private CustomDateTimePicker dateTimePicker;

		/// <summary>
		/// Resolved from CoreDependencyService on every read rather than cached in a field.
		/// </summary>
		public AddEditCardViewModel VM
		{
			get { return CoreDependencyService.GetViewModel<AddEditCardViewModel>(false); }
		}

		public ImageButton CardNumberButton
		{
			get
			{
				// Created on first read, so the constructor and later readers share one instance
				// until the setter replaces it.
				if (cardNumberButton == null)
				{
					cardNumberButton = new ImageButton
					{
						Style = (Style)Application.Current.Resources["entryImageButton"],
						Source = new FontImageSource { FontFamily = "MaterialIconFont", Glyph = "\uDB80\uDC72", Size = 25, Color = Color.White },
						Command = new Command(obj => { Navigator.NavigateToScanningPageAsync().ConfigureAwait(false); })
					};
				}
				return cardNumberButton;
			}
			set
			{
				// Skipping equal values keeps PropertyChanged from firing when nothing changed.
				if (Equals(cardNumberButton, value))
					return;
				cardNumberButton = value;
				OnPropertyChanged(nameof(CardNumberButton));
			}
		}

		public CustomDateTimePicker DateTimePicker
		{
			get
			{
				if (dateTimePicker == null)
				{
					dateTimePicker = new CustomDateTimePicker
					{
						ColumnHeaderHeight = 50,
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Center,
						PickerHeight = 300,
						PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog,
						PickerWidth = 310
					};
				}
				return dateTimePicker;
			}
			set
			{
				if (Equals(dateTimePicker, value))
					return;
				dateTimePicker = value;
				OnPropertyChanged(nameof(DateTimePicker));
			}
		}
		public AddEditPassBase()
        {
			#region setup buttons
			CardNumberButton.SetDynamicResource(BackgroundColorProperty, "primaryColor");
			// The path resolves against the button's binding context, and the inverter makes the
			// button visible only while IsReadOnly is false.
			CardNumberButton.SetBinding(IsVisibleProperty, new Binding("IsReadOnly", BindingMode.OneWay, new InvertBoolConverter()));
			#endregion
			#region setup DatePickers
			// A separate context makes SelectedTime bind to this DateTimePickerViewModel rather
			// than the context inherited from the page.
			DateTimePicker.BindingContext = new DateTimePickerViewModel();
			DateTimePicker.SetBinding(Syncfusion.SfPicker.XForms.SfPicker.SelectedItemProperty, "SelectedTime", BindingMode.TwoWay);
			DateTimePicker.OnColumnLoaded += date_OnColumnLoaded;
            #endregion
        }

        /// <summary>
        /// Widths are chosen by column index 0 to 3 and platform, and any other column keeps the
        /// picker's own width.
        /// </summary>
        void date_OnColumnLoaded(object sender, Syncfusion.SfPicker.XForms.ColumnLoadedEventArgs e)
		{
			if (Device.RuntimePlatform == Device.Android)
			{
				if (e.Column == 0)
				{
					e.ColumnWidth = 400;
				}
				if (e.Column == 1)
				{
					e.ColumnWidth = 150;
				}
				if (e.Column == 2)
				{
					e.ColumnWidth = 150;
				}
				if (e.Column == 3)
				{
					e.ColumnWidth = 200;
				}
			}
			// On iOS the four columns get 130, 50, 50 and 70.
			if (Device.RuntimePlatform == Device.iOS)
			{
				if (e.Column == 0)
				{
					e.ColumnWidth = 130;
				}
				if (e.Column == 1)
				{
					e.ColumnWidth = 50;
				}
				if (e.Column == 2)
				{
					e.ColumnWidth = 50;
				}
				if (e.Column == 3)
				{
					e.ColumnWidth = 70;
				}
			}
			else
			{
				if (e.Column == 0)
				{
					e.ColumnWidth = 130;
				}
			}
		}
	}
}
