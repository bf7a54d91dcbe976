/*
 * Result of a file read: success flag, bytes and an optional timestamp.
 */
using System;
using CardManager.Models.Base;

namespace CardManager.Models
{
    public class FileReadModel
    {
        public bool Success { get; set; }

        public byte[] FileBytes { get; set; }

        public DateTime? DateTime { get; set; }
    }
}
