using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CECommon
{
    /// <summary>
    /// AES encryption of settings values. The key is derived from a pass key; each encrypted
    /// value carries its own random IV in front of the cipher text, all in Base64.
    /// </summary>
    public static class PasswordEncryptor
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("CECommon.PasswordEncryptor");

        public static string GenerateAPassKey(string passPhrase)
        {
            using (var derive = new Rfc2898DeriveBytes(passPhrase, Salt, 1000))
            {
                return Convert.ToBase64String(derive.GetBytes(32));
            }
        }

        public static string Encrypt(string text, string passKey)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(passKey);
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(text ?? "");
                        cs.Write(data, 0, data.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// An empty or missing value gives an empty string. When throwOnError is false, a value
        /// that does not decrypt gives an empty string too.
        /// </summary>
        public static string Decrypt(string cipherText, string passKey, bool throwOnError)
        {
            if (string.IsNullOrEmpty(cipherText))
                return "";
            try
            {
                byte[] all = Convert.FromBase64String(cipherText);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Convert.FromBase64String(passKey);
                    byte[] iv = new byte[aes.BlockSize / 8];
                    Array.Copy(all, iv, iv.Length);
                    aes.IV = iv;
                    using (var cs = new CryptoStream(new MemoryStream(all, iv.Length, all.Length - iv.Length), aes.CreateDecryptor(), CryptoStreamMode.Read))
                    using (var sr = new StreamReader(cs, Encoding.UTF8))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                if (throwOnError)
                    throw;
                return "";
            }
        }
    }
}
