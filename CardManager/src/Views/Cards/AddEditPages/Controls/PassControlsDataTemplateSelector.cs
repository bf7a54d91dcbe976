/*
 * Chooses and builds the input control for each ExtendedPassField in a list. OnSelectTemplate
 * reads the field's PassControlType and returns one of six DataTemplates, each created on first
 * use, cached and wrapping an entry, picker or numeric box in a styled SfTextInputLayout. Every
 * template binds the field's AttributedValue two-way to its input and HintText one-way to the
 * layout hint, and binds IsEnabled through CreateReadOnlyBinding to the nearest
 * AddEditCardViewModel's inverted IsReadOnly. OnSelectTemplate sets ControlReturnType before
 * returning a template, and the entry templates read it when their content is built; every
 * template sizes its controls from the shared static _controlWidth.
 */
using System;
using System.Linq;
using Syncfusion.SfNumericUpDown.XForms;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Application = Xamarin.Forms.Application;
using Binding = Xamarin.Forms.Binding;
using BindingMode = Xamarin.Forms.BindingMode;
using CardManager.CustomControls;
using CardManager.Models;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using Syncfusion.SfRating.XForms;

namespace CardManager.Views.Cards.AddEditPages.Controls
{
    public class PassControlsDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Set on every OnSelectTemplate call: Done for the last field of the active card and Next
        /// otherwise. Entry templates read it each time their content is built, not when the
        /// template is cached, so a built entry takes the value from the most recent selection.
        /// </summary>
        public ReturnType ControlReturnType { get; set; }

        /// <summary>
        /// Created on first access and reused afterwards, while the lambda runs once per built
        /// control, so each field gets its own Entry and layout. OnSelectTemplate also returns it
        /// for ExtendedEntry, Barcode and any unlisted control type.
        /// </summary>
        public DataTemplate StandardEntry => _standardEntry ??= new DataTemplate(() =>
        {
            var entry = new Entry
            {
                Keyboard = Keyboard.Create(KeyboardFlags.All),
                Style = (Style)Application.Current.Resources["entryStyle"],
                ReturnType = ControlReturnType
            };
            // These paths resolve against the field the control is bound to, so the length limit
            // follows the field's MaxLength and typed text writes back to AttributedValue.
            entry.SetBinding(Entry.MaxLengthProperty, nameof(ExtendedPassField.MaxLength), BindingMode.OneWay);
            entry.SetBinding(Entry.TextProperty, nameof(ExtendedPassField.AttributedValue), BindingMode.TwoWay);
            entry.SetBinding(VisualElement.IsEnabledProperty, CreateReadOnlyBinding());
            var sfTextInputLayout = new Syncfusion.XForms.TextInputLayout.SfTextInputLayout()
            {
                WidthRequest = _controlWidth,
                Style = (Style)Application.Current.Resources["sfTextInputStyle"],
                Hint = AppResources.PassName,
                ErrorText = AppResources.FieldRequired,
                InputView = entry,
            };
            // The PassName hint set above is only a starting value; this one-way binding replaces
            // it with the field's HintText once the binding context is set.
            sfTextInputLayout.SetBinding(Syncfusion.XForms.TextInputLayout.SfTextInputLayout.HintProperty, nameof(ExtendedPassField.HintText), BindingMode.OneWay);
            // The layout gets its own read-only binding as well as the entry, so both the input
            // and its decoration are disabled when the page is read-only; each
            // CreateReadOnlyBinding call gives a fresh Binding object.
            sfTextInputLayout.SetBinding(VisualElement.IsEnabledProperty, CreateReadOnlyBinding());
            return sfTextInputLayout;
        });


        /// <summary>
        /// Same layout and bindings as StandardEntry, but the input is an EntryKeyboardSelector.
        /// </summary>
        public DataTemplate StandardEntryKeyboardSelector => _standardEntryKeyboardSelector ??= new DataTemplate(() =>
        {
            var entry = new EntryKeyboardSelector
            {
                Keyboard = Keyboard.Create(KeyboardFlags.All),
                Style = (Style)Application.Current.Resources["entryStyle"],
                ReturnType = ControlReturnType
        };
            entry.SetBinding(Entry.MaxLengthProperty, nameof(ExtendedPassField.MaxLength), BindingMode.OneWay);
            entry.SetBinding(Entry.TextProperty, nameof(ExtendedPassField.AttributedValue), BindingMode.TwoWay);
            entry.SetBinding(VisualElement.IsEnabledProperty, CreateReadOnlyBinding());
            var sfTextInputLayout = new Syncfusion.XForms.TextInputLayout.SfTextInputLayout()
            {
                WidthRequest = _controlWidth,
                Style = (Style)Application.Current.Resources["sfTextInputStyle"],
                Hint = AppResources.PassName,
                ErrorText = AppResources.FieldRequired,
                InputView = entry,
            };
            sfTextInputLayout.SetBinding(Syncfusion.XForms.TextInputLayout.SfTextInputLayout.HintProperty, nameof(ExtendedPassField.HintText), BindingMode.OneWay);
            sfTextInputLayout.SetBinding(VisualElement.IsEnabledProperty, CreateReadOnlyBinding());
            return sfTextInputLayout;
        });

