/*
 * Runs a configured mail send. DoAction loads the account setting if none is set and checks the
 * total attachment size against a kilobyte limit with a Yes/No prompt; SendNormally then picks a
 * route. One route is a direct send chosen by Setting.Mode through CallSender: SMTP via
 * SmtpMailAction, or the simple or extended MAPI client. The other is the helper
 * Mivolix.Mail32.exe, which reads an INI-style parameter file written by CreateParameterFile, and
 * each route serves as the other's fallback. Recipients persist across sends, while the file list
 * is emptied after every DoAction.
 */
using Mivolix.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Mivolix.Action;
using System.Diagnostics;
using System.Drawing;
using Properties = MailAction.Properties;

namespace Mivolix.Mail
{
	[XmlRoot("MailAction")]
	public class MailActionImpl : IAction, IXmlSerializable
	{
		/// <summary>
		/// Attachments for the next send only; DoAction replaces this list in its finally block
		/// whether the send worked or not.
		/// </summary>
		private List<IFileInfo> _files = new List<IFileInfo>();
		private List<ContactInfo> _recipients = new List<ContactInfo>();
		/// <summary>
		/// Path of the helper's parameter file, set by CreateParameterFile and deleted by
		/// PrepareSend after the helper exits.
		/// </summary>
		private string _parameterFile;

