/*
 * Keeps a local encrypted database in step with copies stored in Dropbox or iCloud, using a shared
 * sync file that lists backup version numbers and the last version each device holds. SyncData is
 * the entry point: it checks the guards, sets the in-progress flag and hands off to PerformSync.
 * PerformSync reads the sync file, pulls and merges a newer remote version, uploads a new local
 * backup when there are unsynced changes, prunes old versions and writes the sync file back. The
 * IsSynching flag is cleared through MessagingCenter Start and Complete messages that the instance
 * sends to itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CardManager.Services
{
    using Models;
    using System.Collections.Generic;
    using System.Text;
    using CardManager.Services.FileServices;
    using CardManager.Database;
    using CardManager.Config;
    using Xamarin.Forms;
    using Cm.Common;
    using CardManager.Extensions;
    using global::Config.CardManager;

    /// <summary>
    /// Coordinates one sync pass at a time, choosing Dropbox or iCloud from the database's current
    /// backup strategy on every access.
    /// </summary>
    public class SyncFileService
    {
        #region Fields

        /// <summary>
        /// Lazy with its default thread-safety mode builds the shared instance once, even if
        /// Instance is first read from several threads.
        /// </summary>
        private static readonly Lazy<SyncFileService> instance = new Lazy<SyncFileService>(() => new SyncFileService());
        
        private readonly DbManager Db = DbManager.Instance;

        /// <summary>
        /// Holds the device id after the first non-null result from SystemServices.
        /// </summary>
        private string _deviceId;
        #endregion

        #region Constructor

        /// <summary>
        /// The subscription filters only by sender type, so every SyncFileService instance receives
        /// Start and Complete messages from any instance. Other Sync values are ignored.
        /// </summary>
        public SyncFileService()
        {
            MessagingCenter.Subscribe<SyncFileService, string>(this, Constants.Sync, (sender, arg) =>
            {
                switch (arg)
                {
                    case Constants.Start:
                        IsSynching = true;
                        break;
                    case Constants.Complete:
                        IsSynching = false;
                        break;
                    default:
                        break;
                }
            });
        }

        ~SyncFileService()
        {
            // Removes the message subscription when the instance is finalized.
            MessagingCenter.Unsubscribe<SyncFileService>(this, Constants.Sync);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Singleton access
        /// </summary>
        public static SyncFileService Instance => instance.Value;


        /// <summary>
        ///  Get the proper file service based on the active strategy
        /// </summary>
        public IFileService FileService
        {
            get
            {
                // Strategies other than DropboxSync and iCloudSync yield null, and SyncData then
                // returns false without syncing.
                switch (Db.CurrentBackupStrategy)
                {
                    case BackupStrategyEnum.DropboxSync:
                        return DropboxFileService.Instance;
                    case BackupStrategyEnum.iCloudSync:
                        return ICloudFileService.Instance;
                    default:
                        return null;
                }
            }
        }

        public string DeviceId
        {
            get
            {
                // A null result is not cached, so the lookup repeats on the next read until a
                // value comes back.
                if (_deviceId is null)
                {
                    _deviceId = SystemServices.GetDeviceIdInternalOld();
                }
                return _deviceId;
            }
        }

        public bool IsSynching { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Sync the working database with the synchronized data
        /// </summary>
        public async Task<bool> SyncData(bool hasUnsynchedData, bool isInitialSync = false)
        {
            "SyncData in SyncFileService started".DebugIt();
            // A second call made while a pass is running returns false immediately and does not
            // queue.
            if (!AppData.IsConnected || IsSynching)
                return false;

            if (FileService is null)
                return false;

            // The flag is set before the first await so that overlapping calls are turned away.
            // From here on, either the Complete message or the finally block clears it.
            IsSynching = true;
            // Records whether a Start message was sent. If it was, the matching Complete message
            // clears IsSynching. If it was not, for example when an exception is thrown first, the
            // finally block clears it.
            var syncStarted = false;
            try
            {
                // The first pass after the flag is unset is forced to be an initial sync. The flag
                // is set before the sync runs, so it stays set even if this pass fails.
                if (AppData.AppHistory != null && !AppData.AppHistory.PerformedAddedInitialSync)
                {
                    isInitialSync = true;
                    AppData.AppHistory.PerformedAddedInitialSync = true;
                }

                await BackupService.CheckAcceptBackupChangeAsync();
            

                // Stays true if neither branch runs PerformSync, for example when the Dropbox
                // callback is never invoked.
                var syncResult = true;
                if (FileService is DropboxFileService)
                {
                    // For Dropbox, the sync runs inside the callback passed to the authorization
                    // call.
                    await Services.DropboxService.Instance.AuthorizeDropBoxAsync(async () =>
                    {
                        syncStarted = true;
                        MessagingCenter.Send(this, Constants.Sync, Constants.Start);
                        try
                        {
                            syncResult = await PerformSync(hasUnsynchedData, isInitialSync);
                        }
                        finally
                        {
                            MessagingCenter.Send(this, Constants.Sync, Constants.Complete);
                        }
                    });
                }
                else if (FileService is ICloudFileService)
                {
                    syncStarted = true;
                    MessagingCenter.Send(this, Constants.Sync, Constants.Start);
                    try
                    {
                        syncResult = await PerformSync(hasUnsynchedData, isInitialSync);
                    }
                    finally
                    {
                        MessagingCenter.Send(this, Constants.Sync, Constants.Complete);
                    }
                }

                return syncResult;
            }
            finally
            {
                if (!syncStarted)
                    IsSynching = false;
            }
        }


        private async Task<bool> PerformSync(bool hasUnsynchedData, bool isInitialSync)
        {
            // Starts as true so that, when there is nothing to pull, the upload and pruning steps
            // still run. It becomes false only through a failed pull, which returns at once.
            bool remoteWasUpdated = true;
            bool syncDataChanged = false;
            var success = true;
            if (string.IsNullOrWhiteSpace(DeviceId))
                return false;

            DatabaseSyncModel syncData = null;
            var syncInfoContent = await GetSyncDataAsync();
            var currentVersionNumber =  AppSecureStorage.Instance.CurrentBackupVersionNumber;
                

            long? newVersionNumber = null;

            if (syncInfoContent.Item1)
            {
                syncData = syncInfoContent.Item2;
                // Sync files with no device entries skip the self-repair step but are still
                // searched for versions.
                if (syncData != null && (syncData.DeviceSyncInfo?.Any() ?? false))
                {
                    if (string.IsNullOrWhiteSpace(DeviceId))
                        return false;

                    var deviceSyncInfo = syncData.DeviceSyncInfo?.Where(s => s.DeviceId == DeviceId)?.FirstOrDefault();
                    if (deviceSyncInfo != null)
                    {
                        // This device's entry is behind the version stored locally, so the entry
                        // is moved up to the stored version before anything else happens.
                        if (deviceSyncInfo.DeviceVersionNumber < currentVersionNumber)
                        {
                            syncData = AddOrUpdateSyncData(syncData, currentVersionNumber);
                            syncDataChanged = true;
                        }
                    }
                }

                // Picks the newest version other than the local one. Example: versions {10, 20,
                // 30} with current 20 give 30, and because 20 < 30 version 30 is pulled. Versions
                // {10, 20} with current 20 give 10, which is pulled only on an initial sync.
                var versions = syncData?.Versions?.Where(x => x != currentVersionNumber);
                if (versions != null && versions.Any())
                {
                    newVersionNumber = versions.Max();
                }
            }

            // An initial sync with no other version re-pulls the current version number.
            if (isInitialSync && !newVersionNumber.HasValue)
            {
                newVersionNumber = currentVersionNumber;
            }
            // A missing or unreadable sync file leaves syncData null, so no pull happens.
            if (syncData != null && ((currentVersionNumber < newVersionNumber) || isInitialSync))
            {
                if (newVersionNumber.HasValue)
                {
                    remoteWasUpdated  = await PerformLocalSync((long)newVersionNumber, isInitialSync);
                    if (remoteWasUpdated)
                    {
                        syncData = AddOrUpdateSyncData(syncData, newVersionNumber.Value);
                        syncDataChanged = true;
                        currentVersionNumber = newVersionNumber.Value;
                        AppSecureStorage.Instance.CurrentBackupVersionNumber = newVersionNumber.Value;
                    }
                    else
                    {
                        // When the pull or merge fails, the pass stops here, so no local backup is
                        // uploaded and the sync file is not written.
                        return false;
                    }
                }
            }

            if (remoteWasUpdated && (hasUnsynchedData || isInitialSync))
            {
                // UTC ticks make later backups larger, so Max in a later pass picks the newest
                // one. DeleteOldVersions also relies on this when it treats differences as
                // TimeSpan ticks.
                long newBackupVersionNumber = SystemServices.GetUtcTicks();
                var backupResult = await BackupLocalToRemote(newBackupVersionNumber);

                if (backupResult)
                {
                    syncData = AddOrUpdateSyncData(syncData, newBackupVersionNumber);
                    syncDataChanged = true;
                    currentVersionNumber = newBackupVersionNumber;
                    AppSecureStorage.Instance.CurrentBackupVersionNumber = newBackupVersionNumber;
                }
                else
                {
                    success = false;
                }
            }

            if (remoteWasUpdated)
            {
                // Pruning is measured against the version this device now holds, after any pull or
                // upload above.
                var oldVersionsResult = DeleteOldVersions(syncData, currentVersionNumber);
                if (oldVersionsResult.Item1 == true)
                {
                    syncDataChanged = true;
                    syncData = oldVersionsResult.Item2;
                }
            }

            if (syncDataChanged)
            {
                // Once the sync file changes, it is written and the result also reflects the upload.
                return await WriteSyncData(syncData) && success;
            }
            
            // Reached only when the sync file needed no rewrite.
            return (remoteWasUpdated && success);
        }

        private async Task<bool> PerformLocalSync(long maxVersionNumber, bool isInitialSync)
        {
            // The BackupService wraps the file service that is active for this pass.
            var bfs = new BackupService(FileService);
            var pin = await bfs.GetOrEnterPin();
            var validResult = await bfs.ValidateOrCreateNewPin(pin, false);
            
            var result = false;
            switch (validResult)
            {
                // This pin doesn't open the data
                case BackupService.PinValidationEnum.Invalid:
                    // A PIN that does not open the remote data ends the pull with false.
                    break;

                // This pin does open the data
                case BackupService.PinValidationEnum.Valid:
                case BackupService.PinValidationEnum.NoBackupFile:
                {
                    // NoBackupFile skips the restore and goes straight to fetching the versioned
                    // database.
                    if (validResult != BackupService.PinValidationEnum.NoBackupFile)
                    {
                        var downloadResult = await bfs.RestoreBackupFile(pin);
                        if (!downloadResult)
                            return false;
                    }

                    var newPassPhrase = await SystemServices.GetPassPhrase();
                    
                    // The version number is passed as a string because it becomes part of the
                    // remote file names.
                    return await SyncRemoteWithLocalDb(bfs, maxVersionNumber.ToSafeString(), newPassPhrase, isInitialSync);
                }
                default:
                    break;
            }

            return result;
        }

        private Tuple<bool, DatabaseSyncModel> DeleteOldVersions(DatabaseSyncModel syncData, long currentVersionNumber)
        {
            if (syncData == null)
                return new Tuple<bool, DatabaseSyncModel>(false, syncData);

            // Keeps only device entries whose version is less than 30 days of ticks older than the
            // current version. Entries newer than the current version give negative spans and also
            // pass.
            var latestDeviceInfoDesc = syncData.DeviceSyncInfo
                ?.Where(x => (new TimeSpan(currentVersionNumber - x.DeviceVersionNumber).TotalDays < 30)); //Don't delete devices sync'ed recently
            // With no recent entries, minVersion is null, every x <= null comparison is false, and
            // nothing is pruned.
            var minVersion = latestDeviceInfoDesc?.Min(x => (long?)x.DeviceVersionNumber);

            // Targets versions at or below the oldest recent device version and older than the
            // current one. Example: recent devices at 40 and 50 with current 50 select versions 40
            // and below.
            var versions = syncData.Versions
                ?.Where(x => (x <= minVersion && x < currentVersionNumber))
                .ToList();
            if (versions == null || !versions.Any())
                return new Tuple<bool, DatabaseSyncModel>(false, syncData);

            foreach (var version in versions)
            {
                // The counts are checked again on every iteration, so the last remaining version
                // and the last device entry are never removed, and their files are kept.
                if (syncData.Versions?.Count > 1 || syncData.DeviceSyncInfo?.Count > 1)
                {
                    var versionNumber = version.ToSafeLong();
                    FileService?.DeleteFileAsync(FileService.DatabaseEncBackupPath + versionNumber.ToString());
                    FileService?.DeleteFileAsync(FileService.DatabaseEncWalBackupPath + versionNumber.ToString());
                    FileService?.DeleteFileAsync(FileService.DatabaseEncShmBackupPath + versionNumber.ToString());
                }

                if (syncData.Versions?.Count > 1)
                {
                    syncData.Versions.Remove(version);                    
                }

                if (syncData.DeviceSyncInfo?.Count > 1)
                {
                    // Device entries pointing at a removed version are dropped with it.
                    syncData.DeviceSyncInfo.RemoveAll(x => x.DeviceVersionNumber == version);
                }
            }
            // Returns true whenever at least one version was selected, even if the count guards
            // stopped every removal.
            return new Tuple<bool, DatabaseSyncModel>(true, syncData);
        }
        #endregion

        private async Task<bool> BackupLocalToRemote(long newVersionNumber)
        {
            if (FileService is DropboxFileService)
            {
                // Dropbox uploads go through DropboxService. iCloud uploads save the backup file
                // and database through BackupService with the user's PIN.
                return await DropboxService.Instance.PerformDropboxAutoBackupAsync(newVersionNumber);
            }

            if (FileService is ICloudFileService)
            {
                BackupService bfs = new BackupService(ICloudFileService.Instance);
                string pin =await bfs?.GetOrEnterPin();
                
                return await bfs?.SaveBackupFileAndDatabase(pin, newVersionNumber);
            }

            return false;
        }
        
        private async Task<bool> SyncRemoteWithLocalDb(BackupService bfs, string versionNumber, string newPassPhrase, bool isInitialSync)
        {
            // The encrypted remote copy is tried first. If it fails, the unencrypted copy is
            // downloaded and encrypted locally, and the result replaces dbContent.
            var dbContent = await bfs.GetRemoteDatabaseEnc(versionNumber);
            if (!dbContent.Item1)
            {
                dbContent = await bfs.GetRemoteDatabase(versionNumber);
                if (!dbContent.Item1)
                    return false;
                dbContent = Db.WriteAndEncrptUnEncryptedBytesToEncFolder(dbContent.Item2, null);
            }
            if (!dbContent.Item1)
                return false;

            // The downloaded database is written to the sync path, and the working database is
            // merged from there.
            if (!await Db.WriteDatabaseToSyncPath(dbContent.Item2))
                return false;

            // DropboxSave marks that neither sync service matched, which ends the merge with
            // false.
            BackupActionEnum action = BackupActionEnum.DropboxSave;
            if (FileService is DropboxFileService)
            {
                action = BackupActionEnum.DropboxSync;
            }
            else if (FileService is ICloudFileService)
            {
                action = BackupActionEnum.iCloudSync;
            }

            if (action == BackupActionEnum.DropboxSave)
            {
                return false;
            }

            return await DatabaseSyncService.Instance.SyncWithWorkingDatabaseAsync(false, action,
                newPassPhrase, isInitialSync);
        }


        private async Task<Tuple<bool, DatabaseSyncModel>> GetSyncDataAsync()
        {
            try
            {
                // Any exception here, including one from deserializing bad content, returns
                // (false, null).
                var fileContent = await FileService?.ReadFileAsync(FileService?.SyncFilePath);
                // Item1 reports whether the read succeeded. An empty file still counts as a
                // success, with a null model.
                if (!fileContent.Success)
                    return new Tuple<bool, DatabaseSyncModel>(fileContent.Success, null);

                var bytes = fileContent.FileBytes;
                if (bytes == null || bytes.Length == 0)
                    return new Tuple<bool, DatabaseSyncModel>(fileContent.Success, null);
            
                var syncData = Helpers.Deserialize<DatabaseSyncModel>(bytes);
                return new Tuple<bool, DatabaseSyncModel>(fileContent.Success, syncData);
            }
            catch (Exception)
            {
                return new Tuple<bool, DatabaseSyncModel>(false, null);
            }
        }

        /// <summary>
        /// Without a device id, the model is returned as it was, even when it is null.
        /// </summary>
        public DatabaseSyncModel AddOrUpdateSyncData(DatabaseSyncModel syncData, long versionNumber)
        {
            if (string.IsNullOrWhiteSpace(DeviceId))
                return syncData;

            // Creates a missing model or device list so that a sync file can be built from
            // nothing, for example on the first upload.
            syncData ??= new DatabaseSyncModel();
            syncData.DeviceSyncInfo ??= new List<DeviceSyncInfoModel>();

            var info = syncData.DeviceSyncInfo.Where(s => s.DeviceId == DeviceId).FirstOrDefault();

            if (info == null)
            {
                info = new DeviceSyncInfoModel()
                {
                    DeviceId = DeviceId,
                    DeviceVersionNumber = versionNumber    
                };
                syncData.DeviceSyncInfo.Add(info);
            }
            else
            {
                info.DeviceVersionNumber = versionNumber;
            }

            syncData.Versions ??= new List<long>();
            // Version numbers are stored once, so repeated calls with the same number leave the
            // list unchanged.
            if (!syncData.Versions.Any(x => x == versionNumber))
                syncData.Versions.Add(versionNumber);

            return syncData;
        }

        private async Task<bool> WriteSyncData(DatabaseSyncModel syncData)
        {
            try
            {
                if (syncData == null)
                    return false;

                var info = Helpers.SerializeToJson(syncData, true);

                using (var ms = new MemoryStream())
                {
                    // leaveOpen is true, so disposing the writer flushes the text into the memory
                    // stream without closing it.
                    using (var writer = new StreamWriter(ms, Encoding.UTF8, 1024, true))
                    {
                        writer.Write(info);
                    }

                    // The stream is rewound so that the upload reads from the first byte rather
                    // than from the end of the written text.
                    ms.Position = 0;

                    // Any exception while serializing or uploading is caught and reported as
                    // false.
                    return await FileService?.WriteFileAsync(ms, FileService?.SyncFilePath);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
