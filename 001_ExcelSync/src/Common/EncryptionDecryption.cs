/*
 * Encrypts strings with DES into Base64 and decrypts them back, using one static key string for
 * both the key and the IV. EncryptString and DecryptString undo each other only when both run with
 * the same key text and the same Encoding.Default, because that encoding turns the text into bytes
 * and back again.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ExcelSync.Common
{
    public class EncryptionDecryption
    {
        /// <summary>
        /// DES needs an 8-byte key and an 8-byte IV, and both are the ASCII bytes of this string,
        /// so it must be exactly 8 ASCII characters or CreateEncryptor/CreateDecryptor throws.
        /// </summary>
        private static string sKey = "CHANGEME";

        public static string EncryptString(string str)  //加密
        {
            byte[] byKey = null;
            byte[] byIV = null;
            byte[] byEnc = null;

            byKey = Encoding.ASCII.GetBytes(sKey);
            byIV = Encoding.ASCII.GetBytes(sKey);
            byEnc = Encoding.Default.GetBytes(str);

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();

            System.IO.MemoryStream ms = new System.IO.MemoryStream();

            CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateEncryptor(byKey, byIV), CryptoStreamMode.Write);

            cst.Write(byEnc, 0, byEnc.Length);

            // FlushFinalBlock writes the padded last block, and without it the output would lack
            // its final block and could not be decrypted; for example, a 3-byte input becomes one
            // 8-byte block, which is 12 Base64 characters.
            cst.FlushFinalBlock();

            return Convert.ToBase64String(ms.ToArray());
        }

        public static string DecryptString(string pToDecrypt)   //解密 
        {
            byte[] byKey = null;
            byte[] byIV = null;
            byte[] inputByteArray = null;

            byKey = Encoding.ASCII.GetBytes(sKey);
            byIV = Encoding.ASCII.GetBytes(sKey);
            // The input must be Base64 from EncryptString: invalid Base64 throws FormatException
            // here, and a wrong key or damaged data usually fails with CryptographicException at
            // FlushFinalBlock on the padding check.
            inputByteArray = Convert.FromBase64String(pToDecrypt);

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();

            System.IO.MemoryStream ms = new System.IO.MemoryStream();

            CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateDecryptor(byKey, byIV), CryptoStreamMode.Write);

            cst.Write(inputByteArray, 0, inputByteArray.Length);

            cst.FlushFinalBlock();


            return Encoding.Default.GetString(ms.ToArray());
        }
    }
}
