/*
 * Backup actions: save, restore or sync for Dropbox, local storage and iCloud, plus PIN edits,
 * auto-backup and an immediate sync.
 */
namespace CardManager.Config
{
    public enum BackupActionEnum
    {
        DropboxSave,
        DropboxRestore,
        LocalSave,
        LocalRestore,
        ICloudSave,
        ICloudRestore,
        EditDropBoxPin,
        EditLocalPin,
        AutoBackup,
        DropboxSync,
        iCloudSync,
        SyncNow
    }
}
