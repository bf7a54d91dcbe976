/*
 * Encrypts and decrypts bytes and strings with AES, under a key derived from a passphrase and a
 * salt that is new for each message. The encrypt side writes the salt, then the IV, then the
 * cipher text, and the decrypt side reads the salt and IV back from that same layout. Both sides
 * overwrite the Key and IV of the one Aes object before each use. Dispose releases that object.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CardManager.Security
{
    /// <summary>
    /// AES-256 (CBC, PKCS7) under a key drawn from the passphrase with PBKDF2 (SHA-256) and a
    /// random salt. The output is salt, IV and cipher text in one run of bytes; strings carry it
    /// as Base64 and the plain text as UTF-8. Null in gives null out.
    /// </summary>
    public class Crypto : ICryptography
    {
        /// <summary>
        /// The layout is 16 bytes of salt, then a 16-byte IV, then the cipher text. A 5-byte plain
        /// text pads to one 16-byte block, so the output is 48 bytes, or 64 Base64 characters.
        /// </summary>
        const int SaltSize = 16, KeySize = 32, Iterations = 10000;
        readonly Aes aes = Aes.Create();

        public string EncryptString(string stringToEncrypt, string passPhrase)
        {
            return stringToEncrypt == null ? null
                : Convert.ToBase64String(EncryptBytes(Encoding.UTF8.GetBytes(stringToEncrypt), passPhrase));
        }

        public string DecryptString(string stringToDecrypt, string passPhrase)
        {
            return stringToDecrypt == null ? null
                : Encoding.UTF8.GetString(DecryptBytes(Convert.FromBase64String(stringToDecrypt), passPhrase));
        }

        public byte[] EncryptBytes(byte[] bytesToEncrypt, string passPhrase)
        {
            if (bytesToEncrypt == null)
                return null;
            var salt = new byte[SaltSize];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            // A fresh salt gives a fresh key, so the same passphrase and text encrypt differently
            // each time.
            aes.Key = DeriveKey(passPhrase, salt);
            aes.GenerateIV();
            using (var output = new MemoryStream())
            {
                output.Write(salt, 0, salt.Length);
                output.Write(aes.IV, 0, aes.IV.Length);
                // Disposing the CryptoStream writes the final padded block into output. ToArray
                // must therefore run after these usings close.
                using (var encryptor = aes.CreateEncryptor())
                using (var cryptoStream = new CryptoStream(output, encryptor, CryptoStreamMode.Write))
                    cryptoStream.Write(bytesToEncrypt, 0, bytesToEncrypt.Length);
                return output.ToArray();
            }
        }

        public byte[] DecryptBytes(byte[] encryptedBytes, string passPhrase)
        {
            if (encryptedBytes == null)
                return null;
            // AES has a 128-bit block, so the IV is 16 bytes, and anything under 32 bytes is
            // rejected.
            var ivSize = aes.BlockSize / 8;
            if (encryptedBytes.Length < SaltSize + ivSize)
                throw new CryptographicException("The data is too short to hold salt and IV.");
            var salt = new byte[SaltSize];
            var iv = new byte[ivSize];
            Buffer.BlockCopy(encryptedBytes, 0, salt, 0, SaltSize);
            Buffer.BlockCopy(encryptedBytes, SaltSize, iv, 0, ivSize);
            // A wrong passphrase derives a different key. Decryption then fails on padding or
            // returns wrong bytes.
            aes.Key = DeriveKey(passPhrase, salt);
            aes.IV = iv;
            using (var decryptor = aes.CreateDecryptor())
                return decryptor.TransformFinalBlock(encryptedBytes, SaltSize + ivSize, encryptedBytes.Length - SaltSize - ivSize);
        }

        static byte[] DeriveKey(string passPhrase, byte[] salt)
        {
            // A null or empty passphrase throws here, before any encryption or decryption happens.
            if (string.IsNullOrEmpty(passPhrase))
                throw new ArgumentException("A passphrase is needed.", nameof(passPhrase));
            using (var pbkdf2 = new Rfc2898DeriveBytes(passPhrase, salt, Iterations, HashAlgorithmName.SHA256))
                return pbkdf2.GetBytes(KeySize);
        }

        public void Dispose()
        {
            aes.Dispose();
        }
    }
}
