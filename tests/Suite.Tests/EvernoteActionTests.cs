/*
 * Tests EvernoteActionImpl against a shell script registered as the ENScript helper under the App
 * Paths key in HKLM. For listNotebooks the script prints two names. Any other call appends its
 * arguments, each in brackets, as one line of calls.log, and the script then exits with the chosen
 * code. The tests compare that log and the progress events with the calls they expect. Dispose
 * deletes the key and the folder, so each test starts with no helper registered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Mivolix.Action;
using Mivolix.Action.EvernoteConnector;
using Xunit;

namespace Suite.Tests
{
    // The Evernote view (009) makes the action, lists the notebooks for its combo, and the transfer
    // sends the scans through the note app's ENScript helper, found under its App Paths key.
    public class EvernoteActionTests : IDisposable
    {
        const string AppPathsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\ENScript.exe";
        readonly string dir = Path.Combine(Path.GetTempPath(), "EvernoteActionTests-" + Guid.NewGuid().ToString("N"));

        public EvernoteActionTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(AppPathsKey, false);
            Directory.Delete(dir, true);
        }

        // A helper script that lists two notebooks and logs each createNote call; it exits with
        // the given code for createNote.
        string RegisterHelper(int createNoteExitCode)
        {
            string helper = Path.Combine(dir, "ENScript.sh");
            // Brackets around each argument keep spaces in paths visible in the log, for example
            // [createNote][/n][Work][/s][dir/page 1.jpg].
            File.WriteAllText(helper, "#!/bin/sh\n"
                + "if [ \"$1\" = listNotebooks ]; then printf 'Work\\nPrivate\\n'; exit 0; fi\n"
                + "for a in \"$@\"; do printf '[%s]' \"$a\"; done >> '" + dir + "/calls.log'\n"
                + "echo >> '" + dir + "/calls.log'\n"
                + "exit " + createNoteExitCode + "\n");
            // The script has to be executable to run as ENScript, and chmod is waited for before
            // the key points at the script.
            System.Diagnostics.Process.Start("chmod", "+x \"" + helper + "\"").WaitForExit();
            using (var key = Registry.LocalMachine.CreateSubKey(AppPathsKey))
            {
                // The key's default value holds the helper's full path.
                key.SetValue("", helper);
            }
            return helper;
        }

        string Scan(string name)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, name);
            return path;
        }

        [Fact]
        public void SendsEachFileAsANoteIntoTheChosenNotebook()
        {
            RegisterHelper(0);
            var action = new EvernoteActionImpl();
            Assert.True(action.IsActionValid);
            // Notebook names come from the helper's output, one per line and in order.
            Assert.Equal(new[] { "Work", "Private" }, action.GetNotebooks());

            action.NoteBook = "Work";
            var progress = new List<int>();
            action.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
            action.AddFile(new ScannedFile { FileName = Scan("page 1.jpg") });
            action.AddFile(new ScannedFile { FileName = Scan("page 2.pdf") });
            // One createNote call is made per file, in the order the files were added. Progress
            // goes up by 100 divided by the file count, so two files give 50 and then 100.
            action.DoAction();

            Assert.Equal(new[]
            {
                "[createNote][/n][Work][/s][" + dir + "/page 1.jpg]",
                "[createNote][/n][Work][/s][" + dir + "/page 2.pdf]",
            }, File.ReadAllLines(Path.Combine(dir, "calls.log")));
            Assert.Equal(new[] { 50, 100 }, progress);
        }

        [Fact]
        public void AFailedNoteStopsTheSendWithTheUploadError()
        {
            // Every createNote call now exits with code 1.
            RegisterHelper(1);
            var action = new EvernoteActionImpl();
            action.AddFile(new ScannedFile { FileName = Scan("page 1.jpg") });
            action.AddFile(new ScannedFile { FileName = Scan("page 2.jpg") });

            // The first failure throws ActionException with the upload message, and the second
            // file is never sent, so the log keeps a single line.
            var ex = Assert.Throws<ActionException>(() => action.DoAction());
            Assert.Equal("The file could not be sent to Evernote.", ex.Message);
            Assert.Single(File.ReadAllLines(Path.Combine(dir, "calls.log")));
        }

        [Fact]
        public void WithoutTheHelperTheActionIsInvalidAndListingNotebooksFails()
        {
            // Passing false makes this call succeed when the key is already gone.
            Registry.LocalMachine.DeleteSubKeyTree(AppPathsKey, false);
            var action = new EvernoteActionImpl();
            Assert.False(action.IsActionValid);
            Assert.Throws<ActionException>(() => action.GetNotebooks());
        }

        [Fact]
        public void SavedSettingsAreCreatedAgainByTheFactory()
        {
            var action = new EvernoteActionImpl { Name = "Evernote", NoteBook = "Receipts" };
            string config = Path.Combine(dir, "evernote.config");
            // Save writes the action's settings to the file. The factory rebuilds the action from
            // the Evernote action GUID and that same file.
            action.Save(config);

            var again = (EvernoteActionImpl)new Mivolix.Action.Evernote.ActionFactory().Create(Mivolix.Action.Evernote.ActionFactory.evernoteActionGuid, config);
            Assert.Equal("Receipts", again.NoteBook);
            Assert.Equal("Evernote", again.Name);
            // Id and TypeId also survive the round trip through the file.
            Assert.Equal(action.Id, again.Id);
            Assert.Equal(action.TypeId, again.TypeId);
        }
    }
}
