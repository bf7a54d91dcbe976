// Stand-in for Plugin.CurrentActivity (not served here): the app only imports the namespace.
namespace Plugin.CurrentActivity
{
    internal static class NamespaceOnly { }
}
