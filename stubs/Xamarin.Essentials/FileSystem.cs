// Stand-in for Xamarin.Essentials FileSystem: the app's folders under $CARDMANAGER_HOME.
namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => AppHome.Folder("data");
        public static string CacheDirectory => AppHome.Folder("cache");
    }
}
