/*
 * Manages the encrypted remote backup of the card database and the pin that unlocks it, through
 * whichever file service a BackupService was last constructed with. The pin decrypts a BackupKey
 * element in an XML file at the service's EncryptionPath. The decrypted value must parse as a
 * Guid, and it is then stored locally with the pin through SystemServices. Restoring reads the
 * three database files (main, WAL, shared-memory) from the remote store, preferring the encrypted
 * copies, and hands them to DbManager. Backing up streams the local encrypted files out and then
 * marks cards as synced for the Dropbox or iCloud strategies.
 */
using Acr.UserDialogs;
using CardManager.Config;
using CardManager.Database;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Services.FileServices;
using CardManager.Standard.Resx;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Forms;

namespace CardManager.Services
{
    public class BackupService
    {
        #region Services

        /// <summary>
        /// Static, so each construction of BackupService replaces the file service seen by every
        /// instance, including ones created earlier.
        /// </summary>
        static IFileService _fileService;
        #endregion Services      

        public BackupService(IFileService fileService)
        {
            _fileService = fileService;
        }

        public enum PinValidationEnum
        {
            Valid,
            Invalid,
            Error,
            NoBackupFile
        }

        public DbManager Db => DbManager.Instance;

        /// <summary>
        /// Checks run in this order. A blank pin gives Invalid, and a failed read of the backup
        /// file gives Error. A missing or empty backup file either creates a new account (when
        /// allowSaveNew) or gives NoBackupFile. Otherwise the pin must decrypt the stored key to a
        /// Guid.
        /// </summary>
        public async Task<PinValidationEnum> ValidateOrCreateNewPin(string pin, bool allowSaveNew)
        {
            if (string.IsNullOrWhiteSpace(pin))
                return PinValidationEnum.Invalid;

            // success is false only when the read itself fails; an empty file comes back as
            // success with a null document.
            var (success, doc) = await GetBackupFile();
            if (!success)
                return PinValidationEnum.Error;

            if (doc == null && allowSaveNew)
                return await SaveAccountAndBackupPin(pin);

            if (doc == null)
                return PinValidationEnum.NoBackupFile;

            var passPhrase = GetPassPhrase(pin, doc);
            if (string.IsNullOrWhiteSpace(passPhrase))
                return PinValidationEnum.Error;

            // A pin that decrypts to something other than a Guid is treated as wrong: the user
            // sees an alert on the main thread and the result is Invalid rather than Error.
            if (!Guid.TryParse(passPhrase, out var _))
            {          

                Device.BeginInvokeOnMainThread(() =>
                    UserDialogs.Instance.Alert(AppResources.InvalidPinBody, AppResources.InvalidPinTitle));

                return PinValidationEnum.Invalid;
            }

            return PinValidationEnum.Valid;
        }

        /// <summary>
        /// Takes the text of the first BackupKey element and decrypts it with the pin. Returns null
        /// when the document is null or the element is missing or blank, so callers only need to
        /// test the result.
        /// </summary>
        public string? GetPassPhrase(string pin, XmlDocument? doc)
        {
            var backupKey = doc?.GetElementsByTagName("BackupKey")?.Item(0)
                ?.InnerText;
            if (string.IsNullOrWhiteSpace(backupKey))
                return null;

            return AppExtensions.DecryptString(backupKey, pin);
        }

        /// <summary>
        /// Prefers the encrypted remote copy. Only when that is unavailable does it fetch the plain
        /// copy and have DbManager encrypt it into the encrypted folder, so both routes end by
        /// writing encrypted files to the working directory.
        /// </summary>
        public async Task<bool> RestoreDatabase()
        {
            try
            {
                var (encResult, encFiles) = await GetRemoteDatabaseEnc();
                if (!encResult)
                {
                    // On this route the conversion result replaces encResult, which the next check
                    // then tests.
                    var (result, unEncFiles) = await GetRemoteDatabase();
                    if (!result)
                        return false;

                    (encResult, encFiles) = Db.WriteAndEncrptUnEncryptedBytesToEncFolder(unEncFiles);
                }

                if (!encResult)
                    return false;

                var dbResult = await DbManager.Instance.WriteDatabaseToWorkingDirectory(encFiles);

                Console.WriteLine($"Loaded backup database OK!");
                
                return dbResult;
            }
            catch (Exception ex)
            {
                // Any exception is logged without awaiting the log task and is reported as a
                // failed restore.
                Db.LogAsync(ex, false).Forget();
                return false;
            }
        }

