// Stand-in for Syncfusion.SfRating.XForms (not served here): SfRating, a value from 0 to ItemCount;
// only the members the app uses.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfRating.XForms
{
    public class SfRatingSettings : BindableObject
    {
        public static readonly BindableProperty RatedFillProperty = BindableProperty.Create(nameof(RatedFill), typeof(Color), typeof(SfRatingSettings), Color.Default);
        public static readonly BindableProperty UnRatedFillProperty = BindableProperty.Create(nameof(UnRatedFill), typeof(Color), typeof(SfRatingSettings), Color.Default);
        public Color RatedFill { get => (Color)GetValue(RatedFillProperty); set => SetValue(RatedFillProperty, value); }
        public Color UnRatedFill { get => (Color)GetValue(UnRatedFillProperty); set => SetValue(UnRatedFillProperty, value); }
    }

    public class SfRating : View
    {
        public static readonly BindableProperty ItemCountProperty = BindableProperty.Create(nameof(ItemCount), typeof(int), typeof(SfRating), 5,
            propertyChanged: (b, o, n) => b.CoerceValue(ValueProperty));
        /// <summary>
        /// Value is clamped to 0..ItemCount: 7 with five items is stored as 5, and a later
        /// ItemCount of 3 re-coerces it to 3.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(SfRating), 0d, BindingMode.TwoWay,
            coerceValue: (b, v) => Math.Min(Math.Max((double)v, 0), ((SfRating)b).ItemCount));
        /// <summary>
        /// Size, spacing and RatingSettings are only stored; nothing here reads them.
        /// </summary>
        public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfRating), 50d);
        public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(nameof(ItemSpacing), typeof(double), typeof(SfRating), 0d);
        public static readonly BindableProperty RatingSettingsProperty = BindableProperty.Create(nameof(RatingSettings), typeof(SfRatingSettings), typeof(SfRating));

        public int ItemCount { get => (int)GetValue(ItemCountProperty); set => SetValue(ItemCountProperty, value); }
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }
        public double ItemSpacing { get => (double)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
        public SfRatingSettings RatingSettings { get => (SfRatingSettings)GetValue(RatingSettingsProperty); set => SetValue(RatingSettingsProperty, value); }
    }
}
