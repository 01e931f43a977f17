/*
 * Holds one recipient's name, identifier and mail address and converts them to and from XML
 * through IXmlSerializable. ReadXml gives SerializationUtility.ParseTree a table from element name
 * to handler, and each handler reads its element's text into a property. WriteXml emits a constant
 * leading element, then one element per value in a fixed order. Element names are obtained from
 * Global.Register calls.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using Mivolix.Core.ExpressionUtility;
using Mivolix.Core;

namespace Mivolix.Mail
{
	/// <summary>
	/// 宛先情報を扱います。
	/// </summary>
	public class ContactInfo : IXmlSerializable
	{
		/// <summary>
		/// 名称を管理するメンバ変数です。
		/// </summary>
		private string _name;

		/// <summary>
		/// GUIDを管理するメンバ変数です。
		/// </summary>
		private Guid _id;

		/// <summary>
		/// メールアドレスを管理するメンバ変数です。
		/// </summary>
		private string _mailAddress;

		/// <summary>
		/// クラスを初期化します。
		/// </summary>
		public ContactInfo()
		{
			// Each new instance gets a fresh random identifier, so a contact read from XML without
			// an Id element keeps this value rather than Guid.Empty.
			Id = Guid.NewGuid();
		}

		/// <summary>
		/// 名前を参照・更新します。
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		/// <summary>
		/// IDを参照・更新します。
		/// </summary>
		public Guid Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		/// <summary>
		/// メールアドレスを参照・更新します。
		/// </summary>
		public string MailAddress
		{
			get
			{
				return _mailAddress;
			}
			set
			{
				_mailAddress = value;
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
		/// <param name="reader">xml リーダー。</param>
		public void ReadXml(XmlReader reader)
		{
			int nodeLimit = 1000;
			// Only properties whose element is present are assigned. ParseTree skips unknown
			// elements, and the first entry discards its element. ReadElementContentAsString
			// leaves the reader past the end tag, which ParseTree expects before it looks at the
			// next node.
			SerializationUtility.ParseTree(reader, new Dictionary<string, XmlElementFoundEventHandler>
			{
				{ Global.Register(@"5\kGDwcBEw8NCBwLFwMbFyUaBhsiXDH8RJ0RPuAF5RR4EfQC4Ls6n7v7aGe8dQ=="), new XmlElementFoundEventHandler(()
					=> SerializationUtility.SkipElement(reader)) },
				{ Global.Register(@"5\czxV0p9NEAGNvcHADMFbv+WiCDLDnPLnzXqqlXH8eug=="), new XmlElementFoundEventHandler(()
					=> Name = reader.ReadElementContentAsString()) },
				{ Global.Register(@"2\mLEu6zH+nXq2MxBTQvqKqkFJFvGG4B2DFqLmr6SEQMw=="), new XmlElementFoundEventHandler(()
					=> Id = new Guid(reader.ReadElementContentAsString())) },
				{ Global.Register(@"5\6CkAjzNsh/OS28kdRj+KwSPZA16unCLX6hJVdOVDwow=="), new XmlElementFoundEventHandler(()
					=> MailAddress = reader.ReadElementContentAsString()) }
			}, Global.Register(@"5\cUgekcvDwr5KY7sBj/nR9jRpatQvM0fyTdnAi5oh4Z4="));
		}

		/// <summary>
		/// Xml にシリアライズされる時に呼ばれます。
		/// </summary>
		/// <param name="writer">xmlライター。</param>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteElementString(Global.Register(@"5\6RrTWtYr4x6akYU6nOtT8G8YDJ6qbeTESh7wfa53Dkw="), Global.Register(@"5\SakNonpCOkSL+EGst8LJwA=="));
			writer.WriteElementString(Global.Register(@"5\cEda9lSFXBW/tSL1AZ3YQlkLIOm/OIt97qmMziyIy6Q="), Name);
			// The "B" format writes the Guid as 32 hex digits in hyphenated groups inside braces.
			// The Guid string constructor used in ReadXml accepts this form.
			writer.WriteElementString(Global.Register(@"5\iQJz5WwBTMJH58NiDXN5bjKjTnvKnCkuBwZ9PYxddpA="), Id.ToString("B"));
			writer.WriteElementString(Global.Register(@"5\6CkAjzNsh/OS28kdRj+KwSPZA16unCLX6hJVdOVDwow="), MailAddress);
		}
	}
}
