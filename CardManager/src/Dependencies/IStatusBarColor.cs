/*
 * Sets the status bar color from a hex string, or sets its tint to dark or light.
 */
namespace CardManager.Dependencies
{
    public interface IStatusBarColor
    {
        void SetColoredStatusBar(string hexColor);
        void SetDarkStatusBarTint();
        void SetLightStatusBarTint();
    }
}
