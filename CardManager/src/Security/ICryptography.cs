/*
 * Internal contract for passphrase-based encryption and decryption of strings and byte arrays. It
 * extends IDisposable, so implementations are meant to be disposed after use.
 */
using System;

namespace CardManager.Security
{
    internal interface ICryptography : IDisposable
    {
        string EncryptString(string stringToEncrypt, string passPhrase);
        byte[] EncryptBytes(byte[] bytesToEncrypt, string passPhrase);
        string DecryptString(string stringToDecrypt, string passPhrase);
        byte[] DecryptBytes(byte[] encryptedBytes, string passPhrase);
    }
}
