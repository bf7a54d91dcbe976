using System;
using CardManager.Services;
using CardManager.Standard.Resx;
using Syncfusion.SfPicker.XForms;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager.CustomControls
{
    /// <summary>
    /// A custom grid that combines an entry and a button to navigate to the scanner
    /// </summary>
    public class ScannerEntry : Grid
    {
        /// <summary>
        /// Bindable propety for the next focus logic
        /// </summary>
        public static readonly BindableProperty NextFocusCommandProperty = BindableProperty.Create(nameof(NextFocusCommand), typeof(Command), typeof(ScannerEntry));

        /// <summary>
        /// Bindable property that controls if the control is read-only
        /// </summary>
        public static readonly BindableProperty IsControlReadOnlyProperty = BindableProperty.Create(nameof(IsControlReadOnly), typeof(bool), typeof(ScannerEntry));

        /// <summary>
        /// Bindable property for the return key type on the keyboard
        /// </summary>
        public static readonly BindableProperty ReturnKeyTypeProperty = BindableProperty.Create(nameof(ReturnKeyType), typeof(ReturnType), typeof(ScannerEntry), ReturnType.Next);

        /// <summary>
        /// Bindable proeprty for the tab index on the entry view
        /// </summary>
        public static readonly BindableProperty TabIndexEntryProperty = BindableProperty.Create(nameof(TabIndex), typeof(int), typeof(ScannerEntry));

        /// <summary>
        /// Bindable property for the <see cref="HasError"/> property.
        /// </summary>
        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(nameof(HasError), typeof(bool), typeof(ScannerEntry), false);

        /// <summary>
        /// Bindable property for the <see cref="ScannerText"/> property.
        /// </summary>
        public static readonly BindableProperty ScannerTextProperty = BindableProperty.Create(nameof(ScannerText), typeof(string), typeof(ScannerEntry));

        /// <summary>
        /// Bindable property for the <see cref="HintText"/> property.
        /// </summary>
        public static readonly BindableProperty HintTextProperty = BindableProperty.Create(nameof(HintText), typeof(string), typeof(ScannerEntry));

        /// <summary>
        /// What do we want to do on return button
        /// </summary>
        public Command NextFocusCommand
        {
            // The getter reads the bindable value, so the Entry's ReturnCommand binding below
            // follows this property.
            get => (Command)GetValue(NextFocusCommandProperty);
            set
            {
                // Skips setting an equal value, so no change is raised twice.
                if (Equals(NextFocusCommand, value)) return;
                SetValue(NextFocusCommandProperty, value);
                OnPropertyChanged(nameof(NextFocusCommand));
            }
        }

        /// <summary>
        /// Determines if the entry is read-only or editable
        /// </summary>
        public bool IsControlReadOnly
        {
            get => (bool)GetValue(IsControlReadOnlyProperty);
            set
            {
                if (IsControlReadOnly == value) return;
                SetValue(IsControlReadOnlyProperty, value);
                OnPropertyChanged(nameof(IsControlReadOnly));
            }
        }

        /// <summary>
        /// Gets or sets the type of return key.
        /// </summary>
        /// <value>The type of the return key.</value>
        public ReturnType ReturnKeyType
        {
            get => (ReturnType)GetValue(ReturnKeyTypeProperty);
            set
            {
                if (ReturnKeyType == value) return;
                SetValue(ReturnKeyTypeProperty, value);
                OnPropertyChanged(nameof(ReturnKeyType));
            }
        }

        /// <summary>
        /// Sets or gets the order of tabbing on an entry object
        /// </summary>
        public int TabIndexEntry
        {
            get => (int)GetValue(TabIndexEntryProperty);
            set
            {
                if (TabIndexEntry == value) return;
                SetValue(TabIndexEntryProperty, value);
                OnPropertyChanged(nameof(TabIndexEntry));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this control has error.
        /// </summary>
        /// <value><c>true</c> if this control has error; otherwise, <c>false</c>.</value>
        public bool HasError
        {
            get => (bool)GetValue(HasErrorProperty);
            set
            {
                if (HasError == value) return;
                SetValue(HasErrorProperty, value);
                OnPropertyChanged(nameof(HasError));
            }
        }

        /// <summary>
        /// Gets or sets the scanned text.
        /// </summary>
        public string  ScannerText
        {
            set
            {
                // Ordinal comparison, so only a change in the exact characters counts as new text.
                if (string.Equals(ScannerText, value, StringComparison.Ordinal)) return;
                SetValue(ScannerTextProperty, value);
                OnPropertyChanged(nameof(ScannerText));
            }
            get => (string)GetValue(ScannerTextProperty);
        }

        /// <summary>
        /// Gets and sets the floating label text.
        /// </summary>
        public string HintText
        {
            set
            {
                if (string.Equals(HintText, value, StringComparison.Ordinal)) return;
                SetValue(HintTextProperty, value);
                OnPropertyChanged(nameof(HintText));
            }
            get => (string)GetValue(HintTextProperty);
        }

        /// <summary>
        /// Gets or sets the entry for text input
        /// </summary>
        private Xamarin.Forms.Entry txtCardNumberEntry;

        /// <summary>
        /// Gets or sets the text layout field for the entry
        /// </summary>
        private SfTextInputLayout txtCardNumber;

        /// <summary>
        /// Gets or sets the scanner button
        /// </summary>        
        private ImageButton btnCardNumber;

        /// <summary>
        /// ScannerEntry component constructor
        /// </summary>
        public ScannerEntry()
        {
            // Passes focus on the grid to the input layout, so focusing the control from outside
            // reaches the text field.
            Focused += OnGridFocused;

            // Create Entry
            txtCardNumberEntry = new EntryKeyboardSelector()
            {
                TabIndex = 2,
                Style = (Style)Application.Current.Resources["entryStyle"],
                ReturnType = ReturnType.Next,
                ReturnCommand = NextFocusCommand,
                IsEnabled = !IsControlReadOnly,
                Text = ScannerText
            };

            // Binding to this control, not to the page's binding context, lets the page set these
            // properties from its own bindings.
            txtCardNumberEntry.BindingContext = this;
            // The values given in the initializer are only the first ones; the bindings below keep
            // them in step afterwards.
            txtCardNumberEntry.SetBinding(Entry.ReturnCommandProperty, new Binding(nameof(NextFocusCommand)));
            txtCardNumberEntry.SetBinding(IsEnabledProperty, new Binding(nameof(IsControlReadOnly), converter: new InvertBoolConverter()));
            // Two-way, so typed text reaches ScannerText and a scanned value written to
            // ScannerText shows in the field.
            txtCardNumberEntry.SetBinding(Entry.TextProperty, new Binding(nameof(ScannerText), BindingMode.TwoWay));
            // This binding replaces the fixed tab index given in the initializer.
            txtCardNumberEntry.SetBinding(TabIndexProperty, new Binding(nameof(TabIndexEntry), BindingMode.OneWay));
            txtCardNumberEntry.SetBinding(Entry.ReturnTypeProperty, new Binding(nameof(ReturnKeyType), BindingMode.OneWay));

            // Layout for the Entry
            txtCardNumber = new SfTextInputLayout
            {
                Style = (Style)Application.Current.Resources["sfTextInputStyle"],
                Hint = AppResources.CardOrBarcodeNumber,
                InputView = txtCardNumberEntry,
                IsEnabled = !IsControlReadOnly,
                HelperText = AppResources.ClickOrEnterText
            };

            // The layout's enabled state, error display and hint follow this control's properties.
            txtCardNumber.BindingContext = this;
            txtCardNumber.SetBinding(SfTextInputLayout.IsEnabledProperty,
                                        new Binding(nameof(IsControlReadOnly), converter: new InvertBoolConverter()));
            // The initializer sets the hint to the card number text; a bound HintText replaces it.
            txtCardNumber.SetBinding(SfTextInputLayout.HasErrorProperty, new Binding(nameof(HasError)));
            txtCardNumber.SetBinding(SfTextInputLayout.HintProperty, new Binding(nameof(HintText)));

            // Scanner button        
            btnCardNumber = new ImageButton
            {
                IsVisible = !IsControlReadOnly,
                Style = (Style)Application.Current.Resources["entryImageButton"],
                Source = new FontImageSource
                {
                    FontFamily = "MaterialIconFont",
                    Glyph = "\uDB80\uDC72",
                    Size = 25,
                    Color = Color.White
                },
                Command = new Command((obj) => { 
                    // The command does not wait for navigation; a second tap before the scanner
                    // opens starts navigation again.
                    Navigator.NavigateToScanningPageAsync().ConfigureAwait(false);
                })
            };

            // The scanner button is hidden while the control is read-only, so a read-only value
            // cannot be replaced by scanning.
            btnCardNumber.BindingContext = this;
            btnCardNumber.SetBinding(IsVisibleProperty, new Binding(nameof(IsControlReadOnly), converter: new InvertBoolConverter()));

            // Update the Column Definitions to be Percentage
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                new ColumnDefinition {Width = new GridLength(AppStyles.XfxEntryIconSize)}
            };

            // Leaves 8 units of space below the control.
            Margin = new Thickness(0, 0, 0, 8);

            // Update the Row Definitions
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
            };

            // Add the entry to the grid which spans both columns
            this.AddChild(txtCardNumber, 0, 0, 1, 2);
            // The button is added after the layout, which spans both columns, so it is drawn on
            // top of the layout's right edge.
            this.AddChild(btnCardNumber, 0, 1, 1);
        }

        /// <summary>
        /// On grid focus events
        /// </summary>
        /// <param name="sender">Object who sent the event</param>
        /// <param name="e">Event arguments</param>
        private void OnGridFocused(object sender, FocusEventArgs e)
        {
            // The null check covers focus raised before the layout is created in the constructor.
            txtCardNumber?.Focus();
        }

        /// <summary>
        /// Detaches the focus handler
        /// </summary>
        ~ScannerEntry()
        {
            // Runs only when the grid is collected; it removes a handler the grid holds on itself.
            Focused -= OnGridFocused;
        }
    }
}
