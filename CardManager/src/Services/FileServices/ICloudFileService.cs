/*
 * Adapts the platform ICloudDocument service to IFileService by forwarding reads, writes,
 * existence checks, moves and deletes to it. FileBackupLocation is empty, so every path is a bare
 * configured file name. The platform service is looked up from DependencyService on first use and
 * then cached.
 */
using static CardManager.Config.AppData;
using CardManager.Dependencies;
using CardManager.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CardManager.Services.FileServices {
    public class ICloudFileService : IFileService {

        private ICloudDocument _iCloudService;

        public string FileBackupLocation { get; set; } = "";

        public string EncryptionPath => $"{Strings.encryptionFileName}";
        public string SyncFilePath => $"{Strings.synchFileName}";
        public string DatabaseBackupPath => $"{Strings.databaseFileName}";
        public string DatabaseWalBackupPath => $"{Strings.databaseWalName}";
        public string DatabaseShmBackupPath => $"{Strings.databaseShmName}";
        public string DatabaseEncBackupPath => $"{Strings.databaseFileNameEnc}";
        public string DatabaseEncWalBackupPath => $"{Strings.databaseWalNameEnc}";
        public string DatabaseEncShmBackupPath => $"{Strings.databaseShmNameEnc}";

        public static IFileService Instance => instance.Value;

        private static Lazy<ICloudFileService> instance = new Lazy<ICloudFileService>(() => new ICloudFileService());

        /// <summary>
        /// The service is resolved on first access and cached. If DependencyService returns null,
        /// the lookup is tried again on the next access.
        /// </summary>
        public ICloudDocument ICloudService => _iCloudService ?? (_iCloudService = DependencyService.Get<ICloudDocument>());

        public Action<string> OnBackupLocationReceived { get; set; }

        public async Task<FileReadModel> ReadFileAsync(string filename) {
            return await ICloudService.ReadFileAsync(filename);
        }

        public async Task<bool> WriteFileAsync(Stream stream, string filename) {
            return await ICloudService.WriteFileAsync(stream, filename);
        }

        public async Task<bool> FileExistsAsync(string filename) {
            return await ICloudService.FileExistsAsync(filename);
        }

        public Task<string> GetFileBackupLocation() {
            return Task.FromResult(FileBackupLocation);
        }

        /// <summary>
        /// Each tuple moves one file from Item2 to Item3, and Item1 is ignored. All moves run at
        /// the same time, and the result is true only if every move reports true. An empty list
        /// returns true.
        /// </summary>
        public async Task<bool> MoveFilesAsync(List<Tuple<string, string, string>> moveList) {
            var taskList = new List<Task<bool>>();
            foreach (var item in moveList) {
                taskList.Add(ICloudService.MoveFileAsync(item.Item2, item.Item3));
            }
            // After WhenAll completes, reading each Result no longer waits. A move that throws
            // makes this await throw out of the method.
            await Task.WhenAll(taskList);
            foreach (var item in taskList) {
                if (!item.Result)
                    return false;
            }
            return true;
        }
        public async Task<bool> DeleteFileAsync(string filename) {
            try {
                // A missing file counts as already deleted. Exceptions from the check or the
                // delete become false.
                if (!await FileExistsAsync(filename))
                    return true;
                return await ICloudService.DeleteFileAsync(filename);
            } catch (Exception) {
                return false;
            }
        }
    }
}
