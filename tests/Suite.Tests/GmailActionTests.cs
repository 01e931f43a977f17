using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Google.Apis.Gmail.v1;
using Google.Apis.Services;
using Mivolix.Action;
using Mivolix.DocumentCapture.Action;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Suite.Tests
{
    // The Gmail setting control (009) keeps a GmailActionImpl; the transfer adds the scans and runs
    // DoAction, which builds one MIME message, sends it through the Gmail API, remembers the
    // recipients and saves gmail.config.
    public class GmailActionTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "GmailActionTests-" + Guid.NewGuid().ToString("N"));

        class ScannedFile : IFileInfo
        {
            public string FileName { get; set; }
            public object GetProperty(string name) { return null; }
        }

        public GmailActionTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Sign-in cannot run here (its OAuth client is a hidden resource), so the action gets the
        // Gmail service that LoginAsync would make, pointed at a server on 127.0.0.1 instead of
        // Google's.
        [Fact]
        public void SendsOneMimeMessageWithBothScansAndKeepsTheLastTenRecipients()
        {
            string prefix = "http://127.0.0.1:" + FreePort() + "/";
            var server = new HttpListener();
            server.Prefixes.Add(prefix);
            server.Start();
            try
            {
                var request = Task.Run(() =>
                {
                    var context = server.GetContext();
                    string path = context.Request.Url.AbsolutePath;
                    Stream input = context.Request.InputStream;
                    if (context.Request.Headers["Content-Encoding"] == "gzip")
                    {
                        input = new System.IO.Compression.GZipStream(input, System.IO.Compression.CompressionMode.Decompress);
                    }
                    string body = new StreamReader(input).ReadToEnd();
                    byte[] answer = Encoding.UTF8.GetBytes("{\"id\":\"18c0\"}");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                    return context.Request.HttpMethod + " " + path + " " + body;
                });

                var action = new GmailActionImpl
                {
                    Username = "scanner@example.com",
                    Address_To = "a@example.com; b@example.com;",
                    Address_Cc = "c@example.com\n",
                    Subject = "Scans",
                    Body = "Two pages",
                    History = Enumerable.Range(0, 9).Select(i => "old" + i + "@example.com").ToList(),
                };
                typeof(GmailActionImpl).GetField("gmailService", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(action, new GmailService(new BaseClientService.Initializer { ApplicationName = "test", BaseUri = prefix }));
                File.WriteAllText(Path.Combine(dir, "page1.jpg"), "first page");
                File.WriteAllText(Path.Combine(dir, "page2.pdf"), "second page");
                action.AddFile(new ScannedFile { FileName = Path.Combine(dir, "page1.jpg") });
                action.AddFile(new ScannedFile { FileName = Path.Combine(dir, "page2.pdf") });
                action.DoAction();

                Assert.True(request.Wait(30000));
                string[] sent = request.Result.Split(new[] { ' ' }, 3);
                Assert.Equal("POST", sent[0]);
                Assert.Equal("/gmail/v1/users/me/messages/send", sent[1]);
                string raw = (string)JObject.Parse(sent[2])["raw"];
                raw = raw.Replace('-', '+').Replace('_', '/');
                raw = raw.PadRight(raw.Length + (4 - raw.Length % 4) % 4, '=');
                var message = MimeKit.MimeMessage.Load(new MemoryStream(Convert.FromBase64String(raw)));
                Assert.Equal("scanner@example.com", message.From.Mailboxes.Single().Address);
                Assert.Equal(new[] { "a@example.com", "b@example.com" }, message.To.Mailboxes.Select(m => m.Address));
                Assert.Equal("c@example.com", message.Cc.Mailboxes.Single().Address);
                Assert.Equal("Scans", message.Subject);
                var attachments = message.Attachments.OfType<MimeKit.MimePart>().ToList();
                Assert.Equal(new[] { "page1.jpg", "page2.pdf" }, attachments.Select(a => a.FileName));
                var content = new MemoryStream();
                attachments[1].Content.DecodeTo(content);
                Assert.Equal("second page", Encoding.UTF8.GetString(content.ToArray()));

                Assert.Equal(Enumerable.Range(2, 7).Select(i => "old" + i + "@example.com")
                    .Concat(new[] { "c@example.com", "b@example.com", "a@example.com" }), action.History);
                // Not kept (IsSaveSetting is off): the fields are cleared once sent.
                Assert.Equal("", action.Address_To);
                Assert.Equal("", action.Subject);
            }
            finally
            {
                server.Close();
            }
        }

        // The Gmail view reads gmail.config back with the XmlSerializer; the body was never set.
        [Fact]
        public void SavedSettingsAreReadBack()
        {
            var action = new GmailActionImpl
            {
                Name = "Gmail",
                Address_To = "a@example.com",
                Address_Bcc = "d@example.com",
                Subject = "Scans",
                IsSaveSetting = true,
                History = new List<string> { "a@example.com", "b@example.com" },
            };
            string config = Path.Combine(dir, "gmail.config");
            action.Save(config);
            Assert.DoesNotContain("a@example.com", File.ReadAllText(config));

            GmailActionImpl again;
            using (var reader = new StreamReader(config))
            {
                again = (GmailActionImpl)new XmlSerializer(typeof(GmailActionImpl)).Deserialize(reader);
            }
            Assert.Equal(action.Id, again.Id);
            Assert.Equal("Gmail", again.Name);
            Assert.Equal("a@example.com", again.Address_To);
            Assert.Equal("", again.Address_Cc);
            Assert.Equal("d@example.com", again.Address_Bcc);
            Assert.Equal("Scans", again.Subject);
            Assert.Equal("", again.Body);
            Assert.True(again.IsSaveSetting);
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, again.History);
        }
    }
}
