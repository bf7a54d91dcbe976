using CardManager.Models;
using System.IO;
using System.Threading.Tasks;

namespace CardManager.Dependencies
{
    /// <summary>
    /// File access on the platform cloud document store; every call is asynchronous and names files
    /// by name, not by full path.
    /// </summary>
    public interface ICloudDocument
    {
        /// <summary>
        /// Checks for existence of the specified file
        /// </summary>
        Task<bool> FileExistsAsync(string filename);

        /// <summary>
        /// Deletes the specified file
        /// </summary>
        Task<bool> DeleteFileAsync(string filename);

        /// <summary>
        /// Reads the named file; the result model carries its content and outcome.
        /// </summary>
        Task<FileReadModel> ReadFileAsync(string filename);

        /// <summary>
        /// Writes stream as an encrypted file to disk, with file path
        /// mapping to the passed in filename.
        /// </summary>
        /// <param name="filename">The name of the file to write to</param>
        /// <param name="stream">The detrypted data stream to write to the file</param>
        /// <returns>
        /// Task returning a bool: false if the file save fails
        /// </returns>
        Task<bool> WriteFileAsync(Stream stream, string filename);

        /// <summary>
        /// Renames or moves an existing cloud file to a new name; the bool reports success.
        /// </summary>
        Task<bool> MoveFileAsync(string fileNameExisting, string fileNameNew);
    }
}
