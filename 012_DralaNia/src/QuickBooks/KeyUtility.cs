/*
 * Encrypts and decrypts strings with DES, producing and accepting Base64 text, and writes
 * encrypted values into XML elements. Both directions derive the 8-byte key and the 8-byte IV from
 * the UTF-8 bytes of one key string through ResizeBytesArray. A string encrypted with a key string
 * therefore decrypts only with that same key string. An ArgumentException during key setup or
 * stream work is rethrown as CryptographicException, which WriteEncodeTextToXml catches to fall
 * back to plain text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
namespace DralaNia.QuickBooks
{
    static class KeyUtility
    {
        public static string EncryptString(string text, string key)
        {
            byte[] input = Encoding.UTF8.GetBytes(text);

            // Create a new instance of the des crypto service provider.
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                byte[] secretKey = Encoding.UTF8.GetBytes(key);
                // Key and IV are resized from the same bytes to the same length, so they receive
                // identical values.
                des.Key = ResizeBytesArray(secretKey, des.Key.Length);
                des.IV  = ResizeBytesArray(secretKey, des.IV.Length);

                try
                {
                    return EncryptBytes(input, des);
                }
                catch (ArgumentException)
                {
                    throw new CryptographicException();
                }
            }
        }

        private static string EncryptBytes(byte[] bytesIn, DESCryptoServiceProvider des)
        {
            using (MemoryStream msOut = new MemoryStream())
            {
                using (ICryptoTransform cryptoTransform = des.CreateEncryptor())
                {
                    using (CryptoStream cs = new CryptoStream(msOut, cryptoTransform, CryptoStreamMode.Write))
                    {
                        cs.Write(bytesIn, 0, bytesIn.Length);
                        // FlushFinalBlock writes the last, padded block before the output is read.
                        cs.FlushFinalBlock();
                    }
                    // ToArray is called after the CryptoStream has been disposed and closed msOut;
                    // MemoryStream still returns its contents when closed.
                    return Convert.ToBase64String(msOut.ToArray());
                }
            }
        }

        public static string DecryptString(string text, string key)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                try
                {
                    byte[] secretKey = Encoding.UTF8.GetBytes(key);
                    des.Key = ResizeBytesArray(secretKey, des.Key.Length);
                    des.IV = ResizeBytesArray(secretKey, des.IV.Length);

                    // Convert.FromBase64String throws FormatException for malformed input, which
                    // is not an ArgumentException and so reaches the caller unchanged.
                    using (MemoryStream msIn = new MemoryStream(Convert.FromBase64String(text)))
                    {
                        return DecryptFromStream(des, msIn);
                    }
                }
                catch (ArgumentException)
                {
                    throw new CryptographicException();
                }
            }
        }

        private static string DecryptFromStream(DESCryptoServiceProvider des, MemoryStream msIn)
        {
            using (ICryptoTransform cryptoTransform = des.CreateDecryptor())
            {
                using (CryptoStream cs = new CryptoStream(msIn, cryptoTransform, CryptoStreamMode.Read))
                {
                    // Decrypted bytes are decoded as UTF-8, matching how EncryptString encoded the
                    // text.
                    using (StreamReader reader = new StreamReader(cs, Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Fits a key to newSize bytes: shorter input is copied and zero-padded, and longer input
        /// is XOR-folded, with byte i mixed into position i mod newSize. For newSize 8, a 10-byte
        /// key sets positions 0 and 1 to bytes 0^8 and 1^9, and positions 2–7 to bytes 2–7.
        /// </summary>
        private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
        {
            byte[] newBytes = new byte[newSize];
            if (bytes.Length <= newSize)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    newBytes[i] = bytes[i];
                }
            }
            else
            {
                int j = 0;
                for (int i = 0; i < bytes.Length; i++)
                {
                    newBytes[j++] ^= bytes[i];
                    if (j >= newBytes.Length)
                    {
                        j = 0;
                    }
                }
            }
            return newBytes;
        }
        /// テキストデータを暗号化してタグに書き込みます。
        /// 書き込み対象の XML Writer
        /// 書き込み対象のタグ名
        /// 設定するデータ
        /// 暗号化に使用するキーワード
        public static void WriteEncodeTextToXml(XmlWriter writer, string elementName, string text, string keyword)
        {
            // If empty string we don't need encryption
            if (text.Length == 0)
            {
                // text must not be null, since its Length is read before this point.
                writer.WriteElementString(elementName, text);
                return;
            }
            try
            {
                string encrypted = KeyUtility.EncryptString(text, keyword);
                writer.WriteElementString(elementName, encrypted);
            }
            catch (CryptographicException)
            {
                // On encryption failure the element holds the original text, so its content may be
                // either Base64 ciphertext or plain text.
                writer.WriteElementString(elementName, text);
            }
        }
    }

}
