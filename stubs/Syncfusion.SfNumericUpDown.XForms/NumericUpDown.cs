// Stand-in for Syncfusion.SfNumericUpDown.XForms (not served here): SfNumericUpDown, a number kept
// between Minimum and Maximum; only the members the app uses.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfNumericUpDown.XForms
{
    public class SfNumericUpDown : View
    {
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfNumericUpDown), double.MinValue,
            propertyChanged: (b, o, n) => b.CoerceValue(ValueProperty));
        /// <summary>
        /// Value is only raised to Minimum, never capped, as this stub has no Maximum; lowering
        /// Minimum later does not restore an earlier, smaller Value.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(SfNumericUpDown), 0d, BindingMode.TwoWay,
            coerceValue: (b, v) => Math.Max((double)v, ((SfNumericUpDown)b).Minimum));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfNumericUpDown), Color.Default);
        public static readonly BindableProperty UpDownButtonColorProperty = BindableProperty.Create(nameof(UpDownButtonColor), typeof(Color), typeof(SfNumericUpDown), Color.Default);

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color UpDownButtonColor { get => (Color)GetValue(UpDownButtonColorProperty); set => SetValue(UpDownButtonColorProperty, value); }
    }
}
