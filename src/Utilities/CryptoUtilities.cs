using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Fennelia.Utilities
{
    /// <summary>
    /// AES (CBC) over UTF-8 text; the encrypted data, the key and the IV travel together, in that
    /// order.
    /// </summary>
    public static class CryptoUtilities
    {
        public static byte[][] EncryptToBytes(string text)
        {
            using (var aes = Aes.Create())
            {
                return new[] { aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV), aes.Key, aes.IV };
            }
        }

        public static string DecryptFromBytes(byte[] data, byte[] key, byte[] iv)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(data, iv));
            }
        }
    }

    /// <summary>
    /// An asset whose settings object is kept as JSON, encrypted.
    /// </summary>
    public abstract class AbstractEncryptedScriptableObject : ScriptableObject
    {
        protected abstract object SettingsObject { get; }

        /// <summary>
        /// The encrypted data, the key and the IV, as CryptoUtilities.DecryptFromBytes takes them.
        /// </summary>
        public byte[][] GetEncryptedSettings()
        {
            return CryptoUtilities.EncryptToBytes(JsonUtility.ToJson(SettingsObject));
        }
    }
}
