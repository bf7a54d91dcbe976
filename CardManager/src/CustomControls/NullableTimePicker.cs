/*
 * Lets a time picker hold no time: a null NullableTime swaps the display format for the pick
 * prompt, while a value restores the saved format and sets Time. A Time change from the picker is
 * copied back into NullableTime.
 */
using System;
using CardManager.Standard.Resx;
using Xamarin.Forms;

namespace CardManager.CustomControls
{
    public class NullableTimePicker : TimePicker
    {
        /// <summary>
        /// Last real format, saved on clearing; while null, Format is left as is when a value
        /// returns.
        /// </summary>
        private string _format;

        public static readonly BindableProperty NullableTimeProperty =
            BindableProperty.Create(nameof(NullableTime),
                typeof(TimeSpan?),
                typeof(NullableTimePicker),
                propertyChanged: (bindable, oldValue, newValue) => ((NullableTimePicker) bindable).UpdateDate()
                );

        public TimeSpan? NullableTime
        {
            get => (TimeSpan?) GetValue(NullableTimeProperty);
            set
            {
                // Ends the round trip where UpdateDate sets Time and Time's change writes the same
                // value back here.
                if (Equals(NullableTime, value))
                {
                    return;
                }

                SetValue(NullableTimeProperty, value);
                UpdateDate();
                OnPropertyChanged(nameof(NullableTime));
            }
        }

        private void UpdateDate()
        {
            if (NullableTime.HasValue)
            {
                if (_format != null)
                {
                    Format = _format;
                }

                Time = NullableTime.Value;
            }
            else
            {
                // The format is only saved while it is not the prompt itself, so clearing the value
                // twice in a row keeps the real format.
                if (Format != AppResources.FieldPick)
                {
                    _format = Format;
                }
                Format = AppResources.FieldPick;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Re-applies prompt or time for the new context.
            UpdateDate();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Only Time changes are mirrored into NullableTime.
            if (propertyName == nameof(Time))
            {
                NullableTime = Time;
            }
        }
    }
}
