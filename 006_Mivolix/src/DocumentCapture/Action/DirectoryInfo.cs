/*
 * Holds a name and an ID. The parameterless constructor sets both to empty strings rather than
 * null, while the other constructor stores the given values unchanged.
 */
using Mivolix.Action.Googledrive;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Mivolix.DocumentCapture.Action
{
    /// <summary>
    /// 名称を保持します。
    /// </summary>
    public class DirectoryInfo
    {
        public DirectoryInfo(string title, string dirId)
        {
            Name = title;
            Id = dirId;
        }

        public DirectoryInfo()
        {
            Name = Id = string.Empty;
        }

        /// <summary>
        /// Google ドライブ上のディレクトリ名を取得または指定します。
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Google ドライブ上のディレクトリの ID を取得または指定します。
        /// </summary>
        public string Id { get; set; }
    }
}
