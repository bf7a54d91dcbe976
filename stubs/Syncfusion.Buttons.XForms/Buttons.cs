// Stand-in for Syncfusion.Buttons.XForms (not served here): SfButton, SfSegmentedControl with
// SfSegmentItem, SfRadioGroup with SfRadioButton; only the members the app uses.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum SegmentDisplayMode { Text, ImageWithText }
    public enum LineBreakMode { NoWrap, WordWrap }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(int index) { Index = index; }
        public int Index { get; }
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(object currentItem) { CurrentItem = currentItem; }
        public object CurrentItem { get; }
    }

    public class SfButton : Button
    {
        /// <summary>
        /// Kept only: the Forms Button underneath places its text itself, whereas Syncfusion's
        /// SfButton aligns the text vertically by this value.
        /// </summary>
        public static readonly BindableProperty VerticalTextAlignmentProperty =
            BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(SfButton), TextAlignment.Center);
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
    }

    /// <summary>
    /// Text, icon font and colours are only kept here; no segment is drawn from them as in
    /// Syncfusion's control.
    /// </summary>
    public class SfSegmentItem : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfSegmentItem));
        public static readonly BindableProperty IconFontProperty = BindableProperty.Create(nameof(IconFont), typeof(string), typeof(SfSegmentItem));
        public static readonly BindableProperty FontColorProperty = BindableProperty.Create(nameof(FontColor), typeof(Color), typeof(SfSegmentItem), Color.Default);
        public static readonly BindableProperty FontIconFontColorProperty = BindableProperty.Create(nameof(FontIconFontColor), typeof(Color), typeof(SfSegmentItem), Color.Default);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string IconFont { get => (string)GetValue(IconFontProperty); set => SetValue(IconFontProperty, value); }
        public Color FontColor { get => (Color)GetValue(FontColorProperty); set => SetValue(FontColorProperty, value); }
        public Color FontIconFontColor { get => (Color)GetValue(FontIconFontColorProperty); set => SetValue(FontIconFontColorProperty, value); }
    }

    /// <summary>
    /// Nothing here draws the segments, border, corner or selection colours; these values are only
    /// kept, unlike Syncfusion's control, which renders a row of segments from ItemsSource.
    /// </summary>
    public class SfSegmentedControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfSegmentedControl));
        // Two-way: a tap on a segment writes the index back to the bound property.
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfSegmentedControl)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs((int)n)));
        public static readonly BindableProperty DisplayModeProperty = BindableProperty.Create(nameof(DisplayMode), typeof(SegmentDisplayMode), typeof(SfSegmentedControl), SegmentDisplayMode.Text);
        public static readonly BindableProperty VisibleSegmentsCountProperty = BindableProperty.Create(nameof(VisibleSegmentsCount), typeof(int), typeof(SfSegmentedControl), 0);
        public static readonly BindableProperty AutoScrollSelectedItemProperty = BindableProperty.Create(nameof(AutoScrollSelectedItem), typeof(bool), typeof(SfSegmentedControl), false);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfSegmentedControl), Color.Default);
        public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(nameof(BorderThickness), typeof(double), typeof(SfSegmentedControl), 0d);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(SfSegmentedControl), 0d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(SfSegmentedControl), FontAttributes.None);
        public static readonly BindableProperty FontIconFontFamilyProperty = BindableProperty.Create(nameof(FontIconFontFamily), typeof(string), typeof(SfSegmentedControl));
        public static readonly BindableProperty SelectionTextColorProperty = BindableProperty.Create(nameof(SelectionTextColor), typeof(Color), typeof(SfSegmentedControl), Color.Default);

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public SegmentDisplayMode DisplayMode { get => (SegmentDisplayMode)GetValue(DisplayModeProperty); set => SetValue(DisplayModeProperty, value); }
        public int VisibleSegmentsCount { get => (int)GetValue(VisibleSegmentsCountProperty); set => SetValue(VisibleSegmentsCountProperty, value); }
        public bool AutoScrollSelectedItem { get => (bool)GetValue(AutoScrollSelectedItemProperty); set => SetValue(AutoScrollSelectedItemProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderThickness { get => (double)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontIconFontFamily { get => (string)GetValue(FontIconFontFamilyProperty); set => SetValue(FontIconFontFamilyProperty, value); }
        public Color SelectionTextColor { get => (Color)GetValue(SelectionTextColorProperty); set => SetValue(SelectionTextColorProperty, value); }
    }

    public class SfRadioButton : RadioButton
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfRadioButton),
            propertyChanged: (b, o, n) => ((SfRadioButton)b).Content = n);
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(SfRadioButton), LineBreakMode.NoWrap);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
    }

    // One checked button at a time among the group's radio buttons; CheckedChanged names the newly checked one.
    public class SfRadioGroup : StackLayout
    {
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is RadioButton rb) rb.CheckedChanged += OnButtonChecked;
        }

        protected override void OnChildRemoved(Element child, int oldLogicalIndex)
        {
            base.OnChildRemoved(child, oldLogicalIndex);
            if (child is RadioButton rb) rb.CheckedChanged -= OnButtonChecked;
        }

        void OnButtonChecked(object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            if (!e.Value) return;
            foreach (var other in Children)
                if (other is RadioButton rb && rb != sender) rb.IsChecked = false;
            CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(sender));
        }
    }
}