		[DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString", SetLastError = true)]
		private static extern int WritePrivateProfileString(string section, string key, string value, string fileName);

		/// <summary>
		/// MaxTotalFileSize is compared in kilobytes by CheckLimitation, so the default allows 5000
		/// KB.
		/// </summary>
		public MailActionImpl()
		{
			Id = Guid.NewGuid();
			UseFileSizeLimitation = true;
			MaxTotalFileSize = 5000;
		}

		public MailAccountSetting Setting { get; set; }

		public string Subject { get; set; }

		public string Body { get; set; }

		public int MaxTotalFileSize { get; set; }

		public bool UseFileSizeLimitation { get; set; }

		public bool DoNotGenerateException { get; set; }

		/// <summary>
		/// Returns true only when the mode is MAPI or extended MAPI, the OS is 64-bit, and the mail
		/// program name resolves to a non-empty path under the WOW6432Node App Paths key. It reads
		/// the account file afresh rather than Setting, so the MAPI mode that SendNormally forces
		/// on Setting for manual sending does not affect this test.
		/// </summary>
		public bool Is64bitMapiMailer()
		{
			string ProgIdMail = null;
			var setting = LoadAccountSetting() ?? new MailAccountSetting();

			if (setting.Mode == MailMode.SMTP)
			{
				return false;
			}

			if (!Environment.Is64BitOperatingSystem)
			{
				return false;
			}

			// The default value of Software\Clients\Mail names the mail client; the current user's
			// entry is tried first, then the machine-wide one.
			if (setting.Mode == MailMode.MAPI)
			{
				using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Clients\Mail"))
				{
					if (key != null)
					{
						ProgIdMail = (string)key.GetValue(string.Empty);
						key.Close();
					}
				}

				if (String.IsNullOrEmpty(ProgIdMail))
				{
					using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Clients\Mail"))
					{
						if (key != null)
						{
							ProgIdMail = (string)key.GetValue(string.Empty);
						}
					}
				}
			}
			else if (setting.Mode == MailMode.EXTENDED_MAPI)
			{
				ProgIdMail = "Microsoft Outlook";
			}

			// NONE mode or no registered client leaves the name empty, so the result is false.
			if (String.IsNullOrEmpty(ProgIdMail))
			{
				return false;
			}

			var keyPath = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths\" + ProgIdMail;

			using (var keyExeName = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath))
			{
				if (keyExeName == null)
				{
					return false;
				}

				// The Path value is preferred and the key's default value is the fallback; either
				// may hold environment variables, which are expanded below.
				var path = (string)keyExeName.GetValue("Path");
				if (string.IsNullOrEmpty(path))
				{
					path = (string)keyExeName.GetValue(string.Empty);
				}

				if (string.IsNullOrEmpty(path))
				{
					return false;
				}

				path = Environment.ExpandEnvironmentVariables(path);
				if (path.Contains(@"SOFTWARE\Clients\Mail"))
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Writes the file the helper exe reads, one key at a time through
		/// WritePrivateProfileString, into a fixed subfolder of the temp path that is created
		/// first. Setting must be non-null. Recipients and attachments get numbered keys in the
		/// EMAIL section: two recipients become TO_0 and TO_1, and three files become ATTACHMENT_0
		/// to ATTACHMENT_2.
		/// </summary>
		private void CreateParameterFile()
		{
			string folder = Path.Combine(Path.GetTempPath(), "epsonscan");

			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}

			_parameterFile = Path.Combine(Path.GetTempPath(), "epsonscan\\mail.param");

			if (Setting.Mode == MailMode.MAPI)
			{
				WritePrivateProfileString("MAIL", "MODE", "MAPI", _parameterFile);
			}
			else if (Setting.Mode == MailMode.EXTENDED_MAPI)
			{
				WritePrivateProfileString("MAIL", "MODE", "EXTENDED_MAPI", _parameterFile);
			}

			if (Setting.UseMapiDialog)
			{
				WritePrivateProfileString("MAIL", "USE_MAPI_DIALOG", "EXTENDED_MAPI", _parameterFile);
			}
			else
			{
				WritePrivateProfileString("MAIL", "USE_MAPI_DIALOG", "MAPI", _parameterFile);
			}
			WritePrivateProfileString("EMAIL", "MAPI_PROFILE_NAME", Setting.MapiProfileName, _parameterFile);
			WritePrivateProfileString("EMAIL", "FROM", Setting.FromAddress, _parameterFile);
			WritePrivateProfileString("EMAIL", "SUBJECT", Subject, _parameterFile);
			WritePrivateProfileString("EMAIL", "CONTENTS", Body, _parameterFile);

			int i = 0;
			string key;
			string header = "TO_";
			foreach (var to in _recipients)
			{
				key = header + i;
				WritePrivateProfileString("EMAIL", key, to.MailAddress, _parameterFile);
				i++;
			}

			i = 0;
			header = "ATTACHMENT_";
			foreach (var file in _files)
			{
				key = header + i;
				WritePrivateProfileString("EMAIL", key, file.FileName, _parameterFile);
				i++;
			}
		}

		/// <summary>
		/// Returns a copy, so changing the array does not change this action's recipients.
		/// </summary>
		public ContactInfo[] GetRecipients()
		{
			return _recipients.ToArray();
		}

		/// <summary>
		/// Returns null when the account file is missing, so callers fall back to a default
		/// MailAccountSetting. Reading MailEnvironment.AccountFile also creates its folder chain,
		/// and a malformed file makes Deserialize throw.
		/// </summary>
		public static MailAccountSetting LoadAccountSetting()
		{
			if (!File.Exists(MailEnvironment.AccountFile))
			{
				return null;
			}

			using (var reader = new StreamReader(MailEnvironment.AccountFile))
			{
				var serializer = new XmlSerializer(typeof(MailAccountSetting));
				var setting = serializer.Deserialize(reader) as MailAccountSetting;
				return setting;
			}
		}

		public static string[] GetMapiProfileNames()
		{
			return ExtendedMapiClient.EnumProfileNames();
		}

		/// <summary>
		/// Sums the sizes in bytes and divides by 1024 with integer division, so 5,121,024 bytes
		/// gives 5001 and exceeds the default 5000, while 5,120,000 bytes gives 5000 and passes. A
		/// listed file that no longer exists makes FileInfo.Length throw before anything is sent.
		/// Any answer but Yes throws ActionException.
		/// </summary>
		private void CheckLimitation()
		{
			if (UseFileSizeLimitation)
			{
				long totalSize = 0;
				foreach (var file in _files)
				{
					var info = new FileInfo(file.FileName);
					totalSize += info.Length;
				}

				if (totalSize / 1024 > MaxTotalFileSize)
				{
					var caption = Properties.Resources.Caption_Question;

					// The 1x1 form, shown and made topmost, owns the message box so that the
					// question appears in front of other windows.
					using (var form = new Form())
					{
						// don't shown, for topmost
						form.Size = new Size(1, 1);
						form.StartPosition = FormStartPosition.Manual;

						var bounds = SystemInformation.VirtualScreen;
						form.Location = new Point(bounds.Bottom + 10, bounds.Right + 10);
						form.Show();
						form.Focus();
						form.BringToFront();
						form.TopMost = true;

						// No is the default button, so pressing Enter cancels the send.
						if (MessageBox.Show(
							form, 
							String.Format(Properties.Resources.Message_FileSizeLimitationError, MaxTotalFileSize), 
							caption, 
							MessageBoxButtons.YesNo, 
							MessageBoxIcon.Question, 
							MessageBoxDefaultButton.Button2, 
							GetMessageOptions(null)) != DialogResult.Yes)
						{
							form.Close();
							throw new ActionException(Properties.Resources.Message_EmailSendError);
						}

						form.Close();
					}
				}
			}
		}

		/// <summary>
		/// A right-to-left control returns the RTL flags at once; otherwise the flags come from the
		/// current UI culture. CheckLimitation passes null, so there only the culture decides.
		/// </summary>
		private static MessageBoxOptions GetMessageOptions(Control control)
		{
			var options = (MessageBoxOptions)0;
			if (control != null && control.RightToLeft == RightToLeft.Yes)
			{
				return MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
			}

			if (System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
			{
				options |= MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
			}

			return options;
		}

		/// <summary>
		/// NONE, and any mode value not listed, sends nothing and returns normally. Each sender
		/// turns its failures into ActionException.
		/// </summary>
		private void CallSender()
		{
			switch (Setting.Mode)
			{
				case MailMode.NONE:
					// none
					break;
				case MailMode.SMTP:
					SendWithSMTP();
					break;
				case MailMode.EXTENDED_MAPI:
					SendWithExtendedMAPI();
					break;
				case MailMode.MAPI:
					SendWithMapiClient();
					break;
			}
		}

		/// <summary>
		/// Runs Mivolix.Mail32.exe from the executing assembly's folder, with the quoted parameter
		/// file path as its only argument and no window, and blocks until it exits. The file is
		/// deleted before the exit code is checked, so a nonzero exit, which becomes
		/// InvalidOperationException, still removes it.
		/// </summary>
		private void PrepareSend()
		{
			this.CreateParameterFile();

			var p = new Process();
			string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
			path = Path.GetDirectoryName(path);

			p.StartInfo.FileName = Path.Combine(path, "Mivolix.Mail32.exe"); ;
			p.StartInfo.UseShellExecute = false;
			p.StartInfo.Arguments = "\"" + _parameterFile + "\"";
			p.StartInfo.CreateNoWindow = true;
			p.Start();

			p.WaitForExit();
			File.Delete(_parameterFile);

			if (p.ExitCode != 0)
			{
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Manual sending forces simple MAPI with its dialog on Setting, and that change stays on
		/// this object for later sends. When Is64bitMapiMailer holds, the helper goes first and a
		/// nonzero exit falls back to the direct sender. Otherwise the direct sender goes first, an
		/// ActionException from it tries the helper, and any helper failure is wrapped in
		/// ActionException.
		/// </summary>
		private void SendNormally()
		{
			if (UseManualSending)
			{
				Setting.Mode = MailMode.MAPI;
				Setting.UseMapiDialog = true;
			}

			// 64bit版Outlookのインストール有無を判定
			if (Is64bitMapiMailer())
			{
				// 32bit版のexeからの送信を試行
				try
				{
					PrepareSend();
				}
				catch (InvalidOperationException)
				{
					// Only a nonzero helper exit lands here; other exceptions from PrepareSend,
					// such as a failure to start the exe, pass up to DoAction.
					this.CallSender();
				}
			}
			else
			{
				try
				{
					this.CallSender();
				}
				catch (ActionException)
				{
					try
					{
						PrepareSend();
					}
					catch (Exception ex)
					{
						throw new ActionException(Properties.Resources.Message_EmailSendError, ex);
					}
				}
			}
		}

		/// <summary>
		/// UseMapiDialog is handed to the client's ShowDialog. For NotSupportedException the inner
		/// exception, when present, becomes the cause; every other exception is wrapped as is.
		/// </summary>
		private void SendWithMapiClient()
		{
			try
			{
				var sender = new SimpleMapiClient();
				sender.ShowDialog = Setting.UseMapiDialog;
				sender.Send(this.PrepareSendParameters());
			}
			catch (NotSupportedException ex)
			{
				var message = Properties.Resources.Message_EmailSendError;
				if (ex.InnerException != null)
				{
					throw new ActionException(message, ex.InnerException);
				}
				throw new ActionException(message, ex);
			}
			catch (Exception ex)
			{
				throw new ActionException(Properties.Resources.Message_EmailSendError, ex);
			}
		}

		/// <summary>
		/// Builds the message shared by both MAPI senders. Each two-character sequence backslash-n
		/// in Body becomes a real line break, so a stored a\nb gives two lines; Body must not be
		/// null.
		/// </summary>
		private MapiMailMessage PrepareSendParameters()
		{
			MapiMailMessage mail = new MapiMailMessage();

			mail.FromAddress = Setting.FromAddress;
			mail.Subject = Subject;
			mail.Contents = Body.Replace("\\n", Environment.NewLine);

			foreach (ContactInfo contact in _recipients)
			{
				mail.AddRecipient(contact.MailAddress);
			}
			foreach (IFileInfo file in _files)
			{
				mail.AddAttachment(file.FileName);
			}

			return mail;
		}

		/// <summary>
		/// Logs on to the profile named in Setting before sending and disposes the client
		/// afterwards. Unlike the simple MAPI path, the NotSupportedException message gets a
		/// trailing line break.
		/// </summary>
		private void SendWithExtendedMAPI()
		{
			try
			{
				using (ExtendedMapiClient ex = new ExtendedMapiClient())
				{
					ex.LogOn(IntPtr.Zero, Setting.MapiProfileName, 0);
					ex.Send(this.PrepareSendParameters());
				}
			}
			catch (NotSupportedException ex)
			{
				var message = Properties.Resources.Message_EmailSendError + Environment.NewLine;
				if (ex.InnerException != null)
				{
					throw new ActionException(message, ex.InnerException);
				}
				throw new ActionException(message, ex);
			}
			catch (Exception ex)
			{
				throw new ActionException(Properties.Resources.Message_EmailSendError, ex);
			}
		}

		/// <summary>
		/// Copies only the addresses into the SMTP action's string list.
		/// </summary>
		private void AddRecipients(MailActionBase action)
		{
			foreach (var contact in _recipients)
			{
				action.AddRecipient(contact.MailAddress);
			}
		}

		private void AddAttachments(MailActionBase action)
		{
			foreach (var file in _files)
			{
				action.AddAttachment(file.FileName);
			}
		}

		/// <summary>
		/// Maps Setting and this action's subject, body, recipients and files onto an
		/// SmtpMailAction. SmtpFailedRecipientException derives from SmtpException, so it is caught
		/// first and kept as the cause itself; other SMTP errors pass on their inner exception when
		/// there is one.
		/// </summary>
		private void SendWithSMTP()
		{
			try
			{
				var action = new SmtpMailAction();
				action.Sender = Setting.FromAddress;
				action.Subject = Subject;
				action.Body = Body.Replace("\\n", Environment.NewLine);
				action.Password = Setting.AuthentificationPassword;
				action.UserName = Setting.AuthentificationUserName;
				action.UseSSL = Setting.EnableSsl;
				action.Port = Setting.SmtpPort;
				action.ServerAddress = Setting.SmtpServer;
				this.AddRecipients(action);
				this.AddAttachments(action);
				action.Send();
			}
			catch (System.Net.Mail.SmtpFailedRecipientException ex)
			{
				throw new ActionException(Properties.Resources.Message_EmailSendError, ex);
			}
			catch (System.Net.Mail.SmtpException ex)
			{
				var message = Properties.Resources.Message_EmailSendError;
				if (ex.InnerException != null)
				{
					throw new ActionException(message, ex.InnerException);
				}
				throw new ActionException(message, ex);
			}
			catch (Exception ex)
			{
				throw new ActionException(Properties.Resources.Message_EmailSendError, ex);
			}
		}

		#region IAction Members

		/// <summary>
		/// Recipients are not checked for duplicates or null, and they stay until ClearRecipients,
		/// across DoAction calls.
		/// </summary>
		public void AddRecipient(ContactInfo ci)
		{
			_recipients.Add(ci);
		}

		public void ClearRecipients()
		{
			_recipients.Clear();
		}

		public Guid Id
		{
			get;
			set;
		}

		/// <summary>
		/// Setting is loaded only when it is null, so a setting assigned beforehand or loaded by an
		/// earlier call is reused. A NotSupportedException from the send ends the call quietly. The
		/// finally block empties the file list even on failure, so files must be added again before
		/// the next call.
		/// </summary>
		public void DoAction()
		{
			if (Setting == null)
			{
				Setting = LoadAccountSetting() ?? new MailAccountSetting();
			}

			try
			{
				CheckLimitation();
			}
			catch (Exception)
			{
				throw;
			}

			try
			{
				SendNormally();
			}
			catch (NotSupportedException)
			{
				return;
			}
			finally
			{
				_files = new List<IFileInfo>();
			}
		}

		public void AddFile(IFileInfo fileInfo)
		{
			_files.Add(fileInfo);
		}

		/// <summary>
		/// Overwrites the file as UTF-8; XmlSerializer calls WriteXml under the MailAction root
		/// element named by the XmlRoot attribute.
		/// </summary>
		public void Save(string fileName)
		{
			using (StreamWriter writer = new StreamWriter(fileName, false, System.Text.Encoding.UTF8))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(MailActionImpl));
				serializer.Serialize(writer, this);
			}
		}

		public Guid TypeId
		{
			// The mail view's and the factory's type id, under which the host finds this action.
			get { return new Guid("317607E5-ACE0-4ae9-BEEB-9E92354FE17E"); }
		}

		public string Name
		{
			get;
			set;
		}

		public bool UseManualSending
		{
			get;
			set;
		}

		public void SetParameter(string name, object value)
		{
			throw new NotImplementedException();
		}

		public bool Cancel()
		{
			throw new NotImplementedException();
		}

		public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;

		#endregion

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Maps each known element name to a handler that reads it, and hands the map to
		/// SerializationUtility.ParseTree with the MailAction element name. Recipients and files
		/// are appended to the current lists rather than replacing them.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			Dictionary<string, XmlElementFoundEventHandler> elementHandlers = new Dictionary<string, XmlElementFoundEventHandler>();
			const int maxRecipients = 1000;
			int count = maxRecipients;
			elementHandlers.Add(Constants.XmlElements.File, () =>
			{
				_files.Add(FileInfoImpl.ParseXml(reader));
			});
			elementHandlers.Add(Constants.XmlElements.Id, () =>
				{
					Id = new Guid(reader.ReadString());
				});
			elementHandlers.Add(Constants.XmlElements.Name, () =>
			{
				Name = reader.ReadString();
			});
			elementHandlers.Add(Constants.XmlElements.Subject, () =>
			{
				Subject = reader.ReadString();
			});
			elementHandlers.Add(Constants.XmlElements.Body, () =>
			{
				Body = reader.ReadString();
			});
			elementHandlers.Add(Constants.XmlElements.MaxTotalFileSize, () =>
			{
				MaxTotalFileSize = int.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
			});
			elementHandlers.Add(Constants.XmlElements.UseFileSizeLimitation, () =>
			{
				UseFileSizeLimitation = SerializationUtility.ReadBoolean(reader);
			});
			elementHandlers.Add(Constants.XmlElements.UseManualSending, () =>
			{
				UseManualSending = SerializationUtility.ReadBoolean(reader);
			});
			elementHandlers.Add(Constants.XmlElements.Recipients, () =>
			{
				// The Count attribute caps how many Recipient children are kept; without a
				// Recipients element the cap stays 1000, and a missing attribute makes int.Parse
				// throw.
				count = int.Parse(reader.GetAttribute(Constants.XmlElements.Count), System.Globalization.CultureInfo.InvariantCulture);
				// Steps into the element, so that its Recipient children come to the handlers.
				reader.Read();
			});
			elementHandlers.Add(Constants.XmlElements.Recipient, () =>
			{
				// Extra recipients are still read, into a discarded object, so that the reader
				// moves past them. With Count="2" and three Recipient elements, count goes to 1,
				// 0, then -1, and the third is dropped.
				count--;
				if (count >= 0)
				{
					ContactInfoImpl ci = new ContactInfoImpl();
					ci.ReadXml(reader);
					AddRecipient(ci);
				}
				else
				{
					var dummy = new ContactInfoImpl();
					dummy.ReadXml(reader);
				}

			});
			SerializationUtility.ParseTree(reader, elementHandlers, Constants.XmlElements.MailAction);
		}

		/// <summary>
		/// Writes the settings and the recipient list but no File elements, so files added through
		/// AddFile are not saved. The Count attribute equals the number of Recipient elements that
		/// follow, which ReadXml uses as its cap.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteElementString(Constants.XmlElements.Id, Id.ToString());
			writer.WriteElementString(Constants.XmlElements.Name, Name);
			writer.WriteElementString(Constants.XmlElements.Id, Id.ToString("D"));
			writer.WriteElementString(Constants.XmlElements.Subject, this.Subject);
			writer.WriteElementString(Constants.XmlElements.Body, this.Body);
			writer.WriteElementString(Constants.XmlElements.MaxTotalFileSize, this.MaxTotalFileSize.ToString(System.Globalization.CultureInfo.InvariantCulture));
			SerializationUtility.WriteBooleanElement(writer, Constants.XmlElements.UseFileSizeLimitation, this.UseFileSizeLimitation);
			SerializationUtility.WriteBooleanElement(writer, Constants.XmlElements.UseManualSending, this.UseManualSending);
			writer.WriteStartElement(Constants.XmlElements.Recipients);
			writer.WriteAttributeString(Constants.XmlElements.Count, _recipients.Count.ToString(System.Globalization.CultureInfo.InvariantCulture));
			foreach (ContactInfo ci in _recipients)
			{
				writer.WriteStartElement(Constants.XmlElements.Recipient);
				ci.WriteXml(writer);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		#endregion
	}
}
