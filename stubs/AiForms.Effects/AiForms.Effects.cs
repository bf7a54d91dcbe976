// Stand-in for AiForms.Effects (not served here): the app only imports the namespace.
namespace AiForms.Effects
{
    internal static class NamespaceOnly { }
}
