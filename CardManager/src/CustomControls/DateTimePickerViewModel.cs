/*
 * Keeps the picker's selection as four text values, starting at the current local time and
 * formatted as the picker's columns are. PropertyChanged is raised when the whole collection is
 * replaced.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace CardManager.CustomControls
{
    /// <summary>
    /// The binding context of CustomDateTimePicker: SelectedTime holds the four picked column
    /// values, starting at now.
    /// </summary>
    public class DateTimePickerViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<object> _selectedTime;

        public DateTimePickerViewModel()
        {
            var now = DateTime.Now;
            // Maps the 24-hour clock onto the 12-hour columns: hour 0 gives "12" AM, 12 gives "12"
            // PM, and 13:05 gives "1", "05", PM.
            SelectedTime = new ObservableCollection<object>
            {
                now.ToString("ddd MMM d", CultureInfo.CurrentCulture),
                (now.Hour % 12 == 0 ? 12 : now.Hour % 12).ToString(),
                now.Minute.ToString("00"),
                now.Hour < 12 ? "AM" : "PM"
            };
        }

        public ObservableCollection<object> SelectedTime
        {
            get => _selectedTime;
            set
            {
                // Equals compares references for the collection, so setting the same instance
                // raises no PropertyChanged, and neither does changing items inside it.
                if (Equals(_selectedTime, value)) return;
                _selectedTime = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
