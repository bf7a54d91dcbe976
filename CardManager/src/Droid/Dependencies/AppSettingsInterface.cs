/*
 * Android implementation that opens the system application-details settings screen for one fixed
 * package name.
 */
using Android.App;
using Android.Content;
using Android.Net;
using CardManager.Dependencies;

namespace CardManager.Droid.Dependencies
{
    public class AppSettingsInterface : IAppSettingsHelper
    {
        public void OpenAppSettings()
        {
            Intent intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
            // Android requires NewTask when an activity is started from the application context
            // rather than from an activity.
            intent.AddFlags(ActivityFlags.NewTask);
            string packageName = "com.albevia.cardmanager";
            intent.SetData(Uri.FromParts("package", packageName, null));
            Application.Context.StartActivity(intent);
        }
    }
}
