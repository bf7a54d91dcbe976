using Android.OS;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Services.FileServices;
using CardManager.Standard.Resx;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Environment = Android.OS.Environment;

[assembly: Xamarin.Forms.Dependency(typeof(LocalFileService))]
namespace CardManager.Services.FileServices
{
    /// <summary>
    /// FileService implementation for Android for saving and retrieving local files using FileService.
    /// </summary>
    public class LocalFileService : IFileService
    {
        /// <summary>
        /// Lazy instance of the LocalFileService
        /// </summary>
        private static readonly Lazy<LocalFileService> instance = new Lazy<LocalFileService>(
            () => new LocalFileService());

        /// <summary>
        /// called when the file backup location is received for the first time
        /// </summary>
        public Action<string> OnBackupLocationReceived { get; set; }

        /// <summary>
        /// Location of file backup loaded from thread
        /// </summary>
        public string FileBackupLocation { get; set; }

        /// <summary>
        /// Path to encryption file in touch based secure app data
        /// </summary>
        public string EncryptionPath => Path.Combine(FileBackupLocation, Config.AppData.Strings.encryptionFileName);

        /// <summary>
        /// Path to the synchronisation file
        /// </summary>
        public string SyncFilePath => Path.Combine(FileBackupLocation, Config.AppData.Strings.synchFileName);

        /// <summary>
        /// Path to database file in appData directory
        /// </summary>
        public string DatabaseBackupPath => Path.Combine(FileBackupLocation, Config.AppData.Strings.databaseFileName);

        /// <summary>
        /// Path to database WAL file in appData directory
        /// </summary>
        public string DatabaseWalBackupPath => Path.Combine(FileBackupLocation, Config.AppData.Strings.databaseWalName);

        /// <summary>
        /// Path to database SHM file in appData directory
        /// </summary>
        public string DatabaseShmBackupPath => Path.Combine(FileBackupLocation, Config.AppData.Strings.databaseShmName);

        /// <summary>
        /// Path to encrypted database file in appData directory
        /// </summary>
        public string DatabaseEncBackupPath => Path.Combine(FileBackupLocation, Config.AppData.Strings.databaseFileNameEnc);

        /// <summary>
        /// Path to encrypted database WAL file in appData directory
        /// </summary>
        public string DatabaseEncWalBackupPath => Path.Combine(FileBackupLocation, Config.AppData.Strings.databaseWalNameEnc);

        /// <summary>
        /// Path to encrypted database SHM file in appData directory
        /// </summary>
        public string DatabaseEncShmBackupPath => Path.Combine(FileBackupLocation, Config.AppData.Strings.databaseShmNameEnc);

        /// <summary>
        /// Make instance that is lazily loadable
        /// </summary>
        public static IFileService Instance
        {
            get
            {
                return instance.Value;
            }
        }

