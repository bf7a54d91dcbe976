using Xamarin.Forms;

namespace CardManager.CustomControls
{
    /// <summary>
    /// A thin line between rows; its Color follows the theme's grayMedium until set.
    /// </summary>
    public class SeparatorBar : BoxView
    {
        public SeparatorBar()
        {
            HeightRequest = 1;
            SetDynamicResource(ColorProperty, "grayMedium");
        }
    }
}
