/*
 * Pairs a file's raw bytes with its name.
 */
using CardManager.Models.Base;

namespace CardManager.Models
{
    public class FileModel
    {
        public byte[] FileBytes { get; set; }
        public string FileName { get; set; }
    }
}
