/*
 * Fills the picker's four columns once, in its constructor, from the current date and culture.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Syncfusion.SfPicker.XForms;

namespace CardManager.CustomControls
{
    /// <summary>
    /// A picker with four columns (date, hour, minute, AM/PM) for a pass's date and time.
    /// </summary>
    public class CustomDateTimePicker : SfPicker
    {
        public CustomDateTimePicker()
        {
            // Makes 365 day labels from today on, in the same "ddd MMM d" format that
            // DateTimePickerViewModel uses, so its preset value matches the first entry.
            var days = Enumerable.Range(0, 365).Select(d => DateTime.Today.AddDays(d).ToString("ddd MMM d", CultureInfo.CurrentCulture)).ToList();
            // The column order matches SelectedTime: day, hour 1 to 12, minute "00" to "59", then
            // AM or PM.
            ItemsSource = new ObservableCollection<object>
            {
                new ObservableCollection<string>(days),
                new ObservableCollection<string>(Enumerable.Range(1, 12).Select(h => h.ToString())),
                new ObservableCollection<string>(Enumerable.Range(0, 60).Select(m => m.ToString("00"))),
                new ObservableCollection<string>(new[] { "AM", "PM" })
            };
        }
    }
}
