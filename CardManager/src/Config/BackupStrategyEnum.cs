/*
 * Backup strategies, from no backup through Dropbox, server, and iCloud sync.
 */
namespace CardManager.Config
{
    public enum BackupStrategyEnum
    {
        NoBackup,
        DropboxBackup,
        ServerBackup,
        DropboxSync,
        iCloudSync
    }
}
