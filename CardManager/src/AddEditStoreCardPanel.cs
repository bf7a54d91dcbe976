/*
 * Builds the add/edit form for a store card in code and binds every field to the object passed to
 * the constructor. That object must expose the bound paths, such as ActiveCard,
 * ActiveCardMerchant, ActiveCardCardNumber, IsReadOnly, CardTypeSegments and the save and cancel
 * commands. Several parts of the form are disabled or hidden while IsReadOnly is true, through
 * InvertBoolConverter with one-way bindings. The save and cancel buttons are created lazily by
 * their properties, so the constructor's first read of each property creates, styles and places
 * it. Focus changes on the balance field are written back to ActiveCard.IsBalanceFocused.
 */
using CardManager.CustomControls;
using CardManager.Standard.Resx;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager
{
    public class AddEditStoreCardPanel : CardManager.Views.Cards.AddEditPages.AddEditPassBase
    {
        /// <summary>
        /// Backing fields stay null until the matching property getter first runs.
        /// </summary>
        Button _btnSave;
        Button _btnCancel;

        public Button BtnSave
        {
            // The first read creates the button and binds its Command to SaveCardCommand, which
            // resolves against the binding context the button inherits once it is in the layout.
            get => _btnSave ?? (_btnSave = new Button { Text = AppResources.Save, AutomationId = "btnSave" }
                .SetBinding(Button.CommandProperty, "SaveCardCommand"));
            set
            {
                // Assigning the same instance again returns early, so PropertyChanged is raised
                // only for a real change.
                if (Equals(_btnSave, value))
                {
                    return;
                }

                _btnSave = value;

                OnPropertyChanged(nameof(BtnSave));
            }
        }

        public Button BtnCancel
        {
            // Created the same lazy way as BtnSave, with Command bound to CancelCommand.
            get => _btnCancel ?? (_btnCancel = new Button { Text = AppResources.Cancel, AutomationId = "btnCancel" }
                .SetBinding(Button.CommandProperty, "CancelCommand"));
            set
            {
                if (Equals(_btnCancel, value))
                {
                    return;
                }

                _btnCancel = value;

                OnPropertyChanged(nameof(BtnCancel));
            }
        }

        public AddEditStoreCardPanel(object bindingcontext)
        {
            // This is set before any child is built, and children added below inherit it, so every
            // binding path in this constructor is resolved against this object.
            BindingContext = bindingcontext;

            // TabIndex runs 1 to 6 from merchant to expiration date, matching the top-to-bottom
            // order of formStack.
            var datePicker = new NullableDatePicker
            {
                TabIndex = 6,
                Style = (Style)Application.Current.Resources["datePickerStyle"]
            }.SetBinding(NullableDatePicker.NullableDateProperty, "ActiveCard.ExpirationDate");

            var dateLayout = new SfTextInputLayout
            {
                Style = (Style)Application.Current.Resources["sfTextInputStyle"],
                Hint = AppResources.ExpirationDate,
                ErrorText = AppResources.FieldRequired,
                InputView = datePicker
            };

            var noteEntry = new Entry
            {
                TabIndex = 5,
                Keyboard = Keyboard.Create(KeyboardFlags.All),
                Style = (Style)Application.Current.Resources["entryStyle"],
                ReturnType = ReturnType.Done
            }.SetBinding(Entry.TextProperty, "ActiveCard.Notes");

            // While IsReadOnly is true the notes input is disabled; OneWay means the layout never
            // writes IsEnabled back to the binding context.
            var noteLayout = new SfTextInputLayout
            {
                Style = (Style)Application.Current.Resources["sfTextInputStyle"],
                HelperText = AppResources.ClickOrEnterText,
                Hint = AppResources.Notes,
                InputView = noteEntry
            }.SetBinding(SfTextInputLayout.IsEnabledProperty, "IsReadOnly", converter: new InvertBoolConverter(), mode: BindingMode.OneWay);

            // This button is visible only while IsReadOnly is false; its command starts
            // VM.BeginEditNotesAsync and does not wait for it.
            var editNotesBtn = new ImageButton
            {
                Style = AppStyles.EntryImageButton,
                Source = new FontImageSource
                {
                    FontFamily = "MaterialIconFont",
                    Glyph = "\U000F039B",
                    Size = 25,
                    Color = Color.White
                },
                Command = new Command((obj) => VM.BeginEditNotesAsync().ConfigureAwait(false))
            }.DynamicResource(BackgroundColorProperty, "primaryColor")
                .SetBinding(IsVisibleProperty, "IsReadOnly", converter: new InvertBoolConverter(), mode: BindingMode.OneWay);

            var notesGrid = new Grid { Margin = new Thickness(0, 0, 0, 8) };
            notesGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // The fixed second column, AppStyles.XfxEntryIconSize wide, keeps the edit button at
            // icon size while the notes field takes the remaining width.
            notesGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(AppStyles.XfxEntryIconSize, GridUnitType.Absolute) });

            notesGrid.AddChild(noteLayout, 0, 0, 1, 2);
            // The button is added after the notes layout, so wherever they overlap it is drawn on
            // top.
            notesGrid.AddChild(editNotesBtn, 0, 1);

            // DecimalCultureConverter converts between the entry text and ActiveCard.BalanceEdit.
            var balanceEdit = new Entry
            {
                TabIndex = 4,
                Keyboard = Keyboard.Numeric,
                Style = (Style)Application.Current.Resources["entryStyle"],
                ReturnType = ReturnType.Next
            }.DynamicResource(Entry.TextColorProperty, "textColorPrimary")
            .SetBinding(Entry.TextProperty, "ActiveCard.BalanceEdit", converter: new DecimalCultureConverter())
            .Invoke(entry =>
            {
                // The two handlers at the end of the class keep ActiveCard.IsBalanceFocused in
                // step with this entry's focus.
                entry.Focused += OnBalanceFocused;
                entry.Unfocused += OnBalanceUnFocused;
            });

            // The whole balance block, label included, is hidden when IsBalanceVisible is false.
            var balanceLayout = new SfTextInputLayout
            {
                Style = (Style)Application.Current.Resources["sfTextInputStyle"],
                Hint = AppResources.Balance,
                InputView = balanceEdit
            }.SetBinding(IsVisibleProperty, "IsBalanceVisible");

            var pinEntry = new EntryKeyboardSelector
            {
                TabIndex = 3,
                Style = (Style)Application.Current.Resources["entryStyle"],
                ReturnType = ReturnType.Next
            }.SetBinding(Entry.TextProperty, "ActiveCard.Pin");

            // The fixed Pin hint is only the initial value; once the binding resolves, the hint
            // shows ActiveCard.PinPlaceHolder.
            var pinLayout = new SfTextInputLayout
            {
                Style = (Style)Application.Current.Resources["sfTextInputStyle"],
                Hint = AppResources.Pin,
                InputView = pinEntry
            }.SetBinding(SfTextInputLayout.HintProperty, "ActiveCard.PinPlaceHolder", mode: BindingMode.OneWay);

            // ScannerEntry takes its own TabIndexEntry and ReturnKeyType properties rather than
            // the Entry ones, and is disabled while IsReadOnly is true.
            var scannerEntry = new ScannerEntry
            {
                TabIndexEntry = 2,
                ReturnKeyType = ReturnType.Next
            }.SetBinding(ScannerEntry.HasErrorProperty, "DisplayCardNumberError")
            .SetBinding(IsEnabledProperty, "IsReadOnly", converter: new InvertBoolConverter(), mode: BindingMode.OneWay)
            .SetBinding(ScannerEntry.ScannerTextProperty, "ActiveCardCardNumber")
            .SetBinding(ScannerEntry.HintTextProperty, "ActiveCard.CardNumberStoreCardPlaceHolder", mode: BindingMode.OneWay);

            var merchantEntry = new Entry
            {
                TabIndex = 1,
                Keyboard = Keyboard.Create(KeyboardFlags.All),
                Style = (Style)Application.Current.Resources["entryStyle"],
                ReturnType = ReturnType.Next
            }.SetBinding(Entry.TextProperty, "ActiveCardMerchant");

            // The error state comes from DisplayMerchantError on the binding context.
            var merchantLayout = new SfTextInputLayout
            {
                Style = (Style)Application.Current.Resources["sfTextInputStyle"],
                Hint = AppResources.PassName,
                InputView = merchantEntry
            }.SetBinding(SfTextInputLayout.HasErrorProperty, "DisplayMerchantError");

            // The icon font family depends on the platform: iOS gets a font family name, other
            // platforms get the font file name.
            var cardTypeControl = new SfSegmentedControl
            {
                Margin = new Thickness(0, 0, 0, 8),
                Style = (Style)Application.Current.Resources["segmentedControlPrimaryStyle"],
                DisplayMode = SegmentDisplayMode.ImageWithText,
                FontIconFontFamily = Device.RuntimePlatform == Device.iOS ? "Material Design Icons" : "materialdesignicons-webfont.ttf",
                VisibleSegmentsCount = 4
            }.DynamicResource(SfSegmentedControl.BorderColorProperty, "textColorPrimary")
            .SetBinding(SfSegmentedControl.ItemsSourceProperty, "CardTypeSegments")
            .SetBinding(SfSegmentedControl.SelectedIndexProperty, "SelectedSegment");

            // These calls are the first reads of BtnSave and BtnCancel, so they create both
            // buttons; dynamic resources let the styles follow resource changes at run time.
            BtnSave.SetDynamicResource(StyleProperty, "buttonPrimary");
            BtnCancel.SetDynamicResource(StyleProperty, "buttonSecondary");

            // Two equal star columns give cancel and save the same width, with cancel on the left.
            var buttonGrid = new Grid
            {
                Margin = new Thickness(0, 8, 0, 30),
                ColumnSpacing = 25
            };

            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            buttonGrid.Children.Add(BtnCancel, 0, 0);
            buttonGrid.Children.Add(BtnSave, 1, 0);

            // The save and cancel buttons are hidden as a pair while IsReadOnly is true.
            buttonGrid.SetBinding(IsVisibleProperty, "IsReadOnly", converter: new InvertBoolConverter(), mode: BindingMode.OneWay);

            // The order of the Children.Add calls sets the vertical order of the form.
            var formStack = new StackLayout { Spacing = AppStyles.AddPassSpacing, Margin = AppStyles.AddPassMargin };
            formStack.Children.Add(cardTypeControl);
            formStack.Children.Add(merchantLayout);
            formStack.Children.Add(scannerEntry);
            formStack.Children.Add(pinLayout);
            formStack.Children.Add(balanceLayout);
            formStack.Children.Add(notesGrid);
            formStack.Children.Add(dateLayout);
            formStack.Children.Add(buttonGrid);


            Content = new ScrollView
            {
                Content = formStack
            };
        }

        /// <summary>
        /// These handlers only flip ActiveCard.IsBalanceFocused on VM.
        /// </summary>
        void OnBalanceUnFocused(object sender, FocusEventArgs e)
        {
            VM.ActiveCard.IsBalanceFocused = false;
        }

        void OnBalanceFocused(object sender, FocusEventArgs e)
        {
            VM.ActiveCard.IsBalanceFocused = true;
        }
    }
}
