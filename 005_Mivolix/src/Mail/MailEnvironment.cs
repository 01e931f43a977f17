using System;
using System.IO;

namespace Mivolix.Mail
{
	public static class MailEnvironment
	{
		/// <summary>
		/// Each read creates the MIVOLIX\MivolixScan\ScanAction folder chain under the roaming
		/// AppData folder if it is missing, and returns mail.xml inside it.
		/// </summary>
		public static string AccountFile
		{
			get
			{
				string path;

				path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				var companyFolder = Path.Combine(path, "MIVOLIX");
				Directory.CreateDirectory(companyFolder);
				var mivolixScanFolder = Path.Combine(companyFolder, "MivolixScan");
				Directory.CreateDirectory(mivolixScanFolder);
				var scanActionFolder = Path.Combine(mivolixScanFolder, "ScanAction");
				Directory.CreateDirectory(scanActionFolder);
				return Path.Combine(scanActionFolder, "mail.xml");
			}
		}
	}
}
