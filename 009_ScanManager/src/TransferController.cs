/*
 * Runs an action on pages from an image database. The pages are first saved to files through a
 * save controller, either to the configured location or to a temporary folder. The resulting file
 * list is handed to the action, which runs on a background task while a shared progress object
 * shows the status text, percentage, cancel button and close button. The public DoAction chains
 * DoBatchSave, a total-size check and StartTransfer, then disposes the file list so temporary
 * files are deleted. FileTransfertoReceiptManager skips saving and passes the given files straight
 * to StartTransfer. The transfer paths set IsBusy and the button flags and clear them again in
 * finally blocks, and WaitConfirmation polls IsBusy to hold a result on screen.
 */
using Mivolix.Action;
using DocumentCaptureCore;
using Mivolix.DocumentCaptureCore.ImagingCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ScanManager
{
    internal class TransferController : IDisposable
    {
        private const string PrintActionGuid = "4BC1135B-AFE0-483f-8B86-1F5DA1314D55";
        /// <summary>
        /// Return codes of the public methods. ERR_ACTION_NOT_FOUND is also returned for an empty
        /// save result and for a failed or cancelled transfer, not only for an unknown action type.
        /// </summary>
        private const int ERR_SUCCESS = 0;
        private const int ERR_ACTION_NOT_FOUND = -1;
        /// <summary>
        /// DoAction resets this to Guid.Empty at the start of every call.
        /// </summary>
        public Guid ExecutedActionId { get; set; }
        /// <summary>
        /// Source of the pages that DoAction saves and that SaveTempFiles writes out.
        /// </summary>
        IImageDatabase imageDatabase;

        ProjectManager projectManager;
        Window parentWindow;
        SaveSetting saveSettings;

        //If it is set True, it creates files to local
        public bool CreateLocalCopy { get; set; }

        /// <summary>
        /// Paths of the PNG files written by SaveTempFiles; Dispose deletes them through
        /// DeleteTempTransferFiles.
        /// </summary>
        private List<string> tempSaveFiles = new List<string>();

        /// <summary>
        /// Only stores its arguments. The project manager later supplies the action store used to
        /// look up action types.
        /// </summary>
        public TransferController(Window window, IImageDatabase database, ProjectManager projectManager, SaveSetting saveSettings)
        {
            this.parentWindow = window;
            this.imageDatabase = database;
            this.projectManager = projectManager;
            this.saveSettings = saveSettings;
        }

        /// <summary>
        /// Loads the icon file named by the action manager into a frozen bitmap, so the progress UI
        /// can use it from any thread. A bad path or load failure is ignored and leaves the
        /// previous icon in place.
        /// </summary>
        private static void SetActionIcon(IProgressInfo progressInfo, ActionManager targetActionManager)
        {
            try
            {
                BitmapImage source = new BitmapImage();
                source.BeginInit();
                source.UriSource = new Uri(targetActionManager.Icon32File);
                source.EndInit();
                source.Freeze();
                progressInfo.ProgressIcon = source;
            }
            catch
            {
                // ignore action icon errors
            }
        }


        /// <summary>
        /// Subfolder under a location where per-type default action settings are kept, each as
        /// &lt;TypeId&gt;.xml.
        /// </summary>
        private const string DefaultKey = "Defaults";

        /// <summary>
        /// Builds location\Defaults\&lt;TypeId&gt;.xml and, if that file exists, asks the action
        /// manager to create an action from it. A missing file or any error returns null.
        /// </summary>
        private static IAction GetDefaultAction(string location, ActionManager targetActionManager)
        {
            try
            {
                string dir = Path.Combine(location, DefaultKey);
                string name = targetActionManager.TypeId.ToString() + ".xml";
                string path = Path.Combine(dir, name);
                if (File.Exists(path))
                {
                    return targetActionManager.CreateAction(path);
                }
            }
            catch
            {
                // ignore
            }
            return null;
        }

        /// <summary>
        /// Writes the action to the same path that GetDefaultAction reads, creating the Defaults
        /// folder first; CreateDirectory does nothing if the folder exists. Any failure is
        /// swallowed.
        /// </summary>
        private static void SaveDefaultAction(string location, IAction action)
        {
            try
            {
                string dir = Path.Combine(location, DefaultKey);
                Directory.CreateDirectory(dir);

                string name = action.TypeId.ToString() + ".xml";
                string path = Path.Combine(dir, name);
                action.Save(path);
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Example: type name "Upload" with an action named "Team" gives "Upload - Team"; an
        /// unnamed action gives just "Upload".
        /// </summary>
        private static string GetProgressTitle(string actionName, IAction action)
        {
            if (string.IsNullOrEmpty(action.Name))
            {
                return actionName;
            }
            return actionName + " - " + action.Name;
        }

        /// <summary>
        /// Limit for the sum of saved file sizes in DoAction. The division there is integer, so the
        /// total is rounded down to whole megabytes before comparing.
        /// </summary>
        private const int MaxFileSizeMB = 25;

        /// <summary>
        /// Adds every file to the action, then runs it on a thread-pool task. Meanwhile the
        /// progress object shows a cancel button wired to action.Cancel and mirrors the action's
        /// percentage. On success it shows the success text and, except for receipt transfer
        /// actions, a close button, then waits up to about 30 seconds. Cancellation exceptions
        /// return false quietly; any other exception is shown as the progress text and held on
        /// screen before false is returned.
        /// </summary>
        private static async Task<bool> StartTransfer(string actionName, IEnumerable<IFileInfo> targetFiles, IAction action, IProgressInfo progress)
        {
            foreach (IFileInfo fi in targetFiles)
            {
                action.AddFile(fi);
            }

            bool result = true;
            try
            {
                progress.IsBusy = true;
                progress.ShowCancelButton = true;
                progress.ProgressText = ScanManager.Properties.Resources.Processing_Label;
                progress.ProgressTitle = GetProgressTitle(actionName, action);
                // The handler only calls action.Cancel and changes the text. The await below ends
                // when the action's DoAction returns or throws.
                progress.CancelRequested = (o, e) =>
                {
                    try
                    {
                        action.Cancel();
                        progress.ProgressText = ScanManager.Properties.Resources.String_Canceling;
                    }
                    catch
                    {
                        // ignore errors
                    }
                };
                action.ProgressChanged += (o, e) =>
                {
                    progress.Progress = e.ProgressPercentage;
                };
                // Runs the action off the UI thread. Exceptions it throws are rethrown at this
                // await and reach the catch blocks below.
                await Task.Run(() =>
                {
                    action.DoAction();
                });

                progress.Progress = 100;
                progress.ProgressText = ScanManager.Properties.Resources.String_TransferSuccess;

                // Receipt transfer actions finish without a close button or a confirmation wait.
                if (!(action is TransferReceiptAction))
                {
                    progress.ShowCloseButton = true;
                    progress.ShowCancelButton = false;
                    await WaitConfirmation(progress);
                }
            }
            catch (AggregateException ex) when (ex.InnerException?.GetType() == typeof(TaskCanceledException))
            {
                // Cancellation in any of these three forms returns false, with no message and no
                // wait.
                result = false;
            }
            catch (TaskCanceledException)
            {
                result = false;
            }
            catch (OperationCanceledException)
            {
                result = false;
            }
            catch (Exception ex)
            {
                // Other errors are shown as the progress text and held on screen like a success
                // result before false is returned.
                progress.ProgressText = ex.Message;
                progress.Progress = 100;
                progress.ShowCancelButton = false;
                progress.ShowCloseButton = true;
                await WaitConfirmation(progress);
                result = false;
            }
            finally
            {
                // Clears the cancel handler and all busy state on every path, so the shared
                // progress object is ready for the next operation.
                progress.CancelRequested = null;
                progress.IsBusy = false;
                progress.ShowCancelButton = false;
                progress.ShowCloseButton = false;
            }
            return result;
        }

        /// <summary>
        /// Saves the database pages through DoBatchSave, rejects the batch if its total size
        /// reaches MaxFileSizeMB, then runs the action on the files through StartTransfer. Returns
        /// ERR_SUCCESS, or ERR_ACTION_NOT_FOUND when the type is not in the store, nothing was
        /// saved, or the transfer failed or was cancelled. Exceptions from saving and from the size
        /// check propagate to the caller.
        /// </summary>
        public async Task<int> DoAction(Window owner, IAction action, IProgressInfo progressInfo, SaveSetting saveSettings, bool bCreateLocalCopy)
        {
            ActionStore store = projectManager.ActionDataStore;
            IImageDatabase database = imageDatabase;
            DeviceInfo device = projectManager.Device;
            ExecutedActionId = Guid.Empty;

            ActionManager targetActionManager = store.GetActionManager(action.TypeId);
            if (targetActionManager == null)
            {
                return ERR_ACTION_NOT_FOUND;
            }

            // Starts as null and is filled only by DoBatchSave, so the save step below runs on
            // every call.
            FileRepositry resultRepositry = null;

            SetActionIcon(progressInfo, targetActionManager);

            try
            {
                if (resultRepositry == null)
                {
                    progressInfo.ProgressTitle = GetProgressTitle(targetActionManager.Name, action);
                    resultRepositry = await DoBatchSave(saveSettings, database, owner, bCreateLocalCopy, progressInfo);
                }

                // A null or empty result means nothing was saved, so there is nothing to transfer.
                if (resultRepositry == null || resultRepositry.Count == 0)
                {
                    return ERR_ACTION_NOT_FOUND;
                }

                // Example: files of 10 MB and 15 MB sum to 25, and 25 >= 25 throws. A total of
                // 24.9 MB rounds down to 24 and passes.
                long sumfiles = 0;
                foreach (IFileInfo fi in resultRepositry.Files)
                {
                    // Each length is read from disk, so a listed file that no longer exists throws
                    // FileNotFoundException out of this method.
                    FileInfo info = new FileInfo(fi.FileName);
                    sumfiles += info.Length;
                }
                if ((sumfiles / 1024 / 1024) >= MaxFileSizeMB)
                {
                    throw new Exception(ScanManager.Properties.Resources.ACTION_GMAIL_SIZEOVER);
                }

                if (await StartTransfer(targetActionManager.Name, resultRepositry.Files, action, progressInfo) == false)
                {
                    return ERR_ACTION_NOT_FOUND;
                }
            }
            finally
            {
                // Disposing deletes the saved files when they were written to the temporary
                // folder; files saved as a local copy stay.
                if (resultRepositry != null)
                {
                    resultRepositry.Dispose();
                }
                // Resets the progress object even when the save or size check threw, since those
                // paths never reach StartTransfer's own cleanup.
                progressInfo.Progress = 100;
                progressInfo.CancelRequested = null;
                progressInfo.IsBusy = false;
                progressInfo.ShowCancelButton = false;
                progressInfo.ShowCloseButton = false;
            }

            return ERR_SUCCESS;
        }

        /// <summary>
        /// Runs an action on existing files without saving from the database, so no size check is
        /// made and the files are not deleted here. Only a missing action type or a false result
        /// from StartTransfer gives ERR_SUCCESS's counterpart ERR_ACTION_NOT_FOUND; an exception
        /// caught by the outer catch leads to ERR_SUCCESS.
        /// </summary>
        public async Task<int> FileTransfertoReceiptManager(Window owner, IAction action, IProgressInfo progressInfo, IEnumerable<IFileInfo> files)
        {
            ActionStore store = projectManager.ActionDataStore;
            ActionManager targetActionManager = store.GetActionManager(action.TypeId);
            if (targetActionManager == null)
            {
                return ERR_ACTION_NOT_FOUND;
            }

            SetActionIcon(progressInfo, targetActionManager);

            try
            {
                if (await StartTransfer(targetActionManager.Name, files, action, progressInfo) == false)
                {
                    return ERR_ACTION_NOT_FOUND;
                }
            }
            catch
            {
            }

            return ERR_SUCCESS;
        }



        /// <summary>
        /// Polls every 100 ms until IsBusy becomes false, set from elsewhere, and gives up after
        /// 301 polls, about 30 seconds. It never changes IsBusy itself.
        /// </summary>
        private static async Task WaitConfirmation(IProgressInfo progress)
        {
            int count = 0;
            while (true)
            {
                await Task.Delay(100);
                if (!progress.IsBusy)
                {
                    break;
                }
                count++;
                if (count > 300)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Do batch save
        /// </summary>
        /// <returns></returns>
        static async Task<FileRepositry> DoBatchSave(SaveSetting saveSetting, IImageDatabase imageDb, Window parent, bool createLocalCopy, IProgressInfo progress)
        {
            // Works on a copy, so the caller's SaveSetting keeps its target folder. Only the
            // counter is copied back afterwards, by ApplyResultCounter.
            SaveSetting tempSetting = new SaveSetting(saveSetting);

            // Without a local copy, files go to the shared temporary folder, and the repository is
            // marked temporary so its Dispose deletes them.
            if (!createLocalCopy)
            {
                tempSetting.TargetFolderIndex = TargetFolderIndex.Custom;
                tempSetting.TargetFolder = GetTempFolder();
            }

            progress.IsBusy = true;
            progress.ProgressText = ScanManager.Properties.Resources.MESSAGE_SAVE_IN_PROGRESS;
            var save = new SaveController(tempSetting, parent);

            // The two handlers switch the progress text between the analysis phase and the save
            // phase, assigning only when it differs, and both pass the percentage through.
            void saveProgressChanged(object o, System.ComponentModel.ProgressChangedEventArgs e)
            {
                if (progress.ProgressText != ScanManager.Properties.Resources.MESSAGE_ANALYZE_IN_PROGRESS)
                {
                    progress.ProgressText = ScanManager.Properties.Resources.MESSAGE_ANALYZE_IN_PROGRESS;
                }
                progress.Progress = e.ProgressPercentage;
            }
            save.PrefilterProgressChanged += saveProgressChanged;

            void saveProgressChangea(object o, System.ComponentModel.ProgressChangedEventArgs e)
            {
                if (progress.ProgressText != ScanManager.Properties.Resources.MESSAGE_SAVE_IN_PROGRESS)
                {
                    progress.ProgressText = ScanManager.Properties.Resources.MESSAGE_SAVE_IN_PROGRESS; //Save.
                }
                progress.Progress = e.ProgressPercentage;
            }
            save.SaveProgressChanged += saveProgressChangea;

            // The output folder is opened only when the global setting asks for it and the files
            // went to the configured location, never for temporary saves.
            IReadOnlyCollection<IFileInfo> files = await save.DoBatchSave(imageDb, DocumentCaptureCore.AppGlobalSettings.Instance.OpenFolderAfterSaving && createLocalCopy);

            // Copies the counter back so the next save continues numbering after this batch.
            ApplyResultCounter(saveSetting, tempSetting);

            return new FileRepositry(files, createLocalCopy == false);
        }

        /// <summary>
        /// Finds the first non-directory counter item in the copy. If the item at the same index in
        /// the original is also a counter, it sets the original to the copy's value plus one and
        /// stops. Example: a copy counter of 7 after saving makes the original 8. The copy comes
        /// from the original, so the same index is used in both.
        /// </summary>
        private static void ApplyResultCounter(SaveSetting targetSettings, SaveSetting tempSetting)
        {
            for (int index = 0; index < tempSetting.FileNamingScheme.Count; index++)
            {
                INamingSchemeItem item = tempSetting.FileNamingScheme.GetItem(index);
                if (item.IsDirectory)
                {
                    continue;
                }
                if (item is CounterCharacterNamingItem)
                {
                    INamingSchemeItem newItem = targetSettings.FileNamingScheme.GetItem(index);
                    if (newItem.IsDirectory)
                    {
                        continue;
                    }
                    if (newItem is CounterCharacterNamingItem)
                    {
                        ((CounterCharacterNamingItem)newItem).Counter = ((CounterCharacterNamingItem)item).Counter;
                        ((CounterCharacterNamingItem)newItem).Counter++;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the system temp path plus EpDCP\EpTrf, creating each level if it is missing;
        /// every temporary save shares this folder.
        /// </summary>
        static string GetTempFolder()
        {
            string path;
            path = Path.Combine(Path.GetTempPath(), "EpDCP");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            path = Path.Combine(path, "EpTrf");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        private static Guid GetTargetActionUid(Guid typeId, Guid actionUid)
        {
            // Returns selected option guid (When there are multiple registered options)
            return actionUid;
        }

        /// <summary>
        /// Reads the last selected id stored in the global action options for this type. A missing
        /// entry, an empty string or a string that Guid cannot parse all give Guid.Empty.
        /// </summary>
        private static Guid GetLastSelectedActionId(Guid actionTypeId)
        {
            Guid lastSelectedActionId = Guid.Empty;

            if (DocumentCaptureCore.AppGlobalSettings.Instance.ActionOptions.ContainsKey(actionTypeId.ToString()))
            {
                string actionId = DocumentCaptureCore.AppGlobalSettings.Instance.ActionOptions[actionTypeId.ToString()].LastSelectedId;
                try
                {
                    if (string.IsNullOrEmpty(actionId))
                    {
                        return lastSelectedActionId;
                    }
                    else
                    {
                        lastSelectedActionId = new Guid(actionId);
                    }
                }
                catch
                {
                }
            }
            return lastSelectedActionId;
        }

        /// <summary>
        /// Returns true only when an option entry exists for the type and its ShouldDeleteFile is
        /// false. A missing entry or any error gives false.
        /// </summary>
        private bool ShouldCreateLocalCopy(Guid typeId)
        {
            try
            {
                // Returns whether program needs to create action file or not.
                if (DocumentCaptureCore.AppGlobalSettings.Instance.ActionOptions.ContainsKey(typeId.ToString()))
                {
                    return !DocumentCaptureCore.AppGlobalSettings.Instance.ActionOptions[typeId.ToString()].ShouldDeleteFile;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Updates an existing option entry for the type; when no entry exists, nothing is stored.
        /// </summary>
        private void SaveSelectedActionSettings(Guid typeId, Guid targetActionId, bool shouldDeleteFile)
        {
            string typeIdString = typeId.ToString();
            if (DocumentCaptureCore.AppGlobalSettings.Instance.ActionOptions.ContainsKey(typeIdString))
            {
                DocumentCaptureCore.AppGlobalSettings.Instance.ActionOptions[typeIdString].LastSelectedId = targetActionId.ToString();
                DocumentCaptureCore.AppGlobalSettings.Instance.ActionOptions[typeIdString].ShouldDeleteFile = shouldDeleteFile;
            }
            else if (DocumentCaptureCore.AppGlobalSettings.Instance.ActionOptions.ContainsKey(typeIdString))
            {
                DocumentCaptureCore.AppGlobalSettings.Instance.ActionOptions[typeIdString].LastSelectedId = targetActionId.ToString();
                DocumentCaptureCore.AppGlobalSettings.Instance.ActionOptions[typeIdString].ShouldDeleteFile = shouldDeleteFile;
            }
        }

        /// <summary>
        /// Deletes each file recorded by SaveTempFiles, ignoring failures file by file, and clears
        /// the list so a second call does nothing.
        /// </summary>
        private void DeleteTempTransferFiles()
        {
            foreach (string filename in this.tempSaveFiles)
            {
                try
                {
                    File.Delete(filename);
                }
                catch
                {
                    // ignored
                }
            }
            this.tempSaveFiles.Clear();
        }

        /// <summary>
        /// Writes every database page as a PNG to a new temporary file on a background task, and
        /// returns the files as file infos while recording their paths for later deletion. A page
        /// whose image is null still gets an entry although nothing is written to it; a page whose
        /// save throws is skipped.
        /// </summary>
        private async Task<IReadOnlyCollection<IFileInfo>> SaveTempFiles()
        {
            List<TargetFileInfo> files = new List<TargetFileInfo>();
            tempSaveFiles = new List<string>();

            await Task.Run(() =>
            {
                for (int index = 0; index < imageDatabase.ItemCount; index++)
                {
                    try
                    {
                        string filename = ProjectUtility.GetTempFileName();
                        IBitmapImage image = imageDatabase.GetImage(index);
                        if (image != null)
                        {
                            ProjectUtility.SaveAsPng(image, filename);
                        }
                        TargetFileInfo tfi = new TargetFileInfo(filename);
                        files.Add(tfi);
                        tempSaveFiles.Add(filename);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            });

            return files;
        }

        /// <summary>
        /// Creates an action for each stored project of the type, preselects the first one, and
        /// shows the type's settings window owned by the given native handle. If the user confirms
        /// with an action selected, it runs through ExecuteAction and that result is returned.
        /// Cancelling the window, or confirming with no selection, returns true.
        /// </summary>
        private async Task<bool> DoAction(IntPtr windowHandle, ActionManager am, IReadOnlyCollection<IFileInfo> files, IProgressInfo progress)
        {
            bool sucessed = true;

            List<IAction> actions = new List<IAction>();
            foreach (ActionProject ap in am.Actions)
            {
                IAction action = projectManager.ActionDataStore.CreateAction(am.TypeId, ap.Uid);
                if (action != null)
                {
                    actions.Add(action);
                }
            }

            IAction selectedAction = null;

            if (actions.Count > 0)
            {
                selectedAction = actions[0];
            }

            ActionStore store = projectManager.ActionDataStore;
            using (IActionRunnerUI window = am.CreateRunnerForm())
            {
                if (selectedAction != null)
                {
                    try
                    {
                        // Runners that do not support preselection throw NotImplementedException,
                        // which is ignored so the window opens with its own choice.
                        window.SelectedAction = selectedAction;
                    }
                    catch (NotImplementedException)
                    {
                    }
                }

                // DummyWindow wraps the raw handle as a Windows Forms owner for the dialog.
                var result = window.ShowSetting(new DummyWindow(windowHandle));
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    if (window.SelectedAction != null)
                    {
                        var actionResult = await ExecuteAction(am, window.SelectedAction, files, progress);

                        return actionResult;
                    }
                }
                else
                {
                    return true;
                }
            }

            return sucessed;
        }

        /// <summary>
        /// Works like StartTransfer but shows no cancel button and clears the progress icon when
        /// done. Cancellation returns true; only other exceptions return false, after the error has
        /// been shown.
        /// </summary>
        private async Task<bool> ExecuteAction(ActionManager am, IAction action, IEnumerable<IFileInfo> files, IProgressInfo progress)
        {
            foreach (IFileInfo fi in files)
            {
                action.AddFile(fi);
            }

            bool result = true;
            try
            {
                progress.IsBusy = true;
                progress.ProgressText = ScanManager.Properties.Resources.Processing_Label;
                SetActionIcon(progress, am);
                progress.ProgressTitle = GetProgressTitle(am.Name, action);

                await Task.Run(() =>
                {
                    action.DoAction();
                });

                progress.Progress = 100;
                progress.ProgressText = ScanManager.Properties.Resources.String_TransferSuccess;

                progress.ShowCloseButton = true;
                progress.ShowCancelButton = false;
                await WaitConfirmation(progress);
            }
            catch (AggregateException ex) when (ex.InnerException?.GetType() == typeof(TaskCanceledException))
            {
            }
            catch (TaskCanceledException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                progress.ProgressText = ex.Message;
                progress.Progress = 100;
                progress.ShowCancelButton = false;
                progress.ShowCloseButton = true;
                await WaitConfirmation(progress);
                result = false;
            }
            finally
            {
                progress.ShowCloseButton = false;
                progress.ShowCancelButton = false;
                progress.IsBusy = false;
                progress.ProgressIcon = null;
            }

            return result;
        }

        /// <summary>
        /// Minimal IWin32Window, so a bare window handle can own a Windows Forms dialog.
        /// </summary>
        private class DummyWindow : System.Windows.Forms.IWin32Window
        {
            public DummyWindow(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; set; }
        }

        #region IDisposable Support
        /// <summary>
        /// Guards Dispose so the temporary files are deleted at most once.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Only the disposing path deletes the recorded temporary files.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    DeleteTempTransferFiles();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }

    /// <summary>
    /// File repositry, disposed it when end using
    /// </summary>
    class FileRepositry : IDisposable
    {
        /// <summary>
        /// Holds its own copy of the file list, so later changes to the caller's collection do not
        /// affect it.
        /// </summary>
        List<IFileInfo> _files;
        /// <summary>
        /// When true, Dispose deletes every listed file that still exists; when false, Dispose
        /// leaves the disk untouched.
        /// </summary>
        bool isTemporary;

        /// <summary>
        /// A null files argument gives an empty repository.
        /// </summary>
        public FileRepositry(IEnumerable<IFileInfo> files, bool isTempFile)
        {
            _files = new List<IFileInfo>(files ?? new IFileInfo[0]);
            isTemporary = isTempFile;
        }

        /// <summary>
        /// Creates an empty, non-temporary repository.
        /// </summary>
        public FileRepositry()
        {
            _files = new List<IFileInfo>();
        }

        #region IDisposable Members

        /// <summary>
        /// Each file is deleted in its own try, so one failure does not stop the rest. The list is
        /// not cleared, so a second Dispose retries the same paths.
        /// </summary>
        public void Dispose()
        {
            foreach (IFileInfo fileInfo in _files)
            {
                try
                {
                    if (isTemporary)
                    {
                        if (File.Exists(fileInfo.FileName))
                        {
                            File.Delete(fileInfo.FileName);
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }

        #endregion

        /// <summary>
        /// Yields the files one at a time, so callers cannot change the internal list through this
        /// property.
        /// </summary>
        public IEnumerable<IFileInfo> Files
        {
            get
            {
                foreach (IFileInfo file in _files)
                {
                    yield return file;
                }
            }
        }

        public int Count
        {
            get
            {
                return _files.Count;
            }
        }
    }
}
