using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;

namespace Mivolix.Core
{
	/// <summary>
	/// 要素が見つかった時に呼ばれるハンドラです。ハンドラは呼ばれた時の xml リーダーを使います。
	/// </summary>
	internal delegate void XmlElementFoundEventHandler();

	/// <summary>
	/// シリアライズ、デシリアライズと関連したユーティリティクラスです。
	/// </summary>
	internal static class SerializationUtility
	{
		/// <summary>
		/// ブール型の要素を書き込みます。
		/// </summary>
		/// <param name="writer">書き込みに使うxmlライター。</param>
		/// <param name="name">要素名。</param>
		/// <param name="value">値。</param>
		public static void WriteBooleanElement(XmlWriter writer, string name, bool value)
		{
			writer.WriteStartElement(name);
			writer.WriteValue(value);
			writer.WriteEndElement();
		}

		/// <summary>
		/// ブール型の要素を読み込み、リーダーを要素の後ろに進めます。
		/// </summary>
		/// <param name="reader">xml リーダー。</param>
		/// <returns>値。</returns>
		public static bool ReadBoolean(XmlReader reader)
		{
			return reader.ReadElementContentAsBoolean();
		}

		/// <summary>
		/// 不明な要素をスキップします。
		/// </summary>
		/// <param name="reader">xml リーダー。</param>
		public static void SkipElement(XmlReader reader)
		{
			reader.Skip();
		}

		/// <summary>
		/// ノードそれぞれに対する処理を行います。
		/// </summary>
		/// <param name="reader">xmlリーダー。</param>
		/// <param name="elementFounder">要素に見つかった時のイベントハンドラ。</param>
		/// <param name="rootElementName">ルート要素の名前。</param>
		public static void ParseTree(XmlReader reader, Dictionary<string, XmlElementFoundEventHandler> elementFounder, string rootElementName)
		{
			int depth = reader.Depth;

			reader.Read();
			while (true)
			{
				if (elementFounder.ContainsKey(reader.Name))
				{
					string name = reader.Name;
					int childDepth = reader.Depth;
					elementFounder[name].Invoke();
					// A handler that reads with ReadString stops on its own end tag, or stays on an
					// empty element: step past it, or the loop would call the handler again.
					if ((reader.NodeType == XmlNodeType.EndElement || reader.IsEmptyElement) && reader.Depth == childDepth && reader.Name == name)
					{
						reader.Read();
					}
				}
				else
				{
					Mivolix.Core.SerializationUtility.SkipElement(reader);
				}

				if (!reader.EOF)
				{
					if (depth != reader.Depth
						|| reader.NodeType != XmlNodeType.EndElement
						|| !reader.Name.Equals(rootElementName))
					{
						continue;
					}
					reader.ReadEndElement();
				}
				break;
			}
		}
	}
}
