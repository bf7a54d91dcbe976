// Stand-in for Syncfusion.SfRotator.XForms (not served here): SfRotator as a CarouselView whose
// SelectedIndex follows the shown position; only the members the app uses.
using Xamarin.Forms;

namespace Syncfusion.SfRotator.XForms
{
    public enum NavigationDirection { Horizontal, Vertical }
    public enum NavigationStripMode { Dots, Thumbnail }

    public class SfRotator : CarouselView
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfRotator), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfRotator)b).Position = (int)n);
        /// <summary>
        /// Stored only; the carousel never reads either mode.
        /// </summary>
        public static readonly BindableProperty NavigationDirectionProperty = BindableProperty.Create(nameof(NavigationDirection), typeof(NavigationDirection), typeof(SfRotator), NavigationDirection.Horizontal);
        public static readonly BindableProperty NavigationStripModeProperty = BindableProperty.Create(nameof(NavigationStripMode), typeof(NavigationStripMode), typeof(SfRotator), NavigationStripMode.Dots);

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public NavigationDirection NavigationDirection { get => (NavigationDirection)GetValue(NavigationDirectionProperty); set => SetValue(NavigationDirectionProperty, value); }
        public NavigationStripMode NavigationStripMode { get => (NavigationStripMode)GetValue(NavigationStripModeProperty); set => SetValue(NavigationStripModeProperty, value); }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == PositionProperty.PropertyName) SelectedIndex = Position;
        }
    }
}
