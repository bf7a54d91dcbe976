
/*
 * Builds a date field from a text entry inside a Syncfusion input layout, an image button, and a
 * hidden DatePickerExt, all laid out in one Grid. The entry's Text is bound two-way to DateText,
 * and its enabled state is bound to the inverse of IsControlReadOnly; the button is hidden while
 * read-only. Pressing the button, or focusing an empty entry, calls ToggleDatePicker to open the
 * picker. A chosen date is written into the entry as a short date string, which then flows into
 * DateText through the binding.
 */
using Syncfusion.XForms.TextInputLayout;

using System;

using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

using Command = Xamarin.Forms.Command;
using DateChangedEventArgs = Xamarin.Forms.DateChangedEventArgs;
using VisualElement = Xamarin.Forms.VisualElement;

namespace CardManager.CustomControls
{
    public class ClearableDatePicker : Grid
    {
        /// <summary>
        /// Created once in the constructor; the event handlers and the finalizer use these same
        /// instances.
        /// </summary>
        Entry txtExpirationDateEntry;
        SfTextInputLayout txtExpirationDate;
        ImageButton btnExpDate;
        DatePickerExt dpkExpirationDate;

        #region Extensible Properties

        #region NextFocusCommand
        public static readonly BindableProperty NextFocusCommandProperty =
            BindableProperty.Create(
                "NextFocusCommand",
                typeof(Command),
                typeof(ClearableDatePicker),
                null,
                defaultBindingMode: BindingMode.OneWay);

        public Command NextFocusCommand
        {
            get { return (Command)GetValue(NextFocusCommandProperty); }
            set
            {
                if (NextFocusCommand != value)
                {
                    SetValue(NextFocusCommandProperty, value);
                    OnPropertyChanged("NextFocusCommand");
                }
            }
        }
        #endregion NextFocusCommand

        #region IsControlReadOnly
        /// <summary>
        /// Drives three bindings set up in the constructor: when true, the entry and layout are
        /// disabled and the button is hidden.
        /// </summary>
        public static readonly BindableProperty IsControlReadOnlyProperty =
            BindableProperty.Create(
                "IsControlReadOnly",
                typeof(bool),
                typeof(ClearableDatePicker),
                default(bool),
                defaultBindingMode: BindingMode.OneWay);

        public bool IsControlReadOnly
        {
            get { return (bool)GetValue(IsControlReadOnlyProperty); }
            set
            {
                if (IsControlReadOnly != value)
                {
                    SetValue(IsControlReadOnlyProperty, value);
                    OnPropertyChanged("IsControlReadOnly");
                }
            }
        }
        #endregion IsControlReadOnly

        #region DateText
        public static readonly BindableProperty DateTextProperty =
            BindableProperty.Create(
                "DateText",
                typeof(string),
                typeof(ClearableDatePicker),
                default(string),
                defaultBindingMode: BindingMode.OneWay);

        public string DateText
        {
            set
            {
                // Ordinal comparison, so only an exact text change is stored and raises
                // notifications; assigning an equal string, or null when already null, does
                // nothing.
                if (!string.Equals(DateText, value, StringComparison.Ordinal))
                {
                    SetValue(DateTextProperty, value);
                    OnPropertyChanged(nameof(DateText));
                }
            }
            get { return (string)GetValue(DateTextProperty); }
        }
        #endregion DateText

        #endregion Extensible Properties

        #region Constructor
        /// <summary>
        /// Detaches the Focused and DateSelected handlers that the constructor attached.
        /// </summary>
        ~ClearableDatePicker()
        {
            txtExpirationDateEntry.Focused -= TextExpirationFocused;
            dpkExpirationDate.DateSelected -= ExpirationDateSelected;
        }

