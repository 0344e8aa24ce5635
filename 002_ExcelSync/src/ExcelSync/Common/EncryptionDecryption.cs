/*
 * Turns a string into Base64 DES ciphertext and back, using one static value as both key and IV,
 * so DecryptString only reads text produced by EncryptString. Both directions convert text with
 * the system default encoding, so a round trip gives back the same string only when both calls run
 * under the same code page.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ExcelSync.Common
{
    public class EncryptionDecryption
    {
        /// <summary>
        /// Its ASCII bytes serve as both the DES key and the IV, so it must stay 8 bytes long or
        /// setting Key throws.
        /// </summary>
        private static string sKey = "12345678";

        /// <summary>
        /// DES加密字符串
        /// </summary>
        /// <param name="str">待加密字符串</param>
        /// <returns>加密后的字符串</returns>

        public static string EncryptString(String str)
        {
            byte[] inputByteArray = Encoding.Default.GetBytes(str);
            using (DESCryptoServiceProvider p = new DESCryptoServiceProvider())
            {
                p.Key = System.Text.Encoding.ASCII.GetBytes(sKey);
                p.IV = System.Text.Encoding.ASCII.GetBytes(sKey);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, p.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(inputByteArray, 0, inputByteArray.Length);
                        // FlushFinalBlock writes the padded last block before ms is read; for
                        // example, a 5-byte input becomes one 8-byte block, which Base64 turns
                        // into 12 characters.
                        cs.FlushFinalBlock();
                    }

                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// DES解密字符串
        /// </summary>
        /// <param name="pToDecrypt">待解密的字符串</param>
        /// <returns>解密后的字符串</returns>
        public static string DecryptString(string pToDecrypt)
        {
            // Throws FormatException on input that is not Base64; a different key or damaged
            // ciphertext can surface as a CryptographicException from FlushFinalBlock.
            byte[] inputByteArray = Convert.FromBase64String(pToDecrypt);
            using (DESCryptoServiceProvider p = new DESCryptoServiceProvider())
            {
                p.Key = System.Text.Encoding.ASCII.GetBytes(sKey);
                p.IV = System.Text.Encoding.ASCII.GetBytes(sKey);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, p.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(inputByteArray, 0, inputByteArray.Length);
                        cs.FlushFinalBlock();
                    }

                    return System.Text.Encoding.Default.GetString(ms.ToArray());
                }
            }
        }
    }
}