        public DataTemplate StandardEntryRequired => _standardEntryRequired ??= new DataTemplate(() =>
        {
            var entry = new Entry
            {
                Keyboard = Keyboard.Create(KeyboardFlags.All),
                Style = (Style)Application.Current.Resources["entryStyle"],
                ReturnType = ControlReturnType
            };
            entry.SetBinding(Entry.MaxLengthProperty, nameof(ExtendedPassField.MaxLength), BindingMode.OneWay);
            entry.SetBinding(Entry.TextProperty, nameof(ExtendedPassField.AttributedValue), BindingMode.TwoWay);
            entry.SetBinding(VisualElement.IsEnabledProperty, CreateReadOnlyBinding());
            // Binds straight to the entry instance rather than to the field, and sets HasError and
            // ErrorText on the layout while the entry's text length equals 0; when the length
            // moves off 0 the trigger's setters are undone.
            var trigger = new DataTrigger(typeof(Syncfusion.XForms.TextInputLayout.SfTextInputLayout))
            {
                Binding = new Binding() { Source = entry, Path = "Text.Length" },
                Value = 0
            };
            trigger.Setters.Add(new Setter()
            {
                Property = Syncfusion.XForms.TextInputLayout.SfTextInputLayout.ErrorTextProperty,
                Value = AppResources.FieldRequired
            });
            trigger.Setters.Add(new Setter()
            {
                Property = Syncfusion.XForms.TextInputLayout.SfTextInputLayout.HasErrorProperty,
                Value = true
            });
            var sfTextInputLayout = new Syncfusion.XForms.TextInputLayout.SfTextInputLayout()
            {
                WidthRequest = _controlWidth,
                Style = (Style)Application.Current.Resources["sfTextInputStyle"],
                Hint = AppResources.PassName,
                ErrorText = AppResources.FieldRequired,
                InputView = entry,
                Triggers = {trigger}
            };
            sfTextInputLayout.SetBinding(Syncfusion.XForms.TextInputLayout.SfTextInputLayout.HintProperty, nameof(ExtendedPassField.HintText), BindingMode.OneWay);
            sfTextInputLayout.SetBinding(VisualElement.IsEnabledProperty, CreateReadOnlyBinding());
            return sfTextInputLayout;
        });
        /// <summary>
        /// Binds the field's AttributedValue two-way to the picker's nullable date; it sets no
        /// ReturnType, so ControlReturnType has no effect on this template.
        /// </summary>
        public DataTemplate DatePickerControl => _datePickerControl ??= new DataTemplate(() =>
        {
            var dt = new NullableDatePicker
            {
                WidthRequest = _controlWidth,
                Style = (Style)Application.Current.Resources["datePickerStyle"]
            };
            dt.SetBinding(NullableDatePicker.NullableDateProperty, nameof(ExtendedPassField.AttributedValue), BindingMode.TwoWay);
            dt.SetBinding(VisualElement.IsEnabledProperty, CreateReadOnlyBinding());
            var sfTextInputLayout = new Syncfusion.XForms.TextInputLayout.SfTextInputLayout()
            {
                WidthRequest = _controlWidth,
                Style = (Style)Application.Current.Resources["sfTextInputStyle"],
                Hint = AppResources.PassName,
                ErrorText = AppResources.FieldRequired,
                InputView = dt,
            };
            sfTextInputLayout.SetBinding(Syncfusion.XForms.TextInputLayout.SfTextInputLayout.HintProperty, nameof(ExtendedPassField.HintText), BindingMode.OneWay);
            sfTextInputLayout.SetBinding(VisualElement.IsEnabledProperty, CreateReadOnlyBinding());
            return sfTextInputLayout;
        });
        public DataTemplate TimePickerControl => _timePickerControl ??= new DataTemplate(() =>
        {
            var tp = new NullableTimePicker {WidthRequest = _controlWidth, Style = (Style)Application.Current.Resources["timePickerStyle"] };
            // The converter sits between AttributedValue and the picker's NullableTime in both
            // directions of the two-way binding.
            tp.SetBinding(NullableTimePicker.NullableTimeProperty, nameof(ExtendedPassField.AttributedValue), BindingMode.TwoWay, new Converters.TimeSpanStringConverter());
            tp.SetBinding(VisualElement.IsEnabledProperty, CreateReadOnlyBinding());
            var sfTextInputLayout = new Syncfusion.XForms.TextInputLayout.SfTextInputLayout()
            {
                WidthRequest = _controlWidth,
                Style = (Style)Application.Current.Resources["sfTextInputStyle"],
                Hint = AppResources.PassName,
                ErrorText = AppResources.FieldRequired,
                InputView = tp,
            };
            sfTextInputLayout.SetBinding(Syncfusion.XForms.TextInputLayout.SfTextInputLayout.HintProperty, nameof(ExtendedPassField.HintText), BindingMode.OneWay);
            sfTextInputLayout.SetBinding(VisualElement.IsEnabledProperty, CreateReadOnlyBinding());
            return sfTextInputLayout;
        });

