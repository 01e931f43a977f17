using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;


namespace Mivolix.Action.Googledrive
{
    public class ActionFactory : IActionFactory
    {

        /// <summary>
        /// Google ドライブアクションの GUID
        /// </summary>
        public static readonly Guid gdActionGuid = new Guid("{45437D42-25DE-4A37-85FB-32A25FC855AE}");

        #region IActionFactory メンバ

        public ActionFactory() { }

        /// <summary>
        /// ファクトリーで生成可能なアクションの種類であることを示す値を取得します。
        /// </summary>
        /// <param name="typeId">要求されたアクションの種類</param>
        /// <returns>true : サポートされている. false : サポートされていない</returns>
        public virtual bool IsSupportedType(Guid typeId)
        {
            // 要求された種類のアクションを生成できるのであれば true を返す
            return (typeId == gdActionGuid);
        }

        /// <summary>
        /// 指定したファイルからアクションのインスタンスを反映します。
        /// </summary>
        /// <param name="typeId">復元するアクションのタイプ ID</param>
        /// <param name="fileName">アクションの XML ファイルへのパス</param>
        /// <returns>アクションのインスタンス</returns>
        public virtual IAction Create(Guid typeId, string fileName)
        {
            // 要求された種類のアクションを生成できないのであれば null を返す
            if (!IsSupportedType(typeId))
            {
                return null;
            }

            XmlSerializer gdSrl = new XmlSerializer(typeof(Mivolix.DocumentCapture.Action.GoogleDriveActionImpl));
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (StreamReader sr = new StreamReader(fileName))
            using (XmlReader xr = XmlReader.Create(sr, settings))
            {
                return (Mivolix.DocumentCapture.Action.GoogleDriveActionImpl)gdSrl.Deserialize(xr);
            }
        }

        /// <summary>
        /// ファクトリが対応しているアクションの企画 ID を返却します
        /// </summary>
        /// <returns>アクションの企画 ID</returns>
        public Guid[] GetSupportedTypeId()
        {
            // Google ドライブアクションを 1 つ返す
            Guid[] type = {gdActionGuid};
            return type;
        }

        #endregion
    }

}