        /// <summary>
        /// versionNumber is appended directly to each backup path. A null value adds nothing and
        /// reads the current copy, while "42" reads the paths ending in 42. Returns false with no
        /// list when there is no file service, or when offline with Dropbox.
        /// </summary>
        public async Task<Tuple<bool, List<FileModel>?>> GetRemoteDatabase(string? versionNumber = null)
        {

            if (_fileService == null)
                return new Tuple<bool, List<FileModel>?>(false, null);

            if (!AppData.IsConnected && _fileService is DropboxFileService)
                return new Tuple<bool, List<FileModel>?>(false, null);

            
            // The three reads start together and are awaited as a group.
            var dbResult = _fileService.ReadFileAsync(_fileService.DatabaseBackupPath + versionNumber);
            var dbWalResult = _fileService.ReadFileAsync(_fileService.DatabaseWalBackupPath + versionNumber);
            var dbShmResult = _fileService.ReadFileAsync(_fileService.DatabaseShmBackupPath + versionNumber);          

            await Task.WhenAll(dbResult, dbWalResult, dbShmResult);

            var dbFileBytes = dbResult.Result.FileBytes;
            var dbWalFileBytes = dbWalResult.Result.FileBytes;
            var dbShmFileBytes = dbShmResult.Result.FileBytes;

            // The order is main database, WAL, shared-memory, and each file carries the local file
            // name it will be written under.
            var files = new List<FileModel>
            {
                new FileModel {FileBytes = dbFileBytes, FileName = AppData.Strings.databaseFileName },
                new FileModel {FileBytes = dbWalFileBytes, FileName = AppData.Strings.databaseWalName},
                new FileModel {FileBytes = dbShmFileBytes, FileName = AppData.Strings.databaseShmName}
            };

            // Only the main database file must be read successfully and be non-empty. The WAL and
            // shm entries may carry null bytes and the result is still success.
            if (!dbResult.Result.Success || dbFileBytes == null || dbFileBytes.Length == 0)
                return new Tuple<bool, List<FileModel>?>(false, null);

            return new Tuple<bool, List<FileModel>?>(true, files);
        }

        /// <summary>
        /// Works like GetRemoteDatabase but reads the encrypted backup paths and names the files
        /// with the encrypted local names.
        /// </summary>
        public async Task<Tuple<bool, List<FileModel>?>> GetRemoteDatabaseEnc(string? versionNumber = null)
        {

            if (_fileService == null)
                return new Tuple<bool, List<FileModel>?>(false, null);

            if (!AppData.IsConnected && _fileService is DropboxFileService)
                return new Tuple<bool, List<FileModel>?>(false, null);


            var dbResultEnc = _fileService.ReadFileAsync(_fileService.DatabaseEncBackupPath + versionNumber);
            var dbWalResultEnc = _fileService.ReadFileAsync(_fileService.DatabaseEncWalBackupPath + versionNumber);
            var dbShmResultEnc = _fileService.ReadFileAsync(_fileService.DatabaseEncShmBackupPath + versionNumber);            

            await Task.WhenAll(dbResultEnc , dbWalResultEnc, dbShmResultEnc);

            var dbEncFileBytes = dbResultEnc.Result.FileBytes;
            var dbWalEncFileBytes = dbWalResultEnc.Result.FileBytes;
            var dbShmEncFileBytes = dbShmResultEnc.Result.FileBytes;

            var files = new List<FileModel>
            {
                new FileModel {FileBytes = dbEncFileBytes, FileName = AppData.Strings.databaseFileNameEnc },
                new FileModel {FileBytes = dbWalEncFileBytes, FileName = AppData.Strings.databaseWalNameEnc},
                new FileModel {FileBytes = dbShmEncFileBytes, FileName = AppData.Strings.databaseShmNameEnc}
            };

            if (!dbResultEnc.Result.Success || dbEncFileBytes == null || dbEncFileBytes.Length == 0)
                return new Tuple<bool, List<FileModel>?>(false, null);

            return new Tuple<bool, List<FileModel>?>(true, files);
        }

        /// <summary>
        /// The pin must decrypt the key, and the key must pass ValidateBackupKeyAsync and parse as
        /// a Guid; only then are the pin and key stored. A missing backup file leaves the
        /// passphrase null, which fails one of these checks under any strategy.
        /// </summary>
        public async Task<bool> RestoreBackupFile(string pin)
        {
            var (success, doc) = await GetBackupFile();
            if (!success)
                return false;

            var passPhrase = GetPassPhrase(pin, doc);
            if (!await ValidateBackupKeyAsync(passPhrase))
                return false;

            if (!Guid.TryParse(passPhrase, out var _))
                return false;          

            return await SaveAccount(passPhrase, pin);
        }

        /// <summary>
        /// Sets both reminder flags the first time through and returns true in every case.
        /// </summary>
        public static async Task<bool> CheckAcceptBackupChangeAsync()
        {
            if (AppData.AppHistory?.AcceptedUpgradeNotice != true && !AppData.HasRemindedBackupChange)
            {
                AppData.HasRemindedBackupChange = true;
                AppData.AppHistory.AcceptedUpgradeNotice = true;
            }
            return true;
        }

