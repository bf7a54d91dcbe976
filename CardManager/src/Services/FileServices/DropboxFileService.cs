/*
 * Stores and reads app files in Dropbox, building a new DropboxClient from AccessToken for each
 * operation, making one or two API calls and disposing it. Failures are turned into false, null or
 * an unsuccessful FileReadModel instead of being thrown. Every backup path is FileBackupLocation
 * joined with a configured file name, so changing FileBackupLocation moves all of them at once.
 * Instance is a lazily created shared object, and its AccessToken must be set before any call that
 * talks to Dropbox.
 */
using static CardManager.Config.AppData;
using CardManager.Models;
using Dropbox.Api;
using Dropbox.Api.Files;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CardManager.Services.FileServices {
    public class DropboxFileService : IFileService {
        public string AccessToken { get; set; }
        public string EncryptionPath {
            get {
                return Path.Combine(FileBackupLocation, Strings.encryptionFileName);
            } }
        public string SyncFilePath {
            get {
                return Path.Combine(FileBackupLocation, Strings.synchFileName); } }
        public string DatabaseBackupPath {
            get {
                return Path.Combine(FileBackupLocation, Strings.databaseFileName); } }
        public string DatabaseShmBackupPath {
            get {
                return Path.Combine(FileBackupLocation, Strings.databaseShmName); } }
        public string DatabaseWalBackupPath {
            get {
                return Path.Combine(FileBackupLocation, Strings.databaseWalName); } }
        public string DatabaseEncBackupPath {
            get {
                return Path.Combine(FileBackupLocation, Strings.databaseFileNameEnc); } }
        public string DatabaseEncWalBackupPath {
            get {
                return Path.Combine(FileBackupLocation, Strings.databaseWalNameEnc); } }
        public string DatabaseEncShmBackupPath {
            get { return Path.Combine(FileBackupLocation, Strings.databaseShmNameEnc); } }

        /// <summary>
        /// The value must end in a separator, because IsAccessTokenValid drops the last character
        /// to get the folder path: "/X/" becomes "/X".
        /// </summary>
        public string FileBackupLocation { get; set; } = @"/CardSmash/";

        private static readonly Lazy<DropboxFileService> instance =
            new Lazy<DropboxFileService>(() => new DropboxFileService());

        public static DropboxFileService Instance {
            get {
                return instance.Value; } }

        public Action<string> OnBackupLocationReceived { get; set; }

        /// <summary>
        /// Only an AuthException counts as a bad token; any other failure, such as the folder not
        /// existing or a network error, still returns true.
        /// </summary>
        public async Task<bool> IsAccessTokenValid() {
            try {
                using (var client = GetClient()) {
                    await client.Files.GetMetadataAsync(FileBackupLocation.Remove(FileBackupLocation.Length - 1, 1));
                    return true;
                }
            } catch (Exception e) {
                if (e is Dropbox.Api.AuthException) {
                    return false;
                }
                return true;
            }
        }

        public async Task<bool> FileExistsAsync(string filename) {
            try {
                using (var client = GetClient()) {
                    var t = await client.Files.GetMetadataAsync(filename);
                    // Deleted entries report IsDeleted true and give false here; any exception,
                    // including a missing path, also gives false.
                    return t?.IsDeleted == false;
                }
            } catch (Exception) {
                return false;
            }
        }

        public async Task<FileReadModel> ReadFileAsync(string filename) {
            try {
                using (var client = GetClient()) {
                    var t = await client.Files.DownloadAsync(filename);
                    // The byte download is started as a task, and its Result is read synchronously
                    // when the model is built below.
                    var contentBytes = t?.GetContentAsByteArrayAsync();
                    var contentDateTime = t?.Response?.ServerModified;
                    return new FileReadModel { Success = true, FileBytes = contentBytes?.Result, DateTime = contentDateTime };
                }
            } catch (Exception e) {
                // A missing file returns Success true with null bytes and date, so callers can
                // tell that no file exists yet from a failed read, which returns Success false.
                if (e.Message?.Contains("path/not_found", System.StringComparison.InvariantCultureIgnoreCase) == true) {
                    return new FileReadModel { Success = true, FileBytes = null, DateTime = null };
                }

                return new FileReadModel { Success = false, FileBytes = null, DateTime = null };
            }
        }

        public async Task<bool> WriteFileAsync(Stream stream, string filename) {
            try {
                // A null stream counts as a successful write, and nothing is uploaded.
                if (stream == null) {
                    return true;
                }

                // Overwrite mode replaces any existing file. The client-modified time is the local
                // DateTime.Now, and autorename and mute are both off.
                var arg = new UploadArg(filename, WriteMode.Overwrite.Instance, false, DateTime.Now, false);
                using (var client = GetClient()) {
                    await client.Files.UploadAsync(arg, stream);
                    return true;
                }
            } catch (Exception) {
                return false;
            }
        }
        public async Task<bool> DeletePath(string path) {
            try {
                using (var client = GetClient()) {
                    await client.Files.DeleteV2Async(path);
                    return true;
                }
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Only Item1 of the first tuple is used, as the folder. Every file directly in it is moved
        /// into its "backups" subfolder in one batch, for example "/A/x.db" to "/A/backups/x.db". A
        /// null or empty list returns false.
        /// </summary>
        public async Task<bool> MoveFilesAsync(List<Tuple<string, string, string>> moveList) {
            try {
                using (var client = GetClient()) {
                    var folder = moveList?.FirstOrDefault()?.Item1;
                    if (folder == null)
                        return false;
                    var fileList = await client.Files.ListFolderAsync(folder);
                    var entries = new List<RelocationPath>();
                    var backupPath = Path.Combine(folder, "backups");
                    // The old backups folder is cleared before the moves so they do not collide
                    // with old copies. DeletePath swallows its own errors, so a missing backups
                    // folder does not stop the move.
                    await DeletePath(backupPath); //Remove old backup folder
                    // The listing was taken before the delete, so it can still contain the backups
                    // folder; the IsFile filter keeps only plain files.
                    foreach (var item in fileList.Entries.Where(i => i.IsFile)) {
                        var relPath = new RelocationPath(Path.Combine(folder, item.Name), Path.Combine(backupPath, item.Name));
                        entries.Add(relPath);
                    }
                    // The batch result is not inspected, so true means the batch call returned
                    // without an exception.
                    await client.Files.MoveBatchV2Async(entries);
                    return true;
                }
            } catch (Exception) {
                return false;
            }
        }
        private DropboxClient GetClient() {
            // On Android, the client gets an explicit HttpClient built on a plain
            // HttpClientHandler instead of the library's default.
            if (Device.RuntimePlatform == Device.Android) {
                return new DropboxClient(AccessToken, new DropboxClientConfig { HttpClient = new HttpClient(new HttpClientHandler()) });
            }

            return new DropboxClient(AccessToken);
        }

        public async Task<IList<Metadata>> ListFiles() {
            try {
                using (var client = GetClient()) {
                    // An empty path is the Dropbox root. Any failure returns null rather than an
                    // empty list.
                    var t = await client.Files.ListFolderAsync(string.Empty);
                    return t?.Entries;
                }
            } catch (Exception) {
                return null;
            }
        }

        public Task<string> GetFileBackupLocation() {
            return Task.FromResult(FileBackupLocation);
        }

        public async Task<bool> DeleteFileAsync(string filename) {
            try {
                using (var client = GetClient()) {
                    // A missing file is treated as already deleted and still returns true.
                    // FileExistsAsync opens its own separate client for this check.
                    if (await FileExistsAsync(filename)) {
                        await client.Files.DeleteV2Async(filename);
                    }

                    return true;
                }
            } catch (Exception) {
                return false;
            }
        }


    }
}
