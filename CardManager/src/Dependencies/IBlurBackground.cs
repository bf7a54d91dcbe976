/*
 * Shows a blurred backdrop tinted with a color at a given opacity, and hides it.
 */
using Xamarin.Forms;

namespace CardManager.Dependencies
{
    public interface IBlurBackground
    {
        void ShowBluredBackground(Color backgroundColor, float backgroundOpacity);
        void HideBlurredBackground();
    }
}
