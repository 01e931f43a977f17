/*
 * Sends one mail over SMTP with System.Net.Mail, using the base class's sender, recipients, body
 * and attachment paths. GetEncoding picks an encoding from the UI language. When it returns one,
 * the subject and a plain-text alternate view use that encoding; otherwise the body is set as is.
 * Attachment file names are always written as encoded words.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;

namespace Mivolix.Mail
{
	internal class SmtpMailAction : MailActionBase
	{
		/// <summary>
		/// Port 25 is only the default; SendWithSMTP overwrites it from the account setting.
		/// </summary>
		public SmtpMailAction()
		{
			Port = 25;
		}

		public bool UseSSL
		{
			get;
			set;
		}

		public string ServerAddress
		{
			get;
			set;
		}

		public string UserName
		{
			get;
			set;
		}

		public string Password
		{
			get;
			set;
		}

		public int Port
		{
			get;
			set;
		}

		/// <summary>
		/// The Japanese, Korean and Chinese two-letter language names each map to a fixed code
		/// page, and then the Windows names CHS and CHT are tried. Every other culture gets null,
		/// and Send then takes its plain-body path.
		/// </summary>
		private Encoding GetEncoding()
		{
			var uiCulture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			if (String.Compare(uiCulture, "ja", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return Encoding.GetEncoding(50220);
			}
			if (String.Compare(uiCulture, "ko", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return Encoding.GetEncoding(949);
			}
			if (String.Compare(uiCulture, "zh", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return Encoding.GetEncoding(936);
			}
			var uiWindowsCulture = CultureInfo.CurrentUICulture.ThreeLetterWindowsLanguageName;
			if (String.Compare(uiWindowsCulture, "CHS", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return Encoding.GetEncoding(936);
			}

			if (String.Compare(uiWindowsCulture, "CHT", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return Encoding.GetEncoding(950);
			}

			return null;
		}

		private string EncodeToBase64(string value, Encoding encoding)
		{
			var encodedString = Convert.ToBase64String(encoding.GetBytes(value));
			return string.Format(CultureInfo.InvariantCulture, "=?{0}?B?{1}?=", encoding.BodyName, encodedString);
		}

		public override void Send()
		{
			SmtpClient client = new SmtpClient(this.ServerAddress, Port);
			// Credentials are set only when both the user name and the password are non-empty.
			if (!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password))
			{
				client.Credentials = new NetworkCredential(UserName, Password);
			}


			var encoding = GetEncoding();
			client.EnableSsl = UseSSL;

			using (var mail = new MailMessage())
			{
				mail.Subject = Subject;
				if (encoding != null)
				{
					mail.Subject = Subject;
					mail.SubjectEncoding = encoding;
				}

				mail.From = new MailAddress(Sender);
				foreach (var to in ToAddresses)
				{
					mail.To.Add(new MailAddress(to));
				}

				if (encoding != null)
				{
					this.SetAlternateViewUtf8(encoding, mail);
				}
				else
				{
					mail.Body = Body;
				}

				// The streams are kept so that the finally block closes every one that was opened,
				// even when opening a later file or the send throws.
				List<FileStream> list = new List<FileStream>();
				try
				{
					foreach (var file in Attachments)
					{
						FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read);
						list.Add(stream);

						var attachment = new Attachment(stream, new ContentType(MediaTypeNames.Application.Octet));
						attachment.ContentDisposition.FileName = EncodeToISO2202JP(Path.GetFileName(file), encoding);
						mail.Attachments.Add(attachment);
					}
					client.Send(mail);
				}
				finally
				{
					foreach (var stream in list)
					{
						stream.Close();
					}
				}
			}
		}

		/// <summary>
		/// Produces =?charset?B?base64?= from the given encoding, or from UTF-8 when GetEncoding
		/// returned null.
		/// </summary>
		private static string EncodeToISO2202JP(string value, Encoding encoding)
		{
			if (encoding == null)
			{
				encoding = Encoding.UTF8;
			}
			var encodedString = Convert.ToBase64String(encoding.GetBytes(value));
			encodedString = string.Format("=?{0}?B?{1}?=", encoding.BodyName, encodedString);
			return encodedString;
		}

		/// <summary>
		/// Doubles a period at the start of each line; the added leading CRLF lets the first line
		/// match as well, and Substring then drops one character. For .a this gives \r\n.a, then
		/// \r\n..a, then \n..a. The view is marked for seven-bit transfer encoding.
		/// </summary>
		private void SetAlternateViewUtf8(Encoding encoding, MailMessage mail)
		{
			// must add line feed
			string body = this.Body;
			body = "\r\n" + body;
			body = body.Replace("\r\n.", "\r\n..");
			body = body.Substring(1, body.Length - 1);

			AlternateView mailView = AlternateView.CreateAlternateViewFromString(body, encoding, "text/plain");
			mailView.TransferEncoding = TransferEncoding.SevenBit;
			mail.AlternateViews.Add(mailView);
		}
	}
}
