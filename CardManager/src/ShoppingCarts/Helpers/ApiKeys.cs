/*
 * Holds the two static App Center keys, one for Android and one for iOS.
 */
namespace ShoppingCarts.Helpers
{
    public static class ApiKeys
    {
        public static readonly string AndroidAppCenterKey = "Place your key here";
        public static readonly string iOSAppCenterKey = "Place your key here";
    }
}
