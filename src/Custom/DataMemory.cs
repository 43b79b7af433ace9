/*
 * Encrypts and decrypts strings with DES. The DES key and IV are kept as Base64 RSA ciphertext and
 * are unwrapped with an RSA private key held as XML in the code. Each public call first decrypts
 * the key and IV and stores them in per-thread static fields. It then builds a fresh DES instance
 * and runs a CryptoStream over a MemoryStream. The cipher's input and output are exchanged as
 * Base64 text.
 */
using System.Security.Cryptography;
using System.IO;
using System;

namespace DAL.Custom
{
    public class DataMemory
    {
        /// <summary>
        /// ThreadStatic gives each thread its own algorithm, key and IV. Calls on different threads
        /// therefore don't overwrite each other's state between SetKey and the transform.
        /// </summary>
        [ThreadStatic]
        private static SymmetricAlgorithm mCSP;
        [ThreadStatic]
        private static string txtKey;
        [ThreadStatic]
        private static string txtIV;

        public string Encryption(string Original)
        {
            txtKey = "<ENCRYPTED_DES_KEY>";
            txtKey = RSADecrypt("", txtKey);
            // SetKey must run before SetIV because SetKey creates mCSP, and on a thread that has
            // not yet called it mCSP is null.
            SetKey();
            txtIV = "<ENCRYPTED_DES_IV>";
            txtIV = RSADecrypt("", txtIV);
            SetIV();
            return EncryptString(Original);
        }


        public string Decrypt(string Ciphertext)
        {
            txtKey = "<ENCRYPTED_DES_KEY>";
            txtKey = RSADecrypt("", txtKey);
            SetKey();
            txtIV = "<ENCRYPTED_DES_IV>";
            txtIV = RSADecrypt("", txtIV);
            SetIV();
            return DecryptString(Ciphertext);
        }


        /// <summary>
        /// 良好编程习惯-设定密钥
        /// </summary>
        private static void SetKey()
        {
            mCSP = SetEnc();
            // The decoded bytes must form a valid DES key, which is 8 bytes, or the Key setter
            // throws.
            var wordBytes = System.Convert.FromBase64String(txtKey);
            mCSP.Key = wordBytes;
        }

        /// <summary>
        /// 良好编程习惯-设定向量
        /// </summary>
        private static void SetIV()
        {
            var wordBytes = System.Convert.FromBase64String(txtIV);
            mCSP.IV = wordBytes;
        }

        private static String EncryptString(string Value)
        {
            ICryptoTransform ct = mCSP.CreateEncryptor(mCSP.Key, mCSP.IV);
            Byte[] Buffer = System.Text.Encoding.UTF8.GetBytes(Value);
            MemoryStream _MemoryStream = new MemoryStream();
            CryptoStream _CryptoStream = new CryptoStream(_MemoryStream, ct, CryptoStreamMode.Write);
            _CryptoStream.Write(Buffer, 0, Buffer.Length);
            // FlushFinalBlock pads and writes the last block. DES works in 8-byte blocks, so 5
            // UTF-8 bytes become 8 cipher bytes and then 12 Base64 characters.
            _CryptoStream.FlushFinalBlock();
            _CryptoStream.Close();
            return System.Convert.ToBase64String(_MemoryStream.ToArray());
        }
        private static String DecryptString(string Value)
        {
            ICryptoTransform ct = mCSP.CreateDecryptor(mCSP.Key, mCSP.IV);
            // Text that is not valid Base64 throws FormatException here, before any decryption.
            Byte[] Buffer = System.Convert.FromBase64String(Value);
            MemoryStream _MemoryStream = new MemoryStream();
            CryptoStream _CryptoStream = new CryptoStream(_MemoryStream, ct, CryptoStreamMode.Write);
            _CryptoStream.Write(Buffer, 0, Buffer.Length);
            _CryptoStream.FlushFinalBlock();
            _CryptoStream.Close();
            return System.Text.Encoding.UTF8.GetString(_MemoryStream.ToArray());
        }

        /// <summary>
        /// 设置加密方式
        /// </summary>
        /// <returns></returns>
        private static SymmetricAlgorithm SetEnc()
        {
            return new DESCryptoServiceProvider();
        }
        public static string RSADecrypt(string privatekey, string content)
        {
            // Whatever privatekey holds on entry is replaced by this XML, so callers pass an empty
            // string.
            privatekey = "<RSA_PRIVATE_KEY_XML>";

            //加载秘钥
            RSACryptoServiceProvider rsaService = new RSACryptoServiceProvider();
            // The false passed to Decrypt selects PKCS#1 v1.5 padding rather than OAEP. content
            // must be Base64 RSA ciphertext, and the plain bytes are read back as UTF-8.
            rsaService.FromXmlString(privatekey);
            //开始解密
            var buffer = rsaService.Decrypt(System.Convert.FromBase64String(content), false);

            return System.Text.Encoding.UTF8.GetString(buffer);
        }
    }
}
