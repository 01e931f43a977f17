// Stand-in for Mivolix.Mail32.exe, the 32-bit helper that the mail action (005) starts with the
// path of its parameter file (INI sections MAIL and EMAIL) to send through a 32-bit MAPI mail
// program. No MAPI mail program exists here: it checks that the file is there and exits with 1,
// which the mail action treats as a failed send.
using System;
using System.IO;

namespace Mivolix.Mail32
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length != 1 || !File.Exists(args[0]))
			{
				Console.Error.WriteLine("usage: Mivolix.Mail32 <parameter file>");
				return 2;
			}
			Console.Error.WriteLine("No MAPI mail program is available.");
			return 1;
		}
	}
}
