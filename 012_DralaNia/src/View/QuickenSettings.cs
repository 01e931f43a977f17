/*
 * Persists the user's Quicken accounts as XML at SpecialPath.QuickenSettingFilePath using
 * XmlSerializer. Save overwrites the whole file from the current object and reports success as a
 * bool. Load returns the deserialized object, or null when the file is absent or reading fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security;
using System.Xml.Serialization;

namespace DralaNia.View
{
    /// <summary>
    /// Quickenインポート・エクスポートの設定を保存・読み込みするクラス
    /// </summary>
    [Serializable]
    public class QuickenSettings
    {
        /// <summary>
        /// 口座リスト
        /// </summary>
        public List<Acount> Accounts { get; set; }

        /// <summary>
        /// 設定ファイルの保存
        /// </summary>
        public bool Save()
        {
            try
            {
                var filePath = GetSettingPath();
                //フォルダ作成
                var directoryName = System.IO.Path.GetDirectoryName(filePath);
                // Creates the folder on first save so the FileStream can be opened.
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }

                // FileMode.Create truncates an existing file, so the saved accounts always replace
                // the previous ones.
                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    //XmlSerializerオブジェクトを作成
                    XmlSerializer serializer = new XmlSerializer(typeof(QuickenSettings));
                    //シリアル化し、XMLファイルに保存

                    serializer.Serialize(fs, this);
                    // Reached only after serialization completes. IO, serialization and security
                    // failures fall through to false, while other exception types propagate to the
                    // caller.
                    return true;
                }
            }
            catch (IOException)
            {

            }
            catch (SerializationException)
            {

            }
            catch (SecurityException)
            {

            }
            //失敗
            return false;
        }

        /// <summary>
        /// 設定ファイルの読み込み
        /// </summary>
        public static QuickenSettings Load()
        {
            var filePath = GetSettingPath();
            try
            {
                // A missing file is not an error; it skips straight to the null result.
                if (File.Exists(filePath))
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        //XmlSerializerオブジェクトを作成
                        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(QuickenSettings));

                        // Unlike in Save, the final catch-all here turns any exception, including
                        // malformed XML, into a null result.
                        var config = (QuickenSettings)serializer.Deserialize(fs);
                        return config;
                    }
                }
            }
            catch (IOException)
            {

            }
            catch (SerializationException)
            {

            }
            catch (SecurityException)
            {

            }
            catch
            {

            }
            //失敗
            return null;
        }

        /// <summary>
        /// 設定ファイルのパスを取得する
        /// </summary>
        public static string GetSettingPath()
        {
            // Single source of the path used by both Save and Load.
            return SpecialPath.QuickenSettingFilePath;
        }

        /// <summary>
        /// 設定の口座クラス
        /// </summary>
        public class Acount
        {
            /// <summary>
            /// 口座名
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// 口座タイプ
            /// </summary>
            public string Type { get; set; }
        }
    }
}
