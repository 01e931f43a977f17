// Stand-in for the MAPI mail client library that the mail action (005) calls: Simple MAPI
// (MAPI32.dll MAPISendMail, which hands the message to the default mail program) and Extended
// MAPI (Outlook profiles). Neither exists here, so both clients refuse with NotSupportedException,
// which the mail action turns into its send error. MapiMailMessage is the message these clients
// take; it sits here because the clients' Send needs it and the mail action references them.
using System;
using System.Collections.Generic;

namespace Mivolix.Mail
{
	public class MapiMailMessage
	{
		private readonly List<string> _recipients = new List<string>();
		private readonly List<string> _attachments = new List<string>();

		public string FromAddress { get; set; }

		public string Subject { get; set; }

		public string Contents { get; set; }

		public void AddRecipient(string address)
		{
			_recipients.Add(address);
		}

		public void AddAttachment(string fileName)
		{
			_attachments.Add(fileName);
		}
	}

	public class SimpleMapiClient
	{
		public bool ShowDialog { get; set; }

		public void Send(MapiMailMessage message)
		{
			throw new NotSupportedException("Simple MAPI (MAPI32.dll) is not available.");
		}
	}

	public class ExtendedMapiClient : IDisposable
	{
		public void LogOn(IntPtr hwnd, string profileName, int flags)
		{
			throw new NotSupportedException("Extended MAPI is not available.");
		}

		public void Send(MapiMailMessage message)
		{
			throw new NotSupportedException("Extended MAPI is not available.");
		}

		/// <summary>
		/// No MAPI profiles exist here.
		/// </summary>
		public static string[] EnumProfileNames()
		{
			return new string[0];
		}

		public void Dispose()
		{
		}
	}
}
