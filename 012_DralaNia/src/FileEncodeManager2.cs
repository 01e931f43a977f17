/*
 * Subclasses the ScanManager encode manager so that it names files with FileNameGenerator2. It
 * also hands each image file to that generator, so keyword naming items can read that file's
 * properties.
 */
namespace DralaNia
{
	using Mivolix.Imaging.IO;

	using ScanManager;


	public class FileEncodeManager2 : ScanManager.FileEncodeManager
	{
		public FileEncodeManager2() : base()
		{ }

		public FileEncodeManager2(FileNamingScheme customNameScheme) : base(customNameScheme)
		{ }

		protected override FileNameGenerator CreateNewFileNameGenerator()
		{
			return new FileNameGenerator2();
		}

		protected override void SetPagesProperty(FileNameGenerator fgn, IImageFile file)
		{
			if (fgn is FileNameGenerator2 fgn2)
			{
				fgn2.ImageFile = file;
			}
		}
	}
}
