/*
 * Tests MailActionImpl in SMTP mode. ReceiveOneMail plays a one-shot SMTP server on loopback: it
 * accepts one connection, answers every command with success and collects the DATA lines. The
 * collected text is then parsed with MimeKit to check sender, recipient, body and attachments. A
 * second test answers the size-limit question box No through a Windows Forms timer. A third saves
 * the settings and has the mail ActionFactory recreate them by type id.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Mivolix.Action;
using Mivolix.Mail;
using Xunit;

namespace Suite.Tests
{
    // The mail view (009) hands the scans to MailActionImpl; with an SMTP account it sends them
    // itself, after asking before a batch over the size limit.
    public class MailActionTests : IDisposable
    {
        /// <summary>
        /// The factory must report exactly this id; Create is called with it.
        /// </summary>
        static readonly Guid MailTypeId = new Guid("317607E5-ACE0-4ae9-BEEB-9E92354FE17E");
        readonly string dir = Path.Combine(Path.GetTempPath(), "MailActionTests-" + Guid.NewGuid().ToString("N"));

        public MailActionTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The bytes count 0, 1, 2 and so on, wrapping at 256, so an attachment can be compared
        /// byte for byte with its file.
        /// </summary>
        string Scan(string name, int size)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
            return path;
        }

        // A one-message SMTP server on 127.0.0.1; the task ends with the message data.
        static Task<string> ReceiveOneMail(TcpListener listener)
        {
            // The server runs on a pool thread because DoAction blocks the test thread until the
            // send is done.
            return Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.ASCII))
                using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                {
                    var data = new StringBuilder();
                    // The greeting comes first; an SMTP client waits for 220 before sending
                    // anything.
                    writer.WriteLine("220 localhost");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Only the first word of each line matters; every command other than DATA
                        // and QUIT simply gets 250.
                        string verb = line.Split(' ')[0].ToUpperInvariant();
                        if (verb == "DATA")
                        {
                            writer.WriteLine("354 go on");
                            // Message lines are collected until a line holding only ".", the SMTP
                            // end-of-data marker; each gets its CRLF back.
                            while ((line = reader.ReadLine()) != ".")
                            {
                                data.Append(line).Append("\r\n");
                            }
                            writer.WriteLine("250 queued");
                        }
                        else if (verb == "QUIT")
                        {
                            writer.WriteLine("221 bye");
                            break;
                        }
                        else
                        {
                            writer.WriteLine("250 ok");
                        }
                    }
                    // Only the DATA text is returned: the message headers and body, which MimeKit
                    // parses as one message.
                    return data.ToString();
                }
            });
        }

        [Fact]
        public void SendsTheScansAsAttachmentsBySmtp()
        {
            // Port 0 lets the system choose a free port, read back from LocalEndpoint for the
            // account setting.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var received = ReceiveOneMail(listener);
                var action = new MailActionImpl
                {
                    Setting = new MailAccountSetting
                    {
                        Mode = MailMode.SMTP,
                        SmtpServer = "127.0.0.1",
                        SmtpPort = ((IPEndPoint)listener.LocalEndpoint).Port,
                        FromAddress = "scanner@example.com",
                    },
                    Subject = "Scans",
                    Body = "Two pages\\nattached",
                };
                action.AddRecipient(new ContactInfo { MailAddress = "office@example.com" });
                action.AddFile(new ScannedFile { FileName = Scan("page1.jpg", 3000) });
                action.AddFile(new ScannedFile { FileName = Scan("page2.pdf", 5000) });
                action.DoAction();

                // The thirty-second wait stops a stuck exchange from hanging the run.
                Assert.True(received.Wait(30000));
                var message = MimeKit.MimeMessage.Load(new MemoryStream(Encoding.ASCII.GetBytes(received.Result)));
                Assert.Equal("Scans", message.Subject);
                Assert.Equal("office@example.com", message.To.Mailboxes.Single().Address);
                Assert.Equal("scanner@example.com", message.From.Mailboxes.Single().Address);
                // The literal backslash-n from the body arrives as a real line break.
                Assert.Equal("Two pages" + Environment.NewLine + "attached", message.TextBody.TrimEnd());
                var attachments = message.Attachments.OfType<MimeKit.MimePart>().ToList();
                Assert.Equal(new[] { "page1.jpg", "page2.pdf" }, attachments.Select(a => a.FileName));
                var content = new MemoryStream();
                attachments[1].Content.DecodeTo(content);
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "page2.pdf")), content.ToArray());
            }
            finally
            {
                listener.Stop();
            }
        }

        // The question box is answered No, as by the user: nothing is sent and the send error is
        // shown.
        [Fact]
        public void ABatchOverTheSizeLimitIsRefusedWhenTheUserSaysNo()
        {
            // Two 3000-byte scans exceed MaxTotalFileSize, so DoAction asks before sending; port 1
            // stays unused because the answer is No.
            var action = new MailActionImpl
            {
                Setting = new MailAccountSetting { Mode = MailMode.SMTP, SmtpServer = "127.0.0.1", SmtpPort = 1, FromAddress = "scanner@example.com" },
                Body = "",
                MaxTotalFileSize = 4,
            };
            action.AddRecipient(new ContactInfo { MailAddress = "office@example.com" });
            action.AddFile(new ScannedFile { FileName = Scan("page1.jpg", 3000) });
            action.AddFile(new ScannedFile { FileName = Scan("page2.jpg", 3000) });

            string caption = null;
            // A Windows Forms timer ticks through the message loop that the modal question box
            // runs, so it fires while DoAction is blocked showing the box.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms)
                {
                    if (form.Modal)
                    {
                        caption = form.Text;
                        timer.Stop();
                        // Setting DialogResult closes the modal form with that answer; the timer
                        // is stopped first so it cannot answer again.
                        form.DialogResult = System.Windows.Forms.DialogResult.No;
                        return;
                    }
                }
            };
            timer.Start();
            var ex = Assert.Throws<ActionException>(() => action.DoAction());
            timer.Dispose();

            Assert.Equal("Question", caption);
            Assert.Equal("The e-mail could not be sent.", ex.Message);
            // No inner exception shows that the refusal came from the answer, not from a failed
            // SMTP connection.
            Assert.Null(ex.InnerException);
        }

        [Fact]
        public void SavedSettingsAreCreatedAgainByTheFactory()
        {
            var action = new MailActionImpl
            {
                Name = "Mail",
                Subject = "Scans",
                Body = "See the attachments\\n",
                MaxTotalFileSize = 2000,
                UseFileSizeLimitation = false,
                UseManualSending = true,
            };
            action.AddRecipient(new ContactInfo { MailAddress = "office@example.com" });
            string config = Path.Combine(dir, "mail.config");
            action.Save(config);

            var factory = new Mivolix.Action.Mail.ActionFactory();
            Assert.Equal(new[] { MailTypeId }, factory.GetSupportedTypeId());
            var again = (MailActionImpl)factory.Create(MailTypeId, config);
            Assert.Equal(MailTypeId, again.TypeId);
            Assert.Equal(action.Id, again.Id);
            Assert.Equal("Mail", again.Name);
            Assert.Equal("Scans", again.Subject);
            // The saved body keeps its literal backslash-n; only the sent message showed it as a
            // line break.
            Assert.Equal("See the attachments\\n", again.Body);
            Assert.Equal(2000, again.MaxTotalFileSize);
            Assert.False(again.UseFileSizeLimitation);
            Assert.True(again.UseManualSending);
            // The recipient comes back, but not its fields: ContactInfo's element names are hidden
            // strings whose read and write forms differ (README).
            Assert.Single(again.GetRecipients());
        }
    }
}
