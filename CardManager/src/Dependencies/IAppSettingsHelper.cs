/*
 * Platform hook that opens this app's page in the system settings.
 */
namespace CardManager.Dependencies
{
    public interface IAppSettingsHelper
    {
        void OpenAppSettings();
    }
}
