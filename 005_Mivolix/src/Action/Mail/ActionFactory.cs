using System;
using System.Xml.Serialization;
using System.IO;
using Mivolix.Mail;

namespace Mivolix.Action.Mail
{
	/// <summary>
	/// このアクションのアクションファクトリを実装します。
	/// </summary>
	public class ActionFactory : IActionFactory
	{
		/// <summary>
		/// このアクションのモジュールを一位に識別する、タイプIDを保管するメンバ変数です。
		/// </summary>
		private readonly Guid _typeId = new Guid("{317607E5-ACE0-4ae9-BEEB-9E92354FE17E}");

		/// <summary>
		/// 指定したタイプIDをこのアクションがサポートしているかを調べます。
		/// </summary>
		/// <param name="typeId">タイプID。</param>
		/// <returns>扱えるタイプIDの場合は true、そうでない場合は false。</returns>
		public virtual bool IsSupportedType(Guid typeId)
		{
			return typeId == _typeId;
		}

		/// <summary>
		/// アクションのインスタンスを生成します。
		/// </summary>
		/// <param name="typeId">タイプID。</param>
		/// <param name="fileName">アクションの情報を含むファイル。</param>
		/// <returns>生成されたアクションを実装するクラスのインスタンス。
		/// 生成できない場合は null。</returns>
		public virtual IAction Create(Guid typeId, string fileName)
		{
			if (!IsSupportedType(typeId))
			{
				return null;
			}
			XmlSerializer ser = new XmlSerializer(typeof(MailActionImpl));
			using (StreamReader reader = new StreamReader(fileName))
			{
				return (MailActionImpl)ser.Deserialize(reader);
			}
		}

		/// <summary>
		/// このアクションがサポートしているタイプIDを返します。
		/// </summary>
		/// <returns>タイプIDの配列。</returns>
		public Guid[] GetSupportedTypeId()
		{
			return new Guid[] { _typeId };
		}
	}
}
