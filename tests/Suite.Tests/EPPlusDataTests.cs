/*
 * Tests the EPPlus template catalogue, loading and saving of .etdx documents, and undo. Each test
 * builds its fixtures inline under its own temp folder. The catalogue managers are singletons, so
 * the catalogue test clears their private _instance fields by reflection after writing its
 * _info.json files and clears them again when it ends. The project tests call
 * ProjectManager.Initialize(100) first, and Dispose deletes the ProjectManager cache folder. A
 * document is a zip archive holding an _info.json plus its resource files; Ionic.Zip builds the
 * fixtures here, and ProjectManager writes the saved documents.
 */
extern alias EPPlusStart;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Ionic.Zip;
using Xunit;
using DelegateCommandOfClipart = EPPlusStart::EPPlus.Util.DelegateCommand<EPPlusStart::EPPlus.Data.TemplateClipart>;
using ProjectManager = EPPlusStart::EPPlus.Data.ProjectManager;
using StampCategoryCollection = EPPlusStart::EPPlus.Data.StampCategoryCollection;
using StampCategoryManager = EPPlusStart::EPPlus.Data.StampCategoryManager;
using StampFileCollection = EPPlusStart::EPPlus.Data.StampFileCollection;
using TemplateCategoryCollection = EPPlusStart::EPPlus.Data.TemplateCategoryCollection;
using TemplateCategoryManager = EPPlusStart::EPPlus.Data.TemplateCategoryManager;
using TemplateClipart = EPPlusStart::EPPlus.Data.TemplateClipart;
using TemplateIdCollection = EPPlusStart::EPPlus.Data.TemplateIdCollection;
using TemplateMessage = EPPlusStart::EPPlus.Data.TemplateMessage;
using TemplatePhoto = EPPlusStart::EPPlus.Data.TemplatePhoto;
using UndoCommandOfClipart = EPPlusStart::EPPlus.Util.UndoManager.UndoCommand<EPPlusStart::EPPlus.Data.TemplateClipart>;

namespace Suite.Tests
{
    /// <summary>
    /// EPPlus (001)'s template catalogue, documents (.etdx) and undo, through tests/EPPlus.Start
    /// (see there) until EPPlus.exe builds whole.
    /// </summary>
    public class EPPlusDataTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets a fresh,
        /// unique folder and no test shares files with another.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "EPPlusDataTests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The built-in template folder is the folder of the program, here EPPlus.Start.dll's.
        /// </summary>
        private static readonly string BuiltinDir = Path.GetDirectoryName(typeof(ProjectManager).Assembly.Location);

