using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CardManager.Dependencies
{
    /// <summary>
    /// Local file storage for text and binary data, addressed by file name.
    /// </summary>
    public interface ISaveAndLoad
    {
        Task SaveTextAsync(string filename, string text);
        Task<string> LoadTextAsync(string filename);
        Task SaveFileAsync(string filename);
        Task<bool> LoadFileAsync(string filename);

        /// <summary>
        /// The tuple's bool reports whether the read succeeded; the bytes are the file content.
        /// </summary>
        Task<Tuple<bool, byte[]>> ReadFileAsync(string filename);

        /// <summary>
        /// Writes bytes as an encrypted file to disk, with file path
        /// mapping to the passed in filename.
        /// </summary>
        /// <param name="bytes">The encrypted data to write to the file</param>
        /// <param name="filename">The name of the file to write to</param>
        /// <returns>
        /// Task returning a bool: false if the file save fails, true if the file save succeeds
        /// </returns>
        Task<bool> WriteFileAsync(byte[] bytes, string filename);

        /// <summary>
        /// Synchronous check for whether the named local file exists.
        /// </summary>
        bool FileExists(string filename);
    }
}
