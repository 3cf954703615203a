/*
 * Encrypts and decrypts strings reversibly with TripleDES under a fixed built-in key. Despite the
 * class name, no hash of the input is produced, and Decrypt restores the original text. Both
 * methods must be called with the same useHashing value, because it changes the key.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace WpfSetup.Controller
{
    public sealed class PasswordHash
    {
        #region Public methods

        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            byte[] keyArray;
            byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(toEncrypt);

            string key = "<ENCRYPTION_KEY>";

            if (useHashing)
            {
                // The MD5 of the key text gives 16 bytes, a valid two-key TripleDES length.
                // Without hashing, the key's UTF-8 bytes must be 16 or 24 long, or setting Key
                // throws.
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
            }
            else
                keyArray = System.Text.Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateEncryptor();
            // ECB with PKCS7 pads to whole 8-byte blocks. For example, a 5-byte input becomes 8
            // bytes of cipher text and 12 Base64 characters, and an 8-byte input becomes 16 bytes.
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();

            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        public static string Decrypt(string cipherString, bool useHashing)
        {
            byte[] keyArray;
            // Invalid Base64 throws FormatException. A wrong key or useHashing value usually fails
            // when padding is removed, with a CryptographicException.
            byte[] toEncryptArray = System.Convert.FromBase64String(cipherString);

            string key = "<ENCRYPTION_KEY>";

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
            }
            else
            {
                keyArray = System.Text.Encoding.UTF8.GetBytes(key);
            }

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return System.Text.Encoding.UTF8.GetString(resultArray);
        }

        #endregion
    }

}
