/*
 * Encrypts and decrypts files and strings with Rijndael, deriving both the key and the IV from a
 * password through PBKDF2 in GenerateKey. Each public method creates a RijndaelManaged with its
 * default sizes, gets a key and IV of those sizes from GenerateKey, and then streams the data
 * through a CryptoStream. The salt and iteration count are fixed, so one password always gives the
 * same key and IV. That is what lets DecryptFile and DecryptString reverse EncryptFile and
 * EncryptString. Strings travel as Base64 of UTF-8 text, and WriteEncodeTextToXml uses
 * EncryptString to store an XML element's value.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Mivolix.Action
{
    /// <summary>
    /// 暗号化処理を実行するクラスです。
    /// </summary>
    /// <remarks>
    /// 暗号化用のキーと 初期化ベクトル(IV、Initialization Vector) の生成には Rfc2898 を利用します。
    /// </remarks>
    internal class EncryptUtility
    {
        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public EncryptUtility()
        {
        }

        /// <summary>
        /// 暗号化に使用する 共有キー と 初期化ベクトル(IV) を生成します。
        /// </summary>
        /// <param name="strPassword">共有キーの生成に使用する文字列</param>
        /// <param name="keySize">共有キーのサイズ</param>
        /// <param name="keyGenerated">生成された共有キー</param>
        /// <param name="iVSize">初期化ベクトルのブロックサイズ</param>
        /// <param name="iVGenerated">初期化ベクトル</param>
        private static void GenerateKey(string strPassword, int keySize, out byte[] keyGenerated, int iVSize, out byte[] iVGenerated)
        {
            // The salt is a fixed constant, so encryption and decryption derive identical bytes
            // from the same password. Changing it makes anything already encrypted unreadable.
            byte[] salt = System.Text.Encoding.UTF8.GetBytes("fb3e42f7-b9fd-45b3-a3ec-0ff8a09f4b4c");
            // The two GetBytes calls below read consecutive bytes from one derived stream, so the
            // key must be taken before the IV. With the RijndaelManaged defaults of a 256-bit key
            // and a 128-bit block, the key is derived bytes 0 to 31 and the IV is bytes 32 to 47.
            Rfc2898DeriveBytes cryptKey = new Rfc2898DeriveBytes(strPassword, salt);
            
            // 反復処理回数を 1000 に指定します
            cryptKey.IterationCount = 1000;
            
            // KeySize プロパティから取得したサイズから、ビットをバイトサイズに変換します
            // Rfc2898DeriveBytes は、GetBytes メソッドに 8 の倍数値を要求します
            keyGenerated = cryptKey.GetBytes(keySize / 8);

            // BlockSize プロパティから取得したブロックサイズから、ビットをバイトサイズに変換します
            // Rfc2898DeriveBytes は、GetBytes メソッドに 8 の倍数値を要求します
            iVGenerated = cryptKey.GetBytes(iVSize / 8);
        }
        
        /// <summary>
        /// ファイルを暗号化します。
        /// </summary>
        /// <param name="originalFileName">暗号化対象ファイル</param>
        /// <param name="encryptedFileName">暗号化後ファイル</param>
        /// <param name="strPassword">暗号化に使用するキー生成用文字列</param>
        public static void EncryptFile(string originalFileName, string encryptedFileName, string strPassword)
        {
            using (RijndaelManaged rMan = new RijndaelManaged())
            {
                byte[] key = null;
                byte[] iv = null;
                // Each public method repeats this same derivation with the instance's default
                // sizes, so data encrypted here decrypts only by deriving again from the same
                // password.
                GenerateKey(strPassword, rMan.KeySize, out key, rMan.BlockSize, out iv);
                rMan.Key = key;
                rMan.IV = iv;

                // The usings are disposed in reverse order, so the CryptoStream is disposed before
                // encryptedFile and writes its final padded block before the file closes. With the
                // default PKCS7 padding and 16-byte blocks, a 1000-byte input becomes 1008 bytes
                // and a 1024-byte input becomes 1040.
                using (FileStream encryptedFile = new FileStream(encryptedFileName, FileMode.Create, FileAccess.Write))
                using (ICryptoTransform encryptor = rMan.CreateEncryptor())
                using (CryptoStream encStream = new CryptoStream(encryptedFile, encryptor, CryptoStreamMode.Write))
                using (FileStream originalFile = new FileStream(originalFileName, FileMode.Open, FileAccess.Read))
                {
                    byte[] buffer = new byte[1024];
                    int readSize;

                    // Read returns 0 only at end of file, and any pass may return fewer than 1024
                    // bytes, so only readSize bytes are passed on.
                    while ((readSize = originalFile.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        encStream.Write(buffer, 0, readSize);
                    }
                }
            }
        }

        /// <summary>
        /// ファイルを復号化します。
        /// </summary>
        /// <param name="encryptedFileName">復号化対象の暗号化ファイル</param>
        /// <param name="decryptedFileName">復号化後のファイル</param>
        /// <param name="strPassword">復号化に使用するキー生成用文字列</param>
        public static void DecryptFile(string encryptedFileName, string decryptedFileName, string strPassword)
        {
            using (RijndaelManaged rMan = new RijndaelManaged())
            {
                byte[] key = null;
                byte[] iv = null;
                GenerateKey(strPassword, rMan.KeySize, out key, rMan.BlockSize, out iv);
                rMan.Key = key;
                rMan.IV = iv;

                // A wrong password gives a different key, so the padding check on the final block
                // can throw CryptographicException. By that point decryptedFile has already been
                // created and may hold earlier blocks.
                using (FileStream encryptedFile = new FileStream(encryptedFileName, FileMode.Open, FileAccess.Read))
                using (ICryptoTransform decryptor = rMan.CreateDecryptor())
                using (CryptoStream encStream = new CryptoStream(encryptedFile, decryptor, CryptoStreamMode.Read))
                using (FileStream decryptedFile = new FileStream(decryptedFileName, FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[1024];
                    int readSize;

                    // The CryptoStream removes the padding, so the loop writes exactly the
                    // original number of bytes.
                    while ((readSize = encStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        decryptedFile.Write(buffer, 0, readSize);
                    }

                    encStream.Close();
                    decryptor.Dispose();
                }
            }
        }
        
        /// <summary>
        /// 暗号化された文字列を復号化して返します。
        /// </summary>
        /// <param name="strText">復号化する Base64 文字列</param>
        /// <param name="strPassword">復号化に使用するキー生成用文字列</param>
        /// <returns>復号化された文字列</returns>
        internal static string DecryptString(string strText, string strPassword)
        {
            string rtnString = string.Empty;

            using (RijndaelManaged rMan = new RijndaelManaged())
            {
                byte[] key = null;
                byte[] iv = null;
                GenerateKey(strPassword, rMan.KeySize, out key, rMan.BlockSize, out iv);
                rMan.Key = key;
                rMan.IV = iv;

                // Convert.FromBase64String throws FormatException before any decryption if strText
                // is not valid Base64.
                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(strText)))
                using (ICryptoTransform decryptor = rMan.CreateDecryptor())
                using (StreamReader sr = new StreamReader(new CryptoStream(ms, decryptor, CryptoStreamMode.Read), System.Text.Encoding.UTF8))
                {
                    // ReadToEnd decodes the decrypted bytes as UTF-8, the same encoding
                    // EncryptString uses to turn text into bytes.
                    rtnString = sr.ReadToEnd();
                }
            }

            return rtnString;
        }
        
        /// <summary>
        /// 文字列を暗号化して Base64 文字列として返します。
        /// </summary>
        /// <param name="strText">暗号化する文字列</param>
        /// <param name="strPassword">暗号化に使用するキー生成用文字列</param>
        /// <returns>暗号化された文字列</returns>
        public static string EncryptString(string strText, string strPassword)
        {
            string rtnString = string.Empty;
            
            using (RijndaelManaged rMan = new RijndaelManaged())
            {
                byte[] key = null;
                byte[] iv = null;
                GenerateKey(strPassword, rMan.KeySize, out key, rMan.BlockSize, out iv);
                rMan.Key = key;
                rMan.IV = iv;

                using (MemoryStream ms = new MemoryStream())
                using (ICryptoTransform encryptor = rMan.CreateEncryptor())
                {
                    // This inner using must end before ToArray so the CryptoStream can write its
                    // final padded block into ms. ToArray still works after that disposal has
                    // closed ms.
                    using (CryptoStream encStream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    using (MemoryStream originalMs = new MemoryStream(Encoding.UTF8.GetBytes(strText)))
                    {
                        byte[] buffer = new byte[1024];
                        int readSize;

                        while ((readSize = originalMs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            encStream.Write(buffer, 0, readSize);
                        }
                    }

                    // The ciphertext is always a multiple of 16 bytes. An empty string and "abc"
                    // each encrypt to 16 bytes, which Base64 turns into 24 characters.
                    rtnString = Convert.ToBase64String(ms.ToArray());
                }
            }
            
            return rtnString;
        }
        
        /// <summary>
        /// 指定されたXMLの内容を書き込みます。
        /// 暗号化に成功した場合、Base64 エンコード済み文字列を書き込みます。
        /// </summary>
        /// <param name="writer">XML ファイル</param>
        /// <param name="elementName">書き込む要素名</param>
        /// <param name="InputString">書き込み対象の文字列</param>
        /// <param name="strPassword">暗号化に使用するキー生成用文字列</param>
        public static void WriteEncodeTextToXml(XmlWriter writer, string elementName, string InputString, string strPassword)
        {
            // Empty input is written as an empty element without being encrypted. A null
            // InputString throws NullReferenceException here.
            if (InputString.Length == 0)
            {
                writer.WriteElementString(elementName, InputString);
                return;
            }
            else
            {
                try
                {
                    string base64String = EncryptString(InputString, strPassword);
                    writer.WriteElementString(elementName, base64String);
                }
                catch (CryptographicException)
                {
                    // If EncryptString throws CryptographicException, the element receives the
                    // unencrypted text, so an element of this name can hold either form.
                    writer.WriteElementString(elementName, InputString);
                }
            }
        }
    }
}
