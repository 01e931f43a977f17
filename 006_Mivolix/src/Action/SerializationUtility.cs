/*
 * Helpers for hand-written XML: WriteBooleanElement writes one element holding a boolean.
 * ParseTree walks the children of the element the reader stands on, calls the handler registered
 * for each child's name and skips every other child. Handlers match the delegate type and always
 * receive index 0.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Mivolix.Action
{
    /// <summary>
    /// 要素が見つかった時に呼ばれるイベントハンドラです。
    /// </summary>
    /// <param name="reader">要素の開始タグにある XmlReader</param>
    /// <param name="index">未使用 (0)</param>
    internal delegate void XmlElementFoundEventHandler(XmlReader reader, int index);

    /// <summary>
    /// シリアライズ処理用のクラスです。
    /// </summary>
    internal static class SerializationUtility
    {
        /// <summary>
        /// bool 型の要素名と値を書き込みます。
        /// </summary>
        /// <param name="writer">XML ファイル</param>
        /// <param name="strName">書き込む要素名</param>
        /// <param name="value">書き込む値</param>
        public static void WriteBooleanElement(XmlWriter writer, string strName, bool value)
        {
            writer.WriteStartElement(strName);
            // WriteValue(bool) writes the XML Schema forms "true" or "false".
            writer.WriteValue(value);
            writer.WriteEndElement();
        }

        /// <summary>
        /// XmlReader インスタンスに要素の読み込みをスキップさせます。
        /// </summary>
        public static void SkipElement(XmlReader reader)
        {
            reader.Skip();
        }

        /// <summary>
        /// 指定した XmlReader インスタンスを使用し、対応するイベントハンドラを起動します。
        /// </summary>
        /// <param name="elements">イベント情報を格納するコレクション</param>
        /// <param name="closingElement">閉じタグ</param>
        public static void ParseTree(XmlReader reader, Dictionary<string, XmlElementFoundEventHandler> elements, string closingElement)
        {
            // The depth of the parent's start tag is captured here so the loop can recognise the
            // parent's matching end tag, which has the same depth.
            int rootDepth = reader.Depth;

            reader.Read();
            while (true)
            {
                // Text and whitespace nodes have an empty Name, so unless "" is a key they fall
                // through to SkipElement.
                if (elements.ContainsKey(reader.Name))
                {
                    string name = reader.Name;
                    int depth = reader.Depth;
                    elements[name](reader, 0);
                    // ReadString で読むハンドラは自身の閉じタグ (空要素なら開始タグ) で止まるので、
                    // ここで読み進めないと同じハンドラが再び呼ばれる
                    if ((XmlNodeType.EndElement == reader.NodeType || reader.IsEmptyElement) && depth == reader.Depth && reader.Name.Equals(name))
                    {
                        reader.Read();
                    }
                }
                else
                {
                    // Skip moves past an element's whole subtree, or just one node for
                    // non-elements.
                    SkipElement(reader);
                }

                // For example, with the reader on Root in <Root><A>1</A><B/></Root>, the loop
                // handles or skips A and B and stops on </Root> at the starting depth.
                if (!reader.EOF && (rootDepth != reader.Depth || XmlNodeType.EndElement != reader.NodeType || !reader.Name.Equals(closingElement)))
                {
                    continue;
                }
                else
                {
                    if (!reader.EOF)
                    {
                        // ReadEndElement consumes the parent's closing tag, so the caller resumes
                        // at the node after the tree.
                        reader.ReadEndElement();
                    }
                    break;
                }
            }
        }
    }
}
