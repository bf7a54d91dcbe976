// Stand-in for Syncfusion.SfPicker.XForms (not served here): SfPicker with its columns, dialog mode
// and OnColumnLoaded; only the members the app uses.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public enum PickerMode { Default, Dialog }

    public class ColumnLoadedEventArgs : EventArgs
    {
        public ColumnLoadedEventArgs(int column) { Column = column; }
        public int Column { get; }
        /// <summary>
        /// Handlers may set this, but the stub never reads it back, so column widths change nothing
        /// here.
        /// </summary>
        public double ColumnWidth { get; set; } = -1;
    }

    public class SfPicker : View
    {
        // A list of columns, or of plain items for a one-column picker; each column raises OnColumnLoaded when the list is set.
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfPicker),
            propertyChanged: (b, o, n) => ((SfPicker)b).LoadColumns());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfPicker), null, BindingMode.TwoWay);
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPicker), false);
        public static readonly BindableProperty PickerModeProperty = BindableProperty.Create(nameof(PickerMode), typeof(PickerMode), typeof(SfPicker), PickerMode.Default);
        public static readonly BindableProperty ColumnHeaderHeightProperty = BindableProperty.Create(nameof(ColumnHeaderHeight), typeof(double), typeof(SfPicker), 0d);
        public static readonly BindableProperty PickerHeightProperty = BindableProperty.Create(nameof(PickerHeight), typeof(double), typeof(SfPicker), -1d);
        public static readonly BindableProperty PickerWidthProperty = BindableProperty.Create(nameof(PickerWidth), typeof(double), typeof(SfPicker), -1d);

        public event EventHandler<ColumnLoadedEventArgs> OnColumnLoaded;

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public PickerMode PickerMode { get => (PickerMode)GetValue(PickerModeProperty); set => SetValue(PickerModeProperty, value); }
        public double ColumnHeaderHeight { get => (double)GetValue(ColumnHeaderHeightProperty); set => SetValue(ColumnHeaderHeightProperty, value); }
        public double PickerHeight { get => (double)GetValue(PickerHeightProperty); set => SetValue(PickerHeightProperty, value); }
        public double PickerWidth { get => (double)GetValue(PickerWidthProperty); set => SetValue(PickerWidthProperty, value); }

        void LoadColumns()
        {
            if (!(ItemsSource is IEnumerable items)) return;
            var list = items.Cast<object>().ToList();
            // Each item is a column only when all items are non-string lists: two lists give two
            // columns, while plain strings or an empty list give one.
            int columns = list.Count > 0 && list.All(c => c is IEnumerable && !(c is string)) ? list.Count : 1;
            for (int i = 0; i < columns; i++) OnColumnLoaded?.Invoke(this, new ColumnLoadedEventArgs(i));
        }
    }
}
