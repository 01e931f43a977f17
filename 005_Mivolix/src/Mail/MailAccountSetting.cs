/*
 * Holds the settings for sending mail (SMTP server, port, SSL flag, sender address, credentials,
 * mode and MAPI profile options) and serializes them through IXmlSerializable. ReadXml maps each
 * element name to a handler that parses its text into a property. SerializationUtility.ParseTree
 * then walks the child elements, calling these handlers until it reaches the closing root tag.
 * WriteXml writes a constant leading element and then one element per property in a fixed order.
 * It passes the password through KeyUtility.WriteEncodeTextToXml, and ReadXml runs the stored text
 * through KeyUtility.DecryptString.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.CodeDom.Compiler;
using Mivolix.Core.ExpressionUtility;
using Mivolix.Core;

namespace Mivolix.Mail
{
	/// <summary>
	/// メールアカウントの設定を管理します。
	/// </summary>
	public class MailAccountSetting : IXmlSerializable
	{
		/// <summary>
		/// メールプロファイル名を管理するメンバ変数です。
		/// </summary>
		private string _mapiProfileName;

		/// <summary>
		/// SMTPサーバー名を管理するメンバ変数です。
		/// </summary>
		private string _smtpServer;

		/// <summary>
		/// SSLを使用するか否かを管理するメンバ変数です。
		/// </summary>
		private bool _enableSsl;

		/// <summary>
		/// 送信元メールアドレスを管理するメンバ変数です。
		/// </summary>
		private string _fromAddress;

		/// <summary>
		/// モードを管理するメンバ変数です。
		/// </summary>
		private MailMode _mode;

		/// <summary>
		/// SMTPポートを管理するメンバ変数です。
		/// </summary>
		private int _smtpPort;

		/// <summary>
		/// 認証のときに使用するユーザー名を管理するメンバ変数です。
		/// </summary>
		private string _authentificationUserName;

		/// <summary>
		/// 認証のときに使用するパスワードを管理するメンバ変数です。
		/// </summary>
		private string _authentificationPassword;

		/// <summary>
		/// モードがMapiのときにダイアログを表示するか否かを管理するメンバ変数です。
		/// </summary>
		private bool _useMapiDialog;

		/// <summary>
		/// クラスを初期化します。
		/// </summary>
		public MailAccountSetting()
		{
			// 25 is the standard SMTP port. It stays in effect when the XML has no port element,
			// because ReadXml only assigns properties whose element it finds.
			SmtpPort = 25;
		}

		/// <summary>
		/// メールプロファイル名を参照・更新します。
		/// </summary>
		public string MapiProfileName
		{
			get
			{
				return _mapiProfileName;
			}
			set
			{
				_mapiProfileName = value;
			}
		}

		/// <summary>
		/// SMTPサーバー名を参照・更新します。
		/// </summary>
		public string SmtpServer
		{
			get
			{
				return _smtpServer;
			}
			set
			{
				_smtpServer = value;
			}
		}

		/// <summary>
		/// SSLを使用するか否かを参照・更新します。
		/// </summary>
		public bool EnableSsl
		{
			get
			{
				return _enableSsl;
			}
			set
			{
				_enableSsl = value;
			}
		}

		/// <summary>
		/// 送信元アドレスを参照・更新します。
		/// </summary>
		public string FromAddress
		{
			get
			{
				return _fromAddress;
			}
			set
			{
				_fromAddress = value;
			}
		}

		/// <summary>
		/// モードを参照・更新します。
		/// </summary>
		public MailMode Mode
		{
			get
			{
				return _mode;
			}
			set
			{
				_mode = value;
			}
		}

		/// <summary>
		/// SMTPポートを参照・更新します。
		/// </summary>
		public int SmtpPort
		{
			get
			{
				return _smtpPort;
			}
			set
			{
				_smtpPort = value;
			}
		}

		/// <summary>
		/// 認証のときのユーザー名を参照・更新します。
		/// </summary>
		public string AuthentificationUserName
		{
			get
			{
				return _authentificationUserName;
			}
			set
			{
				_authentificationUserName = value;
			}
		}

		/// <summary>
		/// 認証のときのパスワードを参照・更新します。
		/// </summary>
		public string AuthentificationPassword
		{
			get
			{
				return _authentificationPassword;
			}
			set
			{
				_authentificationPassword = value;
			}
		}

		/// <summary>
		/// モードがMapiのときにダイアログの表示可否を参照・更新します。
		/// </summary>
		public bool UseMapiDialog
		{
			get
			{
				return _useMapiDialog;
			}
			set
			{
				_useMapiDialog = value;
			}
		}

		/// <summary>
		/// このオブジェクトのxmlスキーマを取得します。
		/// </summary>
		/// <returns>xmlスキーマ。</returns>
		public XmlSchema GetSchema()
		{
			// No schema is offered; returning null is the usual answer for IXmlSerializable.
			return null;
		}

		/// <summary>
		/// Xmlからデシリアライズされるときに呼ばれます。
		/// </summary>
		/// <param name="reader">xmlリーダー。</param>
		public void ReadXml(XmlReader reader)
		{
			Version supportedVersion = new Version(Global.Register(@"5\nxuIyG1/HDBfKGVBQdZI2abuWESruGB/8M3IvNeJnTk="));
			// ParseTree skips elements that are not in the table, and the first entry discards its
			// element, so extra elements do not fail the read. Each handler must consume its whole
			// element, because ReadElementContentAs* moves the reader past the end tag before
			// ParseTree checks for the root end tag. Failures propagate: int.Parse throws on a
			// non-numeric port, Enum.Parse throws ArgumentException for a name that is not a
			// MailMode member, and the password handler lets DecryptString's exceptions out.
			SerializationUtility.ParseTree(reader, new System.Collections.Generic.Dictionary<string, XmlElementFoundEventHandler>
			{
				{ Global.Register(@"5\kGDwcBEw8NCBwLFwMbFyUaBhsiXDH8RJ0RPuAF5RR4EfQC4Ls6n7v7aGe8dQ=="), () => SerializationUtility.SkipElement(reader) },
				{ Global.Register(@"5\D5XkgVK7+CwnvU18G5hWWnj/rYWlF9p0+BO2kNneJWk="), () => SmtpServer = reader.ReadElementContentAsString() },
				{ Global.Register(@"5\gCtAahiTtf+RLcZZ6fWGV8ba5yD36F2CyhJjVYUVe4U="), () => MapiProfileName = reader.ReadElementContentAsString() },
				{ Global.Register(@"5\upDzATHXDYZETsfhy8mYGfVwCKr102rYxQHK9j+fEuc="), () => AuthentificationUserName = reader.ReadElementContentAsString() },
				{ Global.Register(@"5\6eoiBJCxkWTO/xPGqxnSZ6EywrrX3WOot4fW0BEjDAg="), () => AuthentificationPassword = KeyUtility.DecryptString(reader.ReadElementContentAsString(), Global.Register(@"5\9sh339fnRgIp8FSAQPXXWEYrxileMtfu3VbLhMI28vzqO8qCV8-EDJLnAVLMdHMF2BKTM6-e7Edr6DdTcb-yDA==")) },
				{ Global.Register(@"5\l/9T05ePbC+59aQPhCbX5rf5CuXVU3ILkxUHnkTdX4k="), () => FromAddress = reader.ReadElementContentAsString() },
				{ Global.Register(@"5\rIgT4gh+6PamKZl193UIhS1NJGxR2nLkGYqJJAqqHUU="), () => SmtpPort = int.Parse(reader.ReadElementContentAsString()) },
				{ Global.Register(@"5\FNwpNQQ46j9eTcY27GgaDaOULlSjqhK9Z2d+0S6LcyA="), () => EnableSsl = reader.ReadElementContentAsBoolean() },
				{ Global.Register(@"5\ekePSsZgWIhJUm416uckDxe3M21be4mlqQqYCg2maGM="), () => Mode = (MailMode)Enum.Parse(typeof(MailMode), reader.ReadElementContentAsString()) },
				{ Global.Register(@"5\LbOWSvgTqOyp7ubxgv0bopNGyq1ajh1qBruNAEGOjcs="), () => UseMapiDialog = reader.ReadElementContentAsBoolean() }
			}, Global.Register(@"5\XmhfA/t3Wx7tI5N2eMP9LklRvwHKZD3RQ6x6l5GC538="));
		}

		/// <summary>
		/// XmlにMailAccountSetting オブジェクトを書き込みます。
		/// </summary>
		/// <param name="writer">xmlライター.</param>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteElementString(Global.Register(@"5\6RrTWtYr4x6akYU6nOtT8G8YDJ6qbeTESh7wfa53Dkw="), Global.Register(@"5\SkFHyKRpsGKqXBLD3Zr/aA=="));
			writer.WriteElementString(Global.Register(@"5\D5XkgVK7+CwnvU18G5hWWnj/rYWlF9p0+BO2kNneJWk="), SmtpServer);
			writer.WriteElementString(Global.Register(@"5\gCtAahiTtf+RLcZZ6fWGV8ba5yD36F2CyhJjVYUVe4U="), MapiProfileName);
			writer.WriteElementString(Global.Register(@"5\upDzATHXDYZETsfhy8mYGfVwCKr102rYxQHK9j+fEuc="), AuthentificationUserName);
			// An empty password is written as an empty element. Otherwise it is written as Base64
			// DES ciphertext, or as given if encryption raises CryptographicException.
			KeyUtility.WriteEncodeTextToXml(writer, Global.Register(@"5\6eoiBJCxkWTO/xPGqxnSZ6EywrrX3WOot4fW0BEjDAg="), AuthentificationPassword, Global.Register(@"5\08LsxTF-1YMaBIrOdo1BYl7cdjDpz4Xv15B3s1WO2Q7OTS6sC-WhNksKlgAfcueMI1pb-2vAHxnAG7c3jXgJ3Mdz_iM4ueoUfewxzUSAwt4="));
			writer.WriteElementString(Global.Register(@"5\l/9T05ePbC+59aQPhCbX5rf5CuXVU3ILkxUHnkTdX4k="), FromAddress);
			// The port is formatted with the invariant culture so the text does not depend on the
			// current culture.
			writer.WriteElementString(Global.Register(@"5\rIgT4gh+6PamKZl193UIhS1NJGxR2nLkGYqJJAqqHUU="), SmtpPort.ToString(System.Globalization.CultureInfo.InvariantCulture));
			// WriteBooleanElement writes the xsd form "true" or "false", which
			// ReadElementContentAsBoolean in ReadXml parses back.
			SerializationUtility.WriteBooleanElement(writer, Global.Register(@"5\FNwpNQQ46j9eTcY27GgaDaOULlSjqhK9Z2d+0S6LcyA="), EnableSsl);
			// Mode is stored as its enum member name, the form Enum.Parse in ReadXml expects. A
			// value with no named member is written as its number, which Enum.Parse also accepts.
			writer.WriteElementString(Global.Register(@"5\ekePSsZgWIhJUm416uckDxe3M21be4mlqQqYCg2maGM="), Mode.ToString());
			SerializationUtility.WriteBooleanElement(writer, Global.Register(@"5\LbOWSvgTqOyp7ubxgv0bopNGyq1ajh1qBruNAEGOjcs="), UseMapiDialog);
		}
	}
}
