/*
 * Lets a DatePicker hold no date through NullableDate, which binds two-way by default. While
 * NullableDate is null, the real Format is stashed in _format and the prompt text is shown. A date
 * restores the format and sets Date, and a change to Date is copied back to NullableDate.
 */
using System;
using CardManager.Standard.Resx;
using Xamarin.Forms;

namespace CardManager.CustomControls
{
    /// <summary>
    /// A date picker that can hold no date; while empty it shows a prompt in place of the date
    /// format. The twin of NullableTimePicker.
    /// </summary>
    public class NullableDatePicker : DatePicker
    {
        private string _format;

        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create(nameof(NullableDate),
                typeof(DateTime?),
                typeof(NullableDatePicker),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((NullableDatePicker)bindable).UpdateDate());

        public DateTime? NullableDate
        {
            get => (DateTime?)GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }

        private void UpdateDate()
        {
            if (NullableDate.HasValue)
            {
                if (_format != null)
                {
                    Format = _format;
                    _format = null;
                }

                Date = NullableDate.Value;
            }
            else if (_format == null)
            {
                // The guard keeps a second null update from stashing the prompt as the format.
                _format = Format;
                Format = AppResources.FieldPick;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateDate();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Setting Date from NullableDate comes back here with equal values, so this check ends
            // the round trip.
            if (propertyName == nameof(Date) && NullableDate != Date)
            {
                NullableDate = Date;
            }
        }
    }
}