        public DataTemplate NumberUpDownControl => _numberUpDownControl ??= new DataTemplate(() =>
        {
            // Minimum 0 keeps the value from being stepped below zero.
            var updown = new SfNumericUpDown
            {
                WidthRequest = _controlWidth,
                Minimum = 0,
                Style = (Style)Application.Current.Resources["numberUpDownStyle"]
            };
            updown.SetBinding(SfNumericUpDown.ValueProperty, nameof(ExtendedPassField.AttributedValue), BindingMode.TwoWay);
            updown.SetBinding(VisualElement.IsEnabledProperty, CreateReadOnlyBinding());
            // Set as a dynamic resource, so the text colour follows later changes to
            // textColorPrimary in the application resources instead of keeping the value present
            // at build time.
            updown.SetDynamicResource(SfNumericUpDown.TextColorProperty, "textColorPrimary");
            var sfTextInputLayout = new Syncfusion.XForms.TextInputLayout.SfTextInputLayout()
            {
                WidthRequest = _controlWidth,
                Style = (Style)Application.Current.Resources["sfTextInputStyle"],
                Hint = AppResources.PassName,
                ErrorText = AppResources.FieldRequired,
                InputView = updown,
            };
            sfTextInputLayout.SetBinding(Syncfusion.XForms.TextInputLayout.SfTextInputLayout.HintProperty, nameof(ExtendedPassField.HintText), BindingMode.OneWay);
            sfTextInputLayout.SetBinding(VisualElement.IsEnabledProperty, CreateReadOnlyBinding());
            return sfTextInputLayout;
        });

        /// <summary>
        /// Static, so all selector instances share one value and the most recent constructor run
        /// decides it; templates read it when their content is built.
        /// </summary>
        private static double _controlWidth;

        public PassControlsDataTemplateSelector()
        {
            // Leaves 40 units of margin: for a screen width of 400 each control requests a width
            // of 360.
            _controlWidth = CoreSettings.ScreenSize.Width - 40;
        }


        private DataTemplate _standardEntry;
        private DataTemplate _standardEntryKeyboardSelector;
        private DataTemplate _datePickerControl;
        private DataTemplate _standardEntryRequired;
        private DataTemplate _numberUpDownControl;
        private DataTemplate _timePickerControl;

        /// <summary>
        /// Returns a new Binding on each call. Its source is the binding context of the first
        /// ancestor whose context is an AddEditCardViewModel (ancestor level 1), and the converter
        /// inverts IsReadOnly, so a read-only page gives IsEnabled false and an editable one gives
        /// true.
        /// </summary>
        private Binding CreateReadOnlyBinding()
        {
            return new Binding()
            {
                Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext,
                    typeof(AddEditCardViewModel), 1),
                Path = nameof(AddEditCardViewModel.IsReadOnly),
                Converter = new InvertBoolConverter(),
                Mode = BindingMode.OneWay
            };
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A direct cast: a BindingContext of another type throws InvalidCastException, while a
            // null container or null context leaves pageViewModel null.
            var pageViewModel = (AddEditCardViewModel)container?.BindingContext;
            // Compares the item with the card's last pass field by reference. A missing view
            // model, card or field list, or an empty list, makes the left side null, which never
            // equals a non-null item, so that item gets Next.
            if (pageViewModel?.ActiveCard?.PassFields?.LastOrDefault() == item)
            {
                ControlReturnType = ReturnType.Done;
            }
            else
            {
                ControlReturnType = ReturnType.Next;
            }

            // An item of another type throws InvalidCastException here, and a null item fails with
            // NullReferenceException on the PassControlType read below.
            var field = (ExtendedPassField) item;
            // ExtendedEntry, Barcode and any unlisted PassControlType all share the StandardEntry
            // template.
            return field.PassControlType switch
            {
                PassControlType.StandardEntry => StandardEntry,
                PassControlType.StandardEntryKeyboardSelector => StandardEntryKeyboardSelector,
                PassControlType.DatePicker => DatePickerControl,
                PassControlType.ExtendedEntry => StandardEntry,
                PassControlType.Barcode => StandardEntry,
                PassControlType.StandardEntryRequired => StandardEntryRequired,
                PassControlType.Numeric => NumberUpDownControl,
                PassControlType.TimePicker => TimePickerControl,
                _ => StandardEntry
            };
        }
    }
}