        /// <summary>
        /// Only the ServerBackup strategy checks anything: the key must equal the string form of
        /// the user's B2C id. Under every other strategy any key, including null, passes.
        /// </summary>
        public async Task<bool> ValidateBackupKeyAsync(string backupKey)
        {
            if (Db.CurrentBackupStrategy == BackupStrategyEnum.ServerBackup)
            {
                var b2cUserId = await SystemServices.GetB2CId();
                var isEqual = b2cUserId.ToString().Equals(backupKey);
                if (!isEqual)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The pin is only checked for being blank; the upload itself is done by
        /// BackupDatabaseMarkSynched.
        /// </summary>
        public async Task<bool> SaveBackupFileAndDatabase(string pin, long? newVersionNumber = null)
        {
            if (string.IsNullOrWhiteSpace(pin))
                return false;

            return await BackupDatabaseMarkSynched(newVersionNumber);
        }

        /// <summary>
        /// Uploads the local encrypted database files to the backup paths, suffixed with
        /// newVersionNumber when given. Cards are marked as synced only after every upload or
        /// delete succeeds.
        /// </summary>
        public async Task<bool> BackupDatabaseMarkSynched(long? newVersionNumber)
        {
            if (!AppData.IsConnected && _fileService is DropboxFileService)
                return false;

            try
            {
                if (_fileService == null)
                    return false;


                // The three working files are opened concurrently; a null stream means that file
                // is absent locally.
                var dbTask = Db.GetWorkingFileStream(AppData.Strings.databaseFileNameEnc);
                var dbWalTask = Db.GetWorkingFileStream(AppData.Strings.databaseWalNameEnc);
                var dbShmTask = Db.GetWorkingFileStream(AppData.Strings.databaseShmNameEnc);

                await Task.WhenAll(dbTask, dbWalTask, dbShmTask);

                // Without the main database file there is nothing to back up.
                if (dbTask.Result == null)
                    return false;

                var encFiles = new List<Tuple<Stream?, string>>
                {
                    new Tuple<Stream?, string>(dbTask.Result, $"{_fileService.DatabaseEncBackupPath + newVersionNumber}"),
                    new Tuple<Stream?, string>(dbWalTask.Result, $"{_fileService.DatabaseEncWalBackupPath + newVersionNumber}"),
                    new Tuple<Stream?, string>(dbShmTask.Result, $"{_fileService.DatabaseEncShmBackupPath + newVersionNumber}")
                };

                var tasks = new ConcurrentStack<Task<bool>>();
                foreach (var item in encFiles)
                {
                    // A missing WAL or shm file deletes its remote counterpart instead, keeping
                    // the remote set of files the same as the local one.
                    if (item.Item1 == null)
                        tasks.Push(_fileService?.DeleteFileAsync(item.Item2));
                    else
                        tasks.Push(_fileService?.WriteFileAsync(item.Item1, item.Item2));
                }

                // All writes and deletes run together. A single false result fails the whole
                // backup before any cards are marked.
                await Task.WhenAll(tasks);
                foreach (var task in tasks)
                {
                    if (!task.Result)
                        return false;
                }

                // Marking depends on both the strategy and the actual service type, so a Dropbox
                // strategy with a non-Dropbox service marks nothing.
                if (Db.CurrentBackupStrategy == BackupStrategyEnum.DropboxBackup ||
                    Db.CurrentBackupStrategy == BackupStrategyEnum.DropboxSync)
                    if (_fileService is DropboxFileService)
                        await Db.MarkCardsDropboxSynched();

                if (Db.CurrentBackupStrategy == BackupStrategyEnum.iCloudSync)
                    if (_fileService is ICloudFileService)
                        await Db.MarkCardsiCloudSynched();

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged without awaiting and reported as a failed backup.
                Db.LogAsync(ex, false).Forget();
                return false;
            }
        }

        /// <summary>
        /// EditDropBoxPin changes the pin through ChangePin. Any other action validates the pin
        /// against the backup file, creating the account when no backup exists. Success on either
        /// path replaces the main page with AppShell on the main thread.
        /// </summary>
        public async Task<bool> SavePin(BackupActionEnum dropBoxActionEnum, string pin)
        {
            if (dropBoxActionEnum == BackupActionEnum.EditDropBoxPin)
            {

                if (await ChangePin(pin))
                {
                    Device.BeginInvokeOnMainThread(() =>
                        Application.Current.MainPage = new AppShell());
                    return true;
                }
                return false;
            }
            else
            {
                // allowSaveNew is true, so a missing backup file leads to account creation and
                // never to NoBackupFile here.
                var result = await ValidateOrCreateNewPin(pin, true);
                // An Invalid result falls through to the final return true without changing the
                // page. Error, or a failed passphrase read or save, returns false.
                if (result == PinValidationEnum.Valid)
                {
                    // After validation succeeds, the stored passphrase is saved again together
                    // with the pin.
                    var passPhrase = await SystemServices.GetPassPhrase();
                    if (passPhrase == null)
                        return false;

                    var saveResult = await SaveAccount(passPhrase, pin);
                    if (!saveResult)
                        return false;

                    Device.BeginInvokeOnMainThread(() =>
                        Application.Current.MainPage = new AppShell());
                }
                else if (result != PinValidationEnum.Invalid)
                    return false;
            }

            return true;
        }

        public async Task<string?> GetOrEnterPin()
        {
            // Returns the pin stored by SystemServices without prompting.
            return SystemServices.GetPin();
        }

        /// <summary>
        /// The old stored pin must still decrypt the backup key to a Guid before the new pin is
        /// accepted. The new pin is then stored with the passphrase SystemServices already holds;
        /// the backup file is not rewritten here.
        /// </summary>
        public async Task<bool> ChangePin(string NewPin)
        {
            var oldPin = SystemServices.GetPin();

            var (success, doc) = await GetBackupFile();

            if (string.IsNullOrWhiteSpace(oldPin) ||
                !success)
                return false;

            var passPhrase = GetPassPhrase(oldPin, doc);
            if (string.IsNullOrWhiteSpace(passPhrase))
                return false;

            if (!Guid.TryParse(passPhrase, out var _))
                return false;

            var currentPassPhrase = await SystemServices.GetPassPhrase();

            var newPassPhrase = await SystemServices.GetPassPhrase();
            if (string.IsNullOrWhiteSpace(newPassPhrase))
                return false;

            return await SaveAccount(newPassPhrase, NewPin);
        }

        /// <summary>
        /// Runs when no backup file exists. The locally held passphrase must be present and pass
        /// ValidateBackupKeyAsync; if either check fails, the main page is reset to AppShell and
        /// Error is returned.
        /// </summary>
        async Task<PinValidationEnum> SaveAccountAndBackupPin(string pin)
        {
            var passPhrase = await SystemServices.GetPassPhrase();

            if (string.IsNullOrWhiteSpace(passPhrase))
            {
                Device.BeginInvokeOnMainThread(() =>
                    Application.Current.MainPage = new AppShell());
                return PinValidationEnum.Error;
            }

            if (!await ValidateBackupKeyAsync(passPhrase))
            {
                Device.BeginInvokeOnMainThread(() =>
                    Application.Current.MainPage = new AppShell());
                return PinValidationEnum.Error;
            }

            await SaveAccount(passPhrase, pin);

            return PinValidationEnum.Valid;
        }

        async Task<bool> SaveAccount(string passPhrase, string pin)
        {
            // The pin is saved before the passphrase and both saves run even if the first fails;
            // the result is true only when both report success.
            var pinSaved = await SystemServices.SavePin(pin);
            var passPhraseSaved = await SystemServices.SavePassPhrase(passPhrase);
            return pinSaved && passPhraseSaved;
        }

        /// <summary>
        /// A failed read of the key file gives (false, null). An empty file or one with no bytes
        /// gives (true, null), which callers treat as no backup. Otherwise the bytes are decoded as
        /// UTF-8 and parsed as XML. LoadXml throws on malformed content, and nothing here catches
        /// it.
        /// </summary>
        public async Task<Tuple<bool, XmlDocument?>> GetBackupFile()
        {
            var backUp = await _fileService?.ReadFileAsync(_fileService?.EncryptionPath);
            if (!backUp.Success)
                return new Tuple<bool, XmlDocument?>(backUp.Success, null);

            var fileBytes = backUp.FileBytes;
            if (fileBytes == null || fileBytes.Length == 0)
                return new Tuple<bool, XmlDocument?>(backUp.Success, null);

            var doc = new XmlDocument();
            var readString = Encoding.UTF8.GetString(fileBytes);
            doc.LoadXml(readString);
            return new Tuple<bool, XmlDocument?>(backUp.Success, doc);
        }

        /// <summary>
        /// Takes the first non-null date as the base and fails when any later non-null date is more
        /// than two minutes before it; dates after the base never fail. With a base of 10:00, an
        /// item at 09:57 gives an offset of 3 minutes and returns false, while 10:05 gives −5
        /// minutes and passes. Nulls are skipped, and an empty list returns true.
        /// </summary>
        bool DatesClose(List<DateTime?> dateTimes)
        {

            DateTime? baseDate = null;
            foreach(var item in dateTimes)
            {
                if (baseDate == null && item != null)
                    baseDate = item;
                else if (baseDate != null && item != null)
                {
                    var offset = baseDate.Value.Subtract(item.Value);
                    if (offset.TotalMinutes > 2)
                        return false;
                }                   
            }

            return true;          
        }
    }
}
