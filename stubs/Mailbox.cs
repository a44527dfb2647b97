// Stand-in for the application's mailbox and its cipher (namespaces Mailbox and CryptoUtilities):
// AES with a key held here; the cipher text is binary, its IV first.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Mailbox
{
    public class MainMailBox
    {
        private static readonly MainMailBox _instance = new MainMailBox();

        public static MainMailBox GetInstance()
        {
            return _instance;
        }
    }
}

namespace CryptoUtilities
{
    public class MBoxCipher
    {
        private static readonly MBoxCipher _instance = new MBoxCipher();
        private static readonly byte[] _key = SHA256.HashData(Encoding.UTF8.GetBytes("OSFeedback mailbox stand-in key"));

        public static MBoxCipher GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// encrypts with a new IV, which leads the cipher text
        /// </summary>
        public byte[] Encrypt(byte[] plain)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                byte[] cipher = aes.EncryptCbc(plain, aes.IV);
                byte[] data = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(data, 0);
                cipher.CopyTo(data, aes.IV.Length);
                return data;
            }
        }

        public byte[] Decrypt(byte[] data)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                int ivLength = aes.BlockSize / 8;
                return aes.DecryptCbc(new ReadOnlySpan<byte>(data, ivLength, data.Length - ivLength), new ReadOnlySpan<byte>(data, 0, ivLength));
            }
        }
    }
}
