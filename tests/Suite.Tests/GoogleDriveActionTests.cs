using System;
using System.IO;
using Mivolix.Action;
using Mivolix.Action.Googledrive;
using Mivolix.DocumentCapture.Action;
using Xunit;

namespace Suite.Tests
{
    // The Google Drive view (009) creates the action from google.config through the factory; the
    // transfer finds it by TypeId and runs the upload.
    public class GoogleDriveActionTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "GoogleDriveActionTests-" + Guid.NewGuid().ToString("N"));

        public GoogleDriveActionTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SavedSettingsAreCreatedAgainByTheFactoryUnderTheViewsTypeId()
        {
            var action = new GoogleDriveActionImpl { Name = "Google Drive", Folder = @"Scans\2024" };
            string config = Path.Combine(dir, "google.config");
            action.Save(config);

            var again = (GoogleDriveActionImpl)new ActionFactory().Create(ActionFactory.gdActionGuid, config);
            Assert.Equal(@"Scans\2024", again.Folder);
            Assert.Equal("Google Drive", again.Name);
            Assert.Equal(action.Id, again.Id);
            Assert.Equal(ActionFactory.gdActionGuid, again.TypeId);
        }

        // Without a sign-in (the OAuth client is a hidden resource) the upload ends in the upload
        // error.
        [Fact]
        public void AnUploadWithoutSignInFailsWithTheUploadError()
        {
            string scan = Path.Combine(dir, "page1.jpg");
            File.WriteAllText(scan, "scan");
            var action = new GoogleDriveActionImpl();
            action.AddFile(new ScannedFile { FileName = scan });

            var ex = Assert.Throws<ActionException>(() => action.DoAction());
            Assert.StartsWith("The file could not be uploaded to Google Drive.", ex.Message);
            Assert.False(action.IsLoggedIn);
        }
    }
}