        /// <summary>
        /// Determines if read/write permissions are granted
        /// </summary>
        public async Task<bool> IsStoragePermissionGranted()
        {
            // A denied or failed permission always yields false, so callers only need to check the
            // result.
            try
            {
                var appDirectory = FileSystem.AppDataDirectory;

                // Checks first and only prompts when not already granted, so a granted permission
                // never shows a dialog.
                var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

                if (status != PermissionStatus.Granted)
                    status = await Permissions.RequestAsync<Permissions.StorageWrite>();

                if (status == PermissionStatus.Granted)
                    return true;

                // Unknown gets no alert; every other non-granted status does. The alert goes
                // through the main thread because this method may be awaited from a background
                // task.
                if (status != PermissionStatus.Unknown)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Acr.UserDialogs.UserDialogs.Instance.Alert(
                            string.Format(AppResources.UnableToAccessBody, AppResources.Storage),
                            string.Format(AppResources.UnableToAccessTitle, AppResources.Storage),
                            null);
                    });
                    return false;
                }
                else
                {
                    return false;
                }
            }
            catch(Exception ex)
            {
                // Any exception is logged and treated as not granted.
                Console.WriteLine(ex.ToString());

                Acr.UserDialogs.UserDialogs.Instance.Alert(
                    string.Format(AppResources.UnableToAccessBody, AppResources.Storage),
                    string.Format(AppResources.UnableToAccessTitle, AppResources.Storage),
                    null);

                return false;
            }
        }

        /// <summary>
        /// Old backup file path
        /// </summary>
        /// <returns></returns>
        private async Task<string> GetOldFileBackupLocation()
        {
            // Returns an empty string when permission is refused, which callers treat as "no old
            // location".
            if(await IsStoragePermissionGranted())
            {
                var path = Path.Combine(Environment.ExternalStorageDirectory.AbsolutePath, "cardsmash", "backup");
                // CreateDirectory also creates missing parent folders and does nothing if the
                // folder already exists.
                Directory.CreateDirectory(path);
                // Overwrites LocalBackupLocation with the old external path.
                Config.AppData.AppHistory.LocalBackupLocation = path;
                return path;
            }
            return string.Empty;
        }

        /// <summary>
        /// This returns a path that can be read and written to across an applcation.
        /// It is located within the SharedLocal folder.
        /// </summary>
        /// <returns>The file backup location.</returns>
        public async Task<string> GetFileBackupLocation()
        {
            // Permissions for writing to external memory
            if(await IsStoragePermissionGranted())
            {
                // Path to local storage.
                var localFolder = FileSystem.AppDataDirectory;

                var docsPath = Path.Combine(localFolder, @"backup");

                Directory.CreateDirectory(docsPath);

                Config.AppData.AppHistory.LocalBackupLocation = docsPath;

                // Runs on every successful call, not only the first, and before any old files are
                // copied.
                OnBackupLocationReceived?.Invoke(docsPath);

                // The old files are moved across at most once. The flag is set even when the old
                // path is empty after permission is refused.
                if(!Config.AppData.AppHistory.CopiedOldBackupFiles)
                {
                    // As part of the move from storing in external memory, files have to be copied across
                    try
                    {
                        var oldPath = await GetOldFileBackupLocation();

                        if(!string.IsNullOrWhiteSpace(oldPath))
                        {
                            // Only these four names are taken across. Files already present in the
                            // new folder are kept, not overwritten.
                            CopyFiles(oldPath, docsPath, Config.AppData.Strings.encryptionFileName);
                            CopyFiles(oldPath, docsPath, Config.AppData.Strings.databaseFileName);
                            CopyFiles(oldPath, docsPath, Config.AppData.Strings.databaseShmName);
                            CopyFiles(oldPath, docsPath, Config.AppData.Strings.databaseWalName);
                        }
                        // Reached only if no copy threw. An exception leaves the flag false, so
                        // the next call tries the copy again.
                        Config.AppData.AppHistory.CopiedOldBackupFiles = true;
                    }
                    catch(Exception)
                    {

                    }

                }

                return docsPath;
            }
            // Empty when permission is refused. FileBackupLocation is not set here and must be
            // assigned by the caller.
            return string.Empty;
        }

        /// <summary>
        /// Check if files exist and copy them across if not
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="fileName"></param>
        private static void CopyFiles(string source, string destination, string fileName)
        {
            string sourcePath = Path.Combine(source, fileName);
            string destPath = Path.Combine(destination, fileName);

            // A missing source is skipped silently. The destination check keeps File.Copy from
            // throwing on an existing file and keeps newer data in place.
            if(!File.Exists(destPath) && File.Exists(sourcePath))
            {
                File.Copy(sourcePath, destPath);
            }
        }

        /// <summary>
        /// Saves text to filename provided
        /// </summary>
        /// <returns>The text async.</returns>
        /// <param name="filename">Filename.</param>
        /// <param name="text">Text.</param>
        public async Task SaveTextAsync(string filename, string text)
        {
            // Every backup path depends on FileBackupLocation. Path.Combine throws
            // ArgumentNullException while it is null.
            var filePath = GetPathToBackupFile(filename);

            // CreateText truncates an existing file of the same name.
            using(var sw = File.CreateText(filePath))
            {
                await sw.WriteAsync(text);
            }
        }

        /// <summary>
        /// Loads text from filename provided
        /// </summary>
        /// <returns>The text async.</returns>
        /// <param name="filename">Filename.</param>
        public async Task<string> LoadTextAsync(string filename)
        {
            var filePath = GetPathToBackupFile(filename);

            // OpenText throws FileNotFoundException if the backup file does not exist.
            using(var sr = File.OpenText(filePath))
            {
                return await sr.ReadToEndAsync();
            }
        }

        /// <summary>
        /// Determines if file exists in directory
        /// </summary>
        /// <returns>The file exists async.</returns>
        /// <param name="filename">Filename.</param>
        public async Task<bool> FileExistsAsync(string filename)
        {
            return await Task.Run(() =>
            {
                var filePath = GetPathToBackupFile(filename);
                return File.Exists(filePath);
            });
        }

        /// <summary>
        /// Saves a file path by initially copying to File system and then saving file
        /// in similar manner to MoveFilesAsync
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <returns></returns>
        public async Task SaveFileAsync(string sourcePath)
        {
            await Task.Run(() =>
            {
                var filename = Path.GetFileName(sourcePath);
                var destPath = GetPathToBackupFile(filename);
                // The copy does not overwrite, so it throws IOException if a file with this name
                // is already in the backup folder.
                File.Copy(sourcePath, destPath);
            });
        }

        /// <summary>
        /// Copy file to destination path
        /// </summary>
        /// <param name="destPath"></param>
        /// <returns></returns>
        public async Task<bool> LoadFileAsync(string destPath)
        {
            return await Task.Run(async () =>
            {
                var fileName = Path.GetFileName(destPath);
                // Returns false without touching destPath when no backup of that name exists.
                // Otherwise destPath is overwritten.
                if(await FileExistsAsync(fileName))
                {
                    File.Copy(GetPathToBackupFile(fileName), destPath, true);
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// Read mechanism for accessing local backup storage
        /// </summary>
        /// <returns></returns>
        public async Task<FileReadModel> ReadFileAsync(string filename)
        {
            return await Task.Run(async () =>
            {
                if(await FileExistsAsync(filename))
                {
                    var path = GetPathToBackupFile(filename);
                    var bytes = File.ReadAllBytes(path);
                    // DateTime is filled from the last write time, in local time.
                    var creationTime = File.GetLastWriteTime(path);
                    return new FileReadModel()
                    {
                        Success = true,
                        FileBytes = bytes,
                        DateTime = creationTime
                    };
                }
                // A missing file is a normal outcome: Success is true with null bytes and date.
                return new FileReadModel()
                {
                    Success = true,
                    FileBytes = null,
                    DateTime = null
                };
            });
        }

        /// <summary>
        /// Write backup file to storage
        /// </summary>
        /// <returns></returns>
        public async Task<bool> WriteFileAsync(Stream stream, string filename)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // A null stream counts as success and writes nothing.
                    if(stream == null)
                        return true;

                    var path = GetPathToBackupFile(filename);

                    using(var ms = new MemoryStream())
                    {
                        stream.CopyTo(ms);
                        // The caller's stream is disposed here and cannot be reused after this
                        // call.
                        stream.Dispose();
                        var memBytes = ms.ToArray();
                        // WriteAllBytes replaces any existing file. Any exception gives false
                        // instead of being thrown.
                        File.WriteAllBytes(path, memBytes);
                    }
                    return true;
                }
                catch(Exception)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Provide the full path to the backup file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private string GetPathToBackupFile(string filename)
        {
            return Path.Combine(FileBackupLocation, filename);
        }

        /// <summary>
        /// Move files from source directory to destination directory
        /// Attempts to correct for errors should permissions fail
        /// </summary>
        /// <param name="moveList">Containing two sets of paths containing files</param>
        /// <returns>The files async.</returns>
        public async Task<bool> MoveFilesAsync(List<Tuple<string, string, string>> moveList)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // Each tuple is skipped unless Item1 names an existing directory. Item2 and Item3
                    // are both resolved against Item1.
                    foreach(var paths in moveList)
                    {
                        if(Directory.Exists(paths.Item1))
                        {
                            var destPath = Path.Combine(paths.Item1, paths.Item2);
                            var srcPath = Path.Combine(paths.Item1, paths.Item3);
                            destPath.MoveFile(srcPath);
                        }
                    }
                    // The first exception stops the loop and returns false. Moves done before it
                    // are not undone.
                    return true;
                }
                catch(Exception)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Clears a file for a given filename
        /// </summary>
        /// <returns>The file async.</returns>
        /// <param name="filename">Filename.</param>
        public async Task<bool> DeleteFileAsync(string filename)
        {
            try
            {
                // A missing file still counts as success. False means only that the existence
                // check or the delete threw.
                if(await FileExistsAsync(filename))
                {
                    File.Delete(GetPathToBackupFile(filename));
                }
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }
    }
}
