/*
 * File access for backups: check, read, write, move, and delete files asynchronously, and expose
 * the backup location along with fixed paths for encryption, sync, and database backup files.
 */
using CardManager.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CardManager.Services.FileServices
{
    public interface IFileService
    {
        /// <summary>
        /// Checks for existence of the specified file
        /// </summary>
        Task<bool> FileExistsAsync(string filename);

        Task<FileReadModel> ReadFileAsync(string filename);

        Task<bool> WriteFileAsync(System.IO.Stream stream, string filename);

        /// <summary>
        /// Each move entry carries three strings, and the whole batch reports a single bool.
        /// </summary>
        Task<bool> MoveFilesAsync(List<Tuple<string, string, string>> moveList);

        /// <summary>
        /// Deletes the specified file
        /// </summary>
        Task<bool> DeleteFileAsync(string filename);

        /// <summary>
        /// The backup location is a settable property, can be fetched asynchronously, and has a
        /// string callback raised when it is received.
        /// </summary>
        string FileBackupLocation { get; set; }
        Task<string> GetFileBackupLocation();
        Action<string> OnBackupLocationReceived { get; set; }

        string EncryptionPath { get; }
        string SyncFilePath { get; }

        /// <summary>
        /// Three separate paths: one for the database backup and one each for its Wal and Shm
        /// companion files.
        /// </summary>
        string DatabaseBackupPath { get; }
        string DatabaseWalBackupPath { get; }
        string DatabaseShmBackupPath { get; }

        /// <summary>
        /// A parallel set of three paths, one for each of the same files, carrying the Enc prefix.
        /// </summary>
        string DatabaseEncBackupPath { get; }
        string DatabaseEncWalBackupPath { get; }
        string DatabaseEncShmBackupPath { get; }
    }
}
