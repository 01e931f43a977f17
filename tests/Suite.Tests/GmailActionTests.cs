/*
 * Tests GmailActionImpl without reaching Google. The send test puts a GmailService aimed at a
 * local HTTP server into the action and adds two scan files. It then turns the captured request's
 * base64url "raw" field back into a MIME message and checks the addresses, subject, attachments
 * and the updated recipient history. The settings test writes the action with Save and reads it
 * back with a plain XmlSerializer. Each test gets its own temporary directory, made in the
 * constructor and deleted recursively in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Google.Apis.Gmail.v1;
using Google.Apis.Services;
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
        /// <summary>
        /// The Guid suffix keeps test runs from sharing a directory; xUnit builds a new instance
        /// per test, so each test starts with an empty one.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "GmailActionTests-" + Guid.NewGuid().ToString("N"));

        public GmailActionTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // Sign-in cannot run here (its OAuth client is a hidden resource), so the action gets the
        // Gmail service that LoginAsync would make, pointed at a server on 127.0.0.1 instead of
        // Google's.
        [Fact]
        public void SendsOneMimeMessageWithBothScansAndKeepsTheLastTenRecipients()
        {
            // The handler ignores the request and always answers 200 with a small JSON body
            // carrying a message id, which is enough for the send call to succeed.
            using (var server = new LocalHttpServer(request => Tuple.Create(200, "{\"id\":\"18c0\"}")))
            {
                // To has two addresses with a trailing separator and Cc ends in a newline; the
                // assertions expect clean single mailboxes. History starts with nine entries, old0
                // to old8.
                var action = new GmailActionImpl
                {
                    Username = "scanner@example.com",
                    Address_To = "a@example.com; b@example.com;",
                    Address_Cc = "c@example.com\n",
                    Subject = "Scans",
                    Body = "Two pages",
                    History = Enumerable.Range(0, 9).Select(i => "old" + i + "@example.com").ToList(),
                };
                // Reflection sets the private gmailService field, so renaming that field breaks
                // this test at run time.
                typeof(GmailActionImpl).GetField("gmailService", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(action, new GmailService(new BaseClientService.Initializer { ApplicationName = "test", BaseUri = server.BaseUri }));
                File.WriteAllText(Path.Combine(dir, "page1.jpg"), "first page");
                File.WriteAllText(Path.Combine(dir, "page2.pdf"), "second page");
                action.AddFile(new ScannedFile { FileName = Path.Combine(dir, "page1.jpg") });
                action.AddFile(new ScannedFile { FileName = Path.Combine(dir, "page2.pdf") });
                action.DoAction();

                // Single fails if DoAction made more or fewer than one HTTP request.
                var sent = server.Requests.Single();
                Assert.Equal("POST", sent.Method);
                Assert.Equal("/gmail/v1/users/me/messages/send", sent.Path);
                Stream body = new MemoryStream(sent.Body);
                // The client library may gzip the request body, so it is inflated only when the
                // header says so.
                if (sent.Headers["Content-Encoding"] == "gzip")
                {
                    body = new System.IO.Compression.GZipStream(body, System.IO.Compression.CompressionMode.Decompress);
                }
                string raw = (string)JObject.Parse(new StreamReader(body).ReadToEnd())["raw"];
                // Gmail's raw field is base64url: '-' and '_' go back to '+' and '/', then '='
                // pads to a multiple of four; a length of 10 gets (4 - 2) % 4 = 2 pad characters,
                // a length of 12 gets none.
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

                // Nine old entries plus three new ones make twelve; with the cap of ten the two
                // oldest (old0, old1) drop, and the new addresses follow in the order c, b, a.
                Assert.Equal(Enumerable.Range(2, 7).Select(i => "old" + i + "@example.com")
                    .Concat(new[] { "c@example.com", "b@example.com", "a@example.com" }), action.History);
                // Not kept (IsSaveSetting is off): the fields are cleared once sent.
                Assert.Equal("", action.Address_To);
                Assert.Equal("", action.Subject);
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
            // The address must not appear as plain text in the written file, yet deserialization
            // below still returns it, so the stored form is one the XmlSerializer reads back
            // unchanged.
            Assert.DoesNotContain("a@example.com", File.ReadAllText(config));

            GmailActionImpl again;
            using (var reader = new StreamReader(config))
            {
                again = (GmailActionImpl)new XmlSerializer(typeof(GmailActionImpl)).Deserialize(reader);
            }
            Assert.Equal(action.Id, again.Id);
            Assert.Equal("Gmail", again.Name);
            Assert.Equal("a@example.com", again.Address_To);
            // Fields never set come back as empty strings, not null.
            Assert.Equal("", again.Address_Cc);
            Assert.Equal("d@example.com", again.Address_Bcc);
            Assert.Equal("Scans", again.Subject);
            Assert.Equal("", again.Body);
            Assert.True(again.IsSaveSetting);
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, again.History);
        }
    }
}
