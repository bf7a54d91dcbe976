using Xamarin.Forms;

namespace CardManager.CustomControls
{
    /// <summary>
    /// The page behind the PaywallRenderer route; a platform renderer draws the paywall in it.
    /// </summary>
    public class PaywallRenderer : ContentPage
    {
    }
}
