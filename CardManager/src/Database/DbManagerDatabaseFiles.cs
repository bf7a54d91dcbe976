/*
 * Moves the encrypted database files between the app's working folder, an encryption staging
 * folder, a sync folder and a local backup folder. WriteAndEncrptUnEncryptedBytesToEncFolder
 * writes plain database bytes to staging, encrypts them, and returns the encrypted main, WAL and
 * shared-memory files as a list of byte models. WriteDatabaseToSyncPath can write such a list into
 * the emptied sync folder. BackupAndDeleteWorkingDb moves the three working files into
 * local_backup, and the remaining members expose the working database's path, file and streams.
 */
using PCLStorage;
using System;
using System.Threading.Tasks;
using static CardManager.Config.AppData;
using System.IO;
using System.Collections.Generic;
using SQLite;
using CardManager.Models;
using CardManager.Extensions;
using static CardManager.Extensions.AppExtensions;
using static Xamarin.Essentials.VersionTracking;
using static Xamarin.Essentials.DeviceInfo;
using CardManager.Database.Base;
using CardManager.Config;
using System.Linq.Expressions;
using Xamarin.Essentials;
using static Xamarin.Forms.CommonCore.CoreExtensions;
using Cm.Common;
using System.Net.NetworkInformation;
using IFile = PCLStorage.IFile;
using IFolder = PCLStorage.IFolder;

namespace CardManager.Database
{
    public partial class DbManager : DbBase
    {
        /// <summary>
        /// Returns (true, files) only when the encrypted main database file can be read back with
        /// at least one byte. The WAL and shared-memory entries are still listed, with null bytes,
        /// when those files are absent. Any exception yields (false, null).
        /// </summary>
        public Tuple<bool, List<FileModel>> WriteAndEncrptUnEncryptedBytesToEncFolder(List<FileModel> bytesList, string versionNumber = null)
        {
            try
            {
                System.String encryptionFolder = System.IO.Path.Combine(DbBase.Folder, "encryption");
                if (!System.IO.Directory.Exists(encryptionFolder))
                {
                    System.IO.Directory.CreateDirectory(encryptionFolder);
                }
                WriteBytesToFolder(bytesList, encryptionFolder);
                String file = System.IO.Path.Combine(encryptionFolder, Strings.databaseFileName);
                String encFile = System.IO.Path.Combine(encryptionFolder, Strings.databaseFileNameEnc);
                // Any earlier encrypted file is removed first, so the read of it below can only
                // see the output of this encryption run.
                if (System.IO.File.Exists(encFile))
                {
                    System.IO.File.Delete(encFile);
                }
                // Encryption needs the plain main database file. If the supplied list held no
                // entry named Strings.databaseFileName and no earlier copy remains in the folder,
                // the method stops here.
                if (!System.IO.File.Exists(file))
                {
                    return new Tuple<bool, List<FileModel>>(false, null);
                }
                if (!EncryptDatabase(file, encFile))
                {
                    return new Tuple<bool, List<FileModel>>(false, null);
                }
                // The encrypted files are read back under the same names they were written with.
                FileReadModel dbfileReadModel = ReadFile(Path.Combine(encryptionFolder, Strings.databaseFileNameEnc));
                FileReadModel walfileReadModel = ReadFile(Path.Combine(encryptionFolder, Strings.databaseWalNameEnc));
                FileReadModel shmfileReadModel = ReadFile(Path.Combine(encryptionFolder, Strings.databaseShmNameEnc));

                byte[] dbFileBytes = dbfileReadModel.FileBytes;
                byte[] walFileBytes = walfileReadModel.FileBytes;
                byte[] shmFileBytes = shmfileReadModel.FileBytes;

                List<FileModel> fileList = new List<FileModel>();
                fileList.Add(new FileModel { FileBytes = dbFileBytes, FileName = Strings.databaseFileNameEnc });
                fileList.Add(new FileModel { FileBytes = walFileBytes, FileName = Strings.databaseWalNameEnc });
                fileList.Add(new FileModel { FileBytes = shmFileBytes, FileName = Strings.databaseShmNameEnc });

                if (!dbfileReadModel.Success || dbFileBytes == null || dbFileBytes.Length == 0)
                {
                    return new Tuple<bool, List<FileModel>>(false, null);
                }

                return new Tuple<bool, List<FileModel>>(true, fileList);
            }
            catch (System.Exception ex)
            {
                return new Tuple<bool, List<FileModel>>(false, null);
            }
        }

