/*
 * Three places a backup file can live: Dropbox, local storage, or iCloud.
 */
namespace CardManager.Config
{
    public enum BackupFileLocationEnum
    {
        Dropbox,
        Local,
        ICloud
    }
}