        public ClearableDatePicker()
        {
            // These initializer values are read while the properties still hold their defaults.
            // IsEnabled and Text are replaced by the bindings below, but ReturnCommand keeps the
            // value read here.
            txtExpirationDateEntry = new Entry()
            {
                Style = (Style)Application.Current.Resources["entryStyle"],
                ReturnType = ReturnType.Next,
                ReturnCommand = NextFocusCommand,
                IsEnabled = !IsControlReadOnly,
                Text = DateText,
            };
            // Making the control its own binding context lets the binding paths below resolve to
            // its own bindable properties.
            txtExpirationDateEntry.BindingContext = this;
            // InvertBoolConverter yields IsEnabled = !IsControlReadOnly.
            txtExpirationDateEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsControlReadOnly", BindingMode.Default, new InvertBoolConverter()));
            // Two-way, so typed text and picked dates update DateText, and setting DateText
            // updates the entry.
            txtExpirationDateEntry.SetBinding(Entry.TextProperty, new Binding("DateText", BindingMode.TwoWay));
            
            txtExpirationDate = new SfTextInputLayout()
            {
                TabIndex = 2,    
                Style = (Style)Application.Current.Resources["sfTextInputStyle"],
                Hint = Standard.Resx.AppResources.ExpirationDate,
                InputView = txtExpirationDateEntry,
                IsEnabled = !IsControlReadOnly,
                HelperText = "Click button or enter",
            };
            txtExpirationDate.BindingContext = this;
            txtExpirationDate.SetBinding(SfTextInputLayout.IsEnabledProperty, new Binding("IsControlReadOnly", BindingMode.Default, new InvertBoolConverter()));

            btnExpDate = new ImageButton()
            {
                Style = (Style)Application.Current.Resources["entryImageButton"],
                Source = new FontImageSource()
                {
                    FontFamily = @"MaterialIconFont",
                    Glyph = "\uDB80\uDCED",
                    Size = 25,
                    Color = Color.White,
                },
                Command = new Command(obj => { ToggleDatePicker(); }),
            };
            btnExpDate.BindingContext = this;
            btnExpDate.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsControlReadOnly", BindingMode.Default, new InvertBoolConverter()));

            // Never shown itself; ToggleDatePicker opens its dialog.
            dpkExpirationDate = new DatePickerExt() { IsVisible = false };

            // Column 0 stretches to fill the width, and column 1 is fixed at the icon size for the
            // button and the picker.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Star)
                },
                new ColumnDefinition()
                {
                    Width = new GridLength(AppStyles.XfxEntryIconSize, GridUnitType.Absolute)
                },
            };

            txtExpirationDateEntry.Focused += TextExpirationFocused;
            dpkExpirationDate.DateSelected += ExpirationDateSelected;

            this.AddChild(txtExpirationDate, 0, 0, 1, 2);
            this.AddChild(btnExpDate, 0, 1, 1, 1);
            this.AddChild(dpkExpirationDate, 0, 1, 1, 1);           
        }
        #endregion

        #region Method Definition

        private void ToggleDatePicker()
        {
            // On Android the picker's ShowPicker delegate opens the dialog directly; if it is
            // unset, nothing opens. The soft keyboard is then hidden.
            if (Device.RuntimePlatform == Device.Android)
            {
                dpkExpirationDate.ShowPicker?.Invoke();
                SystemServices.HideSoftKeyBoard(true, false);
            }
            else
            {
                // Elsewhere, focusing the picker opens it. If it is already focused, it is
                // unfocused first so the next Focus call takes effect again. This is posted to the
                // main thread because it touches UI.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (dpkExpirationDate.IsFocused)
                    {
                        dpkExpirationDate?.Unfocus();
                    }
                    dpkExpirationDate.Focus();
                });
            }
        }

        private void TextExpirationFocused(object sender, EventArgs e)
        {
            // The picker opens on its own only when the entry is empty or whitespace, so an
            // existing date can still be edited by typing.
            if (string.IsNullOrWhiteSpace(txtExpirationDateEntry?.Text))
            {
                ToggleDatePicker();
            }
        }

        void ExpirationDateSelected(object sender, DateChangedEventArgs e)
        {
            if (txtExpirationDateEntry == null)
            {
                return;
            }
            
            var datePicker = (DatePicker)sender;
            // "d" is the current culture's short date pattern, so the time part is dropped.
            string strDate = datePicker.Date.ToString("d");

            // Through the two-way binding, this also sets DateText.
            txtExpirationDateEntry.Text = strDate;
        }
        #endregion

        #region Command Definitions
        /// <summary>
        /// Wraps ToggleDatePicker with a command-style object parameter, which it ignores.
        /// </summary>
        void ExecuteToggleDatePicker(object obj)
        {
            ToggleDatePicker();
        }
        #endregion
    }
}