        /// <summary>
        /// Reports a missing file through Success false with null bytes and a null date instead of
        /// throwing. The date is the file's last write time in local time.
        /// </summary>
        private FileReadModel ReadFile(String filePath)
        {
            if (System.IO.File.Exists(filePath))
            {
                Byte[] bytes = System.IO.File.ReadAllBytes(filePath);
                DateTime lastModified = System.IO.File.GetLastWriteTime(filePath);
                return new FileReadModel { Success = true, FileBytes = bytes, DateTime = lastModified };
            }
            else return new FileReadModel { Success = false, FileBytes = null, DateTime = null };

        }

        /// <summary>
        /// Entries with null bytes are skipped. Every other entry overwrites any file of the same
        /// name in the folder.
        /// </summary>
        public static void WriteBytesToFolder(List<FileModel> bytesList, String folder)
        {
            foreach (var fileModel in bytesList)
            {
                if (fileModel.FileBytes != null)
                    System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, fileModel.FileName), fileModel.FileBytes);
            }
        }

        public async Task<Boolean> WriteDatabaseToSyncPath(List<FileModel> bytesList)
        {
            try
            {
                // The sync connection is closed first so the database files in the sync folder are
                // not held open while they are deleted and rewritten.
                await CloseConnectionAsync(SyncConnection);
                String fldr = GetSyncFolder();
                if (fldr == null)
                    return false;
                // Clearing the folder ensures that no file from a previous sync remains beside the
                // newly written set.
                AppExtensions.DeleteFilesInPath(fldr);
                foreach (var fileModel in bytesList)
                {
                    if (fileModel.FileBytes != null)
                        System.IO.File.WriteAllBytes(System.IO.Path.Combine(fldr, fileModel.FileName), fileModel.FileBytes);
                }
                return true;
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the named file is absent from the working folder. Otherwise it returns
        /// a read stream that the caller must dispose.
        /// </summary>
        public async Task<System.IO.Stream> GetWorkingFileStream(String fileName)
        {
            IFolder workingFolder = await PCLStorage.FileSystem.Current.GetFolderFromPathAsync(Folder);
            if (!File.Exists(Path.Combine(Folder, fileName)))
                return null;
            var file = await workingFolder.GetFileAsync(fileName);
            return await file.OpenAsync(PCLStorage.FileAccess.Read);
        }

        public Boolean WorkingDbExists()
        {
            if (File.Exists(PathNameEnc))
                return true;
            return false;
        }

        public String WorkingDbPath()
        {
            return PathNameEnc;
        }

        /// <summary>
        /// Empties local_backup, then moves each working file to its backup name. The result
        /// reports whether the encrypted working database still exists at PathNameEnc after the
        /// moves. Any exception gives false.
        /// </summary>
        internal Boolean BackupAndDeleteWorkingDb()
        {
            try
            {
                List<Tuple<String, String>> list = GetWorkingAndLocalBackupPaths();
                String backupFolder = GetWorkingBackupFolder();
                if (backupFolder == null)
                    return false;
                AppExtensions.DeleteFilesInPath(backupFolder);
                foreach (var tuple in list)
                {
                    AppExtensions.MoveFile(tuple.Item1, tuple.Item2);
                }
                return WorkingDbExists();
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }

        public async Task<IFile> GetWorkingDbAsync()
        {
            return await PCLStorage.FileSystem.Current.GetFileFromPathAsync(PathNameEnc);
        }

        public static String GetWorkingBackupFolder()
        {
            return Path.Combine(Folder, "local_backup");
        }

        /// <summary>
        /// Each tuple pairs a working file in DbBase.Folder (Item1, the move source) with its
        /// backup path in local_backup (Item2, the destination). There is one pair each for the
        /// main, WAL and shared-memory files.
        /// </summary>
        private static List<Tuple<String, String>> GetWorkingAndLocalBackupPaths()
        {
            List<Tuple<String, String>> list = new List<Tuple<String, String>>();

            String folder = DbBase.Folder;
            String localBackupFolder = GetWorkingBackupFolder();

            String workingBackupFile = Path.Combine(localBackupFolder, Strings.databaseFileNameWorkingBackup);
            String workingBackupWalFile = Path.Combine(localBackupFolder, Strings.databaseWalFileNameWorkingBackup);
            String workingBackupShmFile = Path.Combine(localBackupFolder, Strings.databaseShmFileNameWorkingBackup);

            String workingFile = Path.Combine(folder, Strings.databaseFileNameEnc);
            String workingWalFile = Path.Combine(folder, Strings.databaseWalNameEnc);
            String workingShmFile = Path.Combine(folder, Strings.databaseShmNameEnc);

            list.Add(new Tuple<String, String>(workingFile, workingBackupFile));
            list.Add(new Tuple<String, String>(workingWalFile, workingBackupWalFile));
            list.Add(new Tuple<String, String>(workingShmFile, workingBackupShmFile));

            return list;
        }
    }
}
