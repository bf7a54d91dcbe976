// Stand-in for Plugin.StoreReview (not served here): the app only imports the namespace.
namespace Plugin.StoreReview
{
    internal static class NamespaceOnly { }
}