        public EPPlusDataTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // ProjectManager is reached through GetInstance and outlives a single test, so its
            // cache folder is removed here before the test's own folder.
            ProjectManager.GetInstance().DeleteCacheDir();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The name may contain subfolders, such as "v2/templates/_info.json". They are created
        /// before the write, and the full path is returned.
        /// </summary>
        private string NewFile(string name, string text)
        {
            var path = Path.Combine(_dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// GetField returns null when the type has no such field, and this line then throws
        /// NullReferenceException instead of silently doing nothing.
        /// </summary>
        private static void ResetInstance(Type type)
        {
            type.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void TheBuiltinCategoryFilesListTheTemplatesAndStampsOfACategory()
        {
            // The managers read their catalogue from templates and stamps folders next to the
            // assembly, not from _dir. That is why this test writes there and deletes both folders
            // in finally.
            var templates = Path.Combine(BuiltinDir, "templates");
            var stamps = Path.Combine(BuiltinDir, "stamps");
            Directory.CreateDirectory(templates);
            Directory.CreateDirectory(stamps);
            try
            {
                // LA is a root category that only points to its subcategory LA_SP. LA_SP holds one
                // template object with two paper sizes, L and 2L.
                File.WriteAllText(Path.Combine(templates, "_info.json"),
                    "{\"version\":1,\"categories\":[" +
                    "{\"id\":\"LA\",\"root\":true,\"function\":\"LA\",\"names\":[{\"lang\":\"xx\",\"name\":\"Layouts\"}],\"subids\":[\"LA_SP\"]}," +
                    "{\"id\":\"LA_SP\",\"function\":\"LA\",\"objects\":[{\"fileName\":\"LA_SP.etdx\",\"thumbnail\":\"LA_SP.png\",\"paperSizeIds\":[\"L\",\"2L\"]}]}]}");
                File.WriteAllText(Path.Combine(stamps, "_info.json"),
                    "{\"version\":1,\"categories\":[{\"id\":\"ST\",\"root\":true,\"objects\":[{\"fileName\":\"star.png\"},{\"fileName\":\"heart.png\"}]}]}");
                // The reset happens after the files exist, so the managers read this catalogue and
                // not an instance created earlier by another test.
                ResetInstance(typeof(TemplateCategoryManager));
                ResetInstance(typeof(StampCategoryManager));

                // The layout page lists the templates of the chosen category.
                var template = Assert.Single(new TemplateIdCollection("LA_SP"));
                // TemplateFile keeps the bare file name, while the two paths below are built from
                // the category id. The folder is templates/LA_SP, but the thumbnail sits under
                // templates/infofiles/LA_SP.
                Assert.Equal("LA_SP.etdx", template.TemplateFile);
                Assert.Equal(Path.Combine(templates, "LA_SP"), template.TemplateDirPath);
                Assert.Equal(Path.Combine(templates, "infofiles", "LA_SP", "LA_SP.png"), template.ThumbnailPath);
                Assert.Equal(new[] { "L", "2L" }, template.TemplateSize);
                // This is true for a built-in template even though no LA_SP.etdx file is written
                // anywhere.
                Assert.True(template.IsDownloaded);
                Assert.True(TemplateCategoryManager.GetInstance().TemplateCategories.Single(o => o.id == "LA").HasSubCategory);
                Assert.Equal("Layouts", TemplateCategoryManager.GetInstance().GetCategoryName("LA"));
                // LA's templates belong to its subcategory, so listing LA itself yields nothing.
                Assert.Empty(new TemplateIdCollection("LA"));

                // The stamp dialog lists the stamps of the chosen category, in file order.
                Assert.Equal(new[] { Path.Combine(stamps, "ST", "star.png"), Path.Combine(stamps, "ST", "heart.png") },
                    new StampFileCollection("ST").Select(o => o.StampFilePath));
            }
            finally
            {
                // Runs even when an assertion fails, so later tests see neither these files beside
                // the assembly nor managers built from them.
                Directory.Delete(templates, true);
                Directory.Delete(stamps, true);
                ResetInstance(typeof(TemplateCategoryManager));
                ResetInstance(typeof(StampCategoryManager));
            }
        }

        [Fact]
        public void ACategoryFileOfAnotherVersionOrUnreadableGivesNoCategories()
        {
            // A catalogue is rejected in three ways here: version 2 instead of 1, JSON cut off in
            // the middle of an object, and a root with no _info.json at all. The "none" folder is
            // never created.
            NewFile("v2/templates/_info.json", "{\"version\":2,\"categories\":[{\"id\":\"A\",\"root\":true}]}");
            NewFile("v2/stamps/_info.json", "{\"version\":2,\"categories\":[{\"id\":\"A\",\"root\":true}]}");
            NewFile("bad/templates/_info.json", "{\"version\":1,\"categories\":[{\"id\":");

            Assert.Empty(new TemplateCategoryCollection(Path.Combine(_dir, "v2"), false));
            Assert.Empty(new StampCategoryCollection(Path.Combine(_dir, "v2")));
            Assert.Empty(new TemplateCategoryCollection(Path.Combine(_dir, "bad"), false));
            Assert.Empty(new TemplateCategoryCollection(Path.Combine(_dir, "none"), false));
        }

        /// <summary>
        /// A postcard template: one layout with a photo frame, a text box and a background image.
        /// </summary>
        private string NewTemplate()
        {
            // The page for paper size L has frame f1 with index 1, text frame m1 with empty
            // content, and a background named bg.png. That image is stored as its own entry beside
            // _info.json.
            var path = Path.Combine(_dir, "T1.etdx");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("_info.json",
                    "{\"id\":\"T1\",\"borderType\":0,\"paperSizeList\":[{\"paperSizeId\":\"L\",\"size\":[1417,2098],\"topleft\":[0,0]," +
                    "\"imageFrames\":[{\"itemId\":\"f1\",\"index\":1,\"topleft\":[100,100],\"size\":[600,400]}]," +
                    "\"messages\":[{\"itemId\":\"m1\",\"type\":\"textframe\",\"content\":\"\",\"center\":[0,300],\"size\":[800,100]}]," +
                    "\"backgroundData\":{\"backgroundImage\":\"bg.png\"}}]}");
                // The bytes only need to exist, because the loaded page's folder is later checked
                // for bg.png.
                zip.AddEntry("bg.png", new byte[] { 1, 2, 3 });
                zip.Save(path);
            }
            return path;
        }

        [Fact]
        public void AProjectOfTwoPagesIsSavedAndLoadedBackWithItsItems()
        {
            var projectManager = ProjectManager.GetInstance();
            projectManager.Initialize(100);
            // Loads the template zip for paper size L as the first page of the project.
            Assert.True(projectManager.LoadSelectedTemplateData(NewTemplate(), "L"));
            // CheckUnsavedData returns true when there are no unsaved changes. As the checks below
            // show, it stays true right after a load and turns false after the first edit.
            Assert.True(projectManager.CheckUnsavedData());

            // Page 1: a photo placed freely and a stamp; page 2, added from the template: a text.
            var page1 = projectManager.TemplateDataManager;
            // AddResourceFile copies the file into the page's folder and returns the copy's path.
            // Only its file name is kept in CachePath, and after the reload that name is resolved
            // against TemplateDataDirPath.
            var photo = new TemplatePhoto { CachePath = Path.GetFileName(page1.AddResourceFile(NewFile("photo.jpg", "jpeg"), true)) };
            Assert.True(page1.AddPhoto(photo));
            var stamp = new TemplateClipart { clipartName = Path.GetFileName(page1.AddResourceFile(NewFile("star.png", "png"))), scale = 1.5f };
            Assert.True(page1.AddClipart(stamp));
            // AddPage(null) builds the new page from the loaded template and returns 2 here.
            // SetCurrentPage takes that same 1-based number, while GetTemplateDataManager below
            // takes a 0-based index.
            Assert.Equal(2, projectManager.AddPage(null));
            projectManager.SetCurrentPage(2);
            Assert.True(projectManager.TemplateDataManager.AddMessage(new TemplateMessage { type = TemplateMessage.Type.wordart, content = "Greetings" }));

            // A template was never saved: saving it needs a file name (the dialog is cancelled here).
            projectManager.SaveTemplateData(false);
            Assert.False(projectManager.CheckUnsavedData());
            var savePath = Path.Combine(_dir, "saved.etdx");
            // Saving to an explicit path writes both pages into one .etdx file, and
            // CheckUnsavedData turns true again.
            Assert.True(projectManager.SaveTemplateData(savePath));
            Assert.True(projectManager.CheckUnsavedData());

            // Initialize empties the project first, so the load below starts from zero pages
            // instead of adding to the old ones.
            projectManager.Initialize(100);
            Assert.Equal(0, projectManager.Count);
            Assert.True(projectManager.LoadSavedTemplateData(savePath));

            Assert.Equal(2, projectManager.PageCount);
            // LoadMode records that the project was opened from a saved document, not picked from
            // the catalogue.
            Assert.Equal(ProjectManager.LoadTemplateMode.FromEdit_OpenEtd, projectManager.LoadMode);
            var loaded1 = projectManager.GetTemplateDataManager(0);
            var loaded2 = projectManager.GetTemplateDataManager(1);
            Assert.Equal("T1", loaded1.DataRoot.id);
            Assert.Equal("L", loaded2.CurrentPaperSizeID);
            var loadedPhoto = Assert.Single(loaded1.Data.photos);
            Assert.Equal(photo.itemId, loadedPhoto.itemId);
            // The photo's bytes were saved too: its cache name resolves inside the reloaded page's
            // own folder.
            Assert.Equal("jpeg", File.ReadAllText(Path.Combine(loaded1.TemplateDataDirPath, loadedPhoto.CachePath)));
            var loadedStamp = Assert.Single(loaded1.Data.cliparts);
            Assert.Equal(1.5f, loadedStamp.scale);
            Assert.True(File.Exists(Path.Combine(loaded1.TemplateDataDirPath, loadedStamp.clipartName)));
            Assert.Empty(loaded2.Data.photos);
            // The second page keeps the template's empty text frame first and appends the added
            // wordart after it. Its frame and background, checked next, also come from the
            // template through AddPage.
            Assert.Equal(new[] { "", "Greetings" }, loaded2.Data.messages.Select(o => o.content));
            Assert.Equal(TemplateMessage.Type.wordart, loaded2.Data.messages[1].type);
            Assert.Equal(1, loaded2.Data.imageFrames.Single().index);
            Assert.True(File.Exists(Path.Combine(loaded2.TemplateDataDirPath, "bg.png")));
            // Each page gets a folder of its own, so the resources of the two pages are kept
            // apart.
            Assert.NotEqual(loaded1.TemplateDataDirPath, loaded2.TemplateDataDirPath);

            // Loaded as saved: nothing unsaved until a page changes.
            Assert.True(projectManager.CheckUnsavedData());
            // Editing a page, here removing the wordart, makes the project count as unsaved again.
            loaded2.DeleteMessage(loaded2.Data.messages[1]);
            Assert.False(projectManager.CheckUnsavedData());
        }

        [Fact]
        public void AFileThatIsNoDocumentIsNotLoaded()
        {
            var projectManager = ProjectManager.GetInstance();
            projectManager.Initialize(100);
            // The three broken inputs are a text file that is not a zip, a zip without _info.json,
            // and a path that does not exist.
            var notZip = NewFile("text.etdx", "not a zip");
            var noInfo = Path.Combine(_dir, "empty.etdx");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("readme.txt", "no _info.json");
                zip.Save(noInfo);
            }

            // Both load methods turn these inputs down by returning false; none of them makes the
            // test fail with an exception.
            Assert.False(projectManager.LoadSavedTemplateData(notZip));
            Assert.False(projectManager.LoadSelectedTemplateData(noInfo, "L"));
            Assert.False(projectManager.LoadSelectedTemplateData(Path.Combine(_dir, "missing.etdx"), "L"));
            // After the failed loads, no template is loaded and the project has no pages.
            Assert.False(projectManager.IsTemplateLoaded);
            Assert.Equal(0, projectManager.Count);
            // The paper-size check also answers false for a file that is not a zip.
            Assert.False(ProjectManager.IsSupportedPaperSize(notZip));
        }

        [Fact]
        public void UndoingTheRemovalOfAStampBringsItAndItsFileBack()
        {
            var projectManager = ProjectManager.GetInstance();
            projectManager.Initialize(100);
            Assert.True(projectManager.LoadSelectedTemplateData(NewTemplate(), "L"));
            var page = projectManager.TemplateDataManager;
            var undoManager = projectManager.UndoManager;
            var stamp = new TemplateClipart { clipartName = Path.GetFileName(page.AddResourceFile(NewFile("star.png", "png"))) };
            page.AddClipart(stamp);
            var stampPath = Path.Combine(page.TemplateDataDirPath, stamp.clipartName);

            // As the stamp view removes a stamp and the edit view undoes it.
            var undoRemove = new DelegateCommandOfClipart(clipart =>
            {
                // Undo restores the file before adding the clipart back, which is the reverse of
                // the removal order below, so the re-added item finds its file in place.
                page.RestoreResourceFileForUndo(clipart.clipartName);
                page.AddClipart(clipart);
            });
            var removed = new TemplateClipart(stamp);
            // The file is removed through RemoveResourceFileForUndo before the clipart is deleted.
            // With the Push below, the undo manager then holds a backup of it in BackupDirPath
            // until the entry is undone or dropped.
            page.RemoveResourceFileForUndo(removed.clipartName);
            page.DeleteClipart(stamp);
            // The entry carries its own copy of the clipart, which undoRemove receives on undo. It
            // also carries the names of the resource files it covers.
            undoManager.Push(new UndoCommandOfClipart(undoRemove, new TemplateClipart(removed), new[] { removed.clipartName }));
            Assert.False(File.Exists(stampPath));
            Assert.Empty(page.Data.cliparts);

            // Undo runs undoRemove. The stamp comes back with its original itemId, its file is
            // restored with the "png" content, and the backup folder is left empty.
            undoManager.Undo();

            Assert.Equal(stamp.itemId, Assert.Single(page.Data.cliparts).itemId);
            Assert.Equal("png", File.ReadAllText(stampPath));
            Assert.Empty(Directory.GetFiles(undoManager.BackupDirPath));

            // An entry dropped without undoing it takes its backup file with it.
            page.RemoveResourceFileForUndo(stamp.clipartName);
            // A second removal, set up like the first, puts one backup file in BackupDirPath.
            page.DeleteClipart(page.Data.cliparts[0]);
            undoManager.Push(new UndoCommandOfClipart(undoRemove, new TemplateClipart(stamp), new[] { stamp.clipartName }));
            Assert.Single(Directory.GetFiles(undoManager.BackupDirPath));
            // RemoveLast drops the entry together with its backup, so the Undo that follows finds
            // nothing to undo and the clipart stays deleted.
            undoManager.RemoveLast();
            undoManager.Undo();
            Assert.Empty(Directory.GetFiles(undoManager.BackupDirPath));
            Assert.Empty(page.Data.cliparts);
        }
    }
}
