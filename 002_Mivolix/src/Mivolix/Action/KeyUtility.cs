/*
 * Encrypts and decrypts strings with DES, turning a caller's keyword into the DES key and IV and
 * carrying the ciphertext as Base64 text, and writes such encrypted values into XML elements.
 * EncryptString and DecryptString derive key and IV the same way through ResizeBytesArray, so
 * decryption needs a keyword that yields the same bytes. ArgumentException from the cryptography
 * classes is rethrown as CryptographicException.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Mivolix.Action
{
internal static class KeyUtility
{
    public static string EncryptString(string text, string key)
    {
        byte[] textBytes = Encoding.UTF8.GetBytes(text);

        using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            // Key and IV both come from the same keyword bytes, fitted to the provider's sizes,
            // which are 8 bytes each for DES.
            des.Key = ResizeBytesArray(keyBytes, des.Key.Length);
            des.IV = ResizeBytesArray(keyBytes, des.IV.Length);

            try
            {
                return EncryptBytes(textBytes, des);
            }
            catch (ArgumentException)
            {
                throw new CryptographicException();
            }
        }
    }

    private static string EncryptBytes(byte[] bytesIn, DESCryptoServiceProvider des)
    {
        string encryptedText;

        using (MemoryStream msOut = new MemoryStream())
        {
            using (ICryptoTransform desEncrypt = des.CreateEncryptor())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msOut, desEncrypt, CryptoStreamMode.Write))
                {
                    csEncrypt.Write(bytesIn, 0, bytesIn.Length);
                    // Writes the final padded block into msOut before its contents are taken.
                    csEncrypt.FlushFinalBlock();
                }

                // MemoryStream.ToArray still returns the data after the CryptoStream has closed
                // msOut.
                encryptedText = Convert.ToBase64String(msOut.ToArray());
            }
        }

        return encryptedText;
    }

    public static string DecryptString(string text, string key)
    {
        using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
        {
            try
            {
                byte[] keyBytes = Encoding.UTF8.GetBytes(key);
                des.Key = ResizeBytesArray(keyBytes, des.Key.Length);
                des.IV = ResizeBytesArray(keyBytes, des.IV.Length);

                // text must be the Base64 produced by EncryptString with a matching keyword.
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
        string decryptedText;

        using (ICryptoTransform desDecrypt = des.CreateDecryptor())
        {
            using (CryptoStream csDecrypt = new CryptoStream(msIn, desDecrypt, CryptoStreamMode.Read))
            {
                // Decrypted bytes are read back as UTF-8, matching the encoding EncryptString
                // used.
                using (StreamReader strRead = new StreamReader(csDecrypt, System.Text.Encoding.UTF8))
                {
                    decryptedText = strRead.ReadToEnd();
                }
            }
        }

        return decryptedText;
    }

    /// <summary>
    /// Fits the keyword bytes to newSize: shorter input is zero-padded at the end, longer input is
    /// XOR-folded so every byte still affects the result. With newSize 8 and a 10-byte input, bytes
    /// 8 and 9 are XORed into positions 0 and 1.
    /// </summary>
    private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
    {
        byte[] newBytes = new byte[newSize];

        if (bytes.Length <= newSize)
        {
            for (int ix = 0; ix < bytes.Length; ix++)
            {
                newBytes[ix] = bytes[ix];
            }
        }
        else
        {
            int i = 0;

            foreach (byte b in bytes)
            {
                newBytes[i++] ^= b;
                if (i >= newBytes.Length)
                {
                    i = 0;
                }
            }
        }

        return newBytes;
    }

    /// <summary>
    /// Writes text encrypted under keyword as the element content. Empty text is written as is, so
    /// it reads back as empty, and a CryptographicException during encryption also falls back to
    /// writing the text unchanged.
    /// </summary>
    public static void WriteEncodeTextToXml(XmlWriter writer, string elementName, string text, string keyword)
    {
        if (text.Length == 0)
        {
            writer.WriteElementString(elementName, text);
            return;
        }

        try
        {
            string encodedText = KeyUtility.EncryptString(text, keyword);
            writer.WriteElementString(elementName, encodedText);
        }
        catch (CryptographicException)
        {
            writer.WriteElementString(elementName, text);
        }
    }
}
}
