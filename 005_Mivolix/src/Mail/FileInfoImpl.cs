using System.Xml;
using Mivolix.Action;

namespace Mivolix.Mail
{
	/// <summary>
	/// A file read from a File element of the settings file; the element holds the file's path.
	/// </summary>
	internal class FileInfoImpl : IFileInfo
	{
		public FileInfoImpl(string fileName)
		{
			FileName = fileName;
		}

		public string FileName { get; private set; }

		public object GetProperty(string name)
		{
			return null;
		}

		public static IFileInfo ParseXml(XmlReader reader)
		{
			return new FileInfoImpl(reader.ReadElementContentAsString());
		}
	}
}
