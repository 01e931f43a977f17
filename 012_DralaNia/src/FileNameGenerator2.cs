/*
 * Extends the ScanManager name generator so that FileNamingScheme2 schemes keep their type when
 * cloned and are rendered against the image file currently held in ImageFile.
 */
namespace DralaNia
{
	using Mivolix.Imaging.IO;

	using ScanManager;


	public class FileNameGenerator2 : ScanManager.FileNameGenerator
	{
		public FileNameGenerator2()
		{
		}

		protected override FileNamingScheme CloneFileNamingScheme(FileNamingScheme scheme)
		{
			if (scheme is FileNamingScheme2)
			{
				// scheme has the static type FileNamingScheme, so this calls the FileNamingScheme2
				// constructor that takes the base type.
				return new FileNamingScheme2(scheme);
			}
			else
			{
				return base.CloneFileNamingScheme(scheme);
			}
		}

		/// <summary>
		/// If this is null, every keyword item of a FileNamingScheme2 renders as empty text,
		/// because the failing property read is caught there.
		/// </summary>
		public IImageFile ImageFile { get; set; }
		protected override string NamingSchemeString(FileNamingScheme namingScheme)
		{
			if (namingScheme is FileNamingScheme2 name2)
			{
				return name2.ToString(this.ImageFile);
			}
			return namingScheme.ToString();
		}
	}
}
