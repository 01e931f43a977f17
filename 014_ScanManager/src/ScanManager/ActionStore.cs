namespace ScanManager
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using Mivolix.Action;

    /// <summary>
    /// Manage Data we can access.
    /// </summary>
    public class ActionStore
    {
        private const string ActionTableFile = "actionTable.ini";
        private const string FileExtention = ".xml";

        /// <summary>
        /// Gets or sets Location.
        /// </summary>
        public string Location
        {
            get;
            set;
        }

        private Dictionary<Guid, ActionManager> actionManagerList = new Dictionary<Guid, ActionManager>();

        /// <summary>
        /// Gets item enumerator.
        /// </summary>
        public IEnumerable<ActionManager> Item
        {
            get
            {
                foreach (var actionManager in this.actionManagerList.Values)
                {
                    yield return actionManager;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the ActionStore class.
        /// </summary>
        /// <param name="factorySettingFiles">ini file list.</param>
        /// <param name="modelId">modelId.</param>
        public ActionStore(String[] factorySettingFiles, int modelId = 0)
        {
            // Building a manager from every configuration file happens here, so a bad file makes
            // the constructor throw.
            this.InitializeActionFactory(factorySettingFiles, modelId);
        }

        private void InitializeActionFactory(string[] factorySettingFiles, int modelId)
        {
            var nullActionManager = new NullActionManager(modelId);
            var openFolderActionManager = new OpenFolderActionManager(modelId);

            // The built-in types are added first. A configuration file that reuses one of their
            // type ids, or repeats another file's id, makes Dictionary.Add throw.
            this.actionManagerList.Add(nullActionManager.TypeId, nullActionManager);
            this.actionManagerList.Add(openFolderActionManager.TypeId, openFolderActionManager);

            foreach (var item in factorySettingFiles)
            {
                var action = new ActionManager(item, modelId);

                this.actionManagerList.Add(action.TypeId, action);
            }
        }

        private static void StoreActions(IniDocument doc, ActionManager actionManager)
        {
            // Entries are written with consecutive indexes starting at 0, and the count is written
            // last, so the loader can read item0000 up to count minus one.
            int entryIndex = 0;
            foreach (var action in actionManager.Actions)
            {
                StoreActionEntry(doc, entryIndex, action);
                entryIndex++;
            }

            doc.SetValueAsInt(actionManager.TypeId.ToString(), "count", entryIndex);
        }

        private static void StoreActionEntry(IniDocument doc, int entryIndex, ActionProject action)
        {
            string id = action.Uid.ToString();
            string typeId = action.TypeId.ToString();
            doc.SetValueAsString(id, "name", action.Name);
            doc.SetValueAsString(id, "TypeId", typeId);
            // The four-digit index gives keys such as "item0003", which must match the format the
            // loader reads.
            doc.SetValueAsString(typeId, "item" + entryIndex.ToString("D4", CultureInfo.InvariantCulture), id);
        }

        /// <summary>
        /// Load values from file.
        /// </summary>
        public void Load()
        {
            if (string.IsNullOrEmpty(this.Location))
            {
                throw new InvalidOperationException("Location is empty");
            }

            this.Load(Path.Combine(this.Location, ActionTableFile));
        }

        private void Save()
        {
            if (string.IsNullOrEmpty(this.Location))
            {
                throw new InvalidOperationException("Location is empty");
            }

            this.Save(Path.Combine(this.Location, ActionTableFile));
        }

        /// <summary>
        /// Save current values to file.
        /// </summary>
        /// <param name="actionTableIniFile">file name</param>
        public void Save(string actionTableIniFile)
        {
            IniDocument doc = new IniDocument();
            // Type ids are listed in dictionary order. Load does not read this list; it looks
            // sections up by the managers that already exist.
            doc.SetValueAsInt("ActionTypes", "count", this.actionManagerList.Count);

            int index = 0;
            foreach (var item in this.actionManagerList.Values)
            {
                doc.SetValueAsString(
                    "ActionTypes",
                    "TypeId" + index.ToString("D4", CultureInfo.InvariantCulture),
                    item.TypeId.ToString());
                doc.SetValueAsString(item.TypeId.ToString(), "Module", item.ExtModule);

                // Save action setting . . .
                StoreActions(doc, item);
                index++;
            }

            doc.Save(actionTableIniFile);
        }

        /// <summary>
        /// Load values from the specified file.
        /// </summary>
        /// <param name="actionTableIniFile">file name</param>
        public void Load(string actionTableIniFile)
        {
            IniDocument doc = new IniDocument();
            doc.Load(actionTableIniFile);

            foreach (var item in this.actionManagerList.Values)
            {
                LoadActions(doc, item);
            }
        }

        private static void LoadActions(IniDocument doc, ActionManager actionManager)
        {
            string typeId = actionManager.TypeId.ToString();

            // Only types registered in this store are read. Sections for unknown types in the file
            // are ignored.
            int actionCount = doc.GetValueAsInt(actionManager.TypeId.ToString(), "count", 0);

            var loadedActions = new List<ActionProject>();
            for (int entryIndex = 0; entryIndex < actionCount; entryIndex++)
            {
                string id = doc.GetValueAsString(typeId, "item" + entryIndex.ToString("D4", CultureInfo.InvariantCulture), string.Empty);
                // Missing item keys are skipped, so gaps shrink the list instead of failing. A
                // malformed Guid throws.
                ActionProject action = CreateAction(doc, typeId, id);

                if (action != null)
                {
                    loadedActions.Add(action);
                }
            }

            actionManager.SetActions(loadedActions.ToArray());
        }

        private static ActionProject CreateAction(IniDocument doc, string typeId, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            return new ActionProject
            {
                TypeId = new Guid(typeId),
                Uid = new Guid(id),
                Name = doc.GetValueAsString(id, "name", string.Empty),
            };
        }

        /// <summary>
        /// Create action.
        /// </summary>
        /// <param name="typeId">action type id</param>
        /// <param name="actionUid">Action Uid</param>
        /// <returns>Action object</returns>
        public IAction CreateAction(Guid typeId, Guid actionUid)
        {
            // With a location set, an unknown type returns null; with no location, the call
            // throws.
            if (!string.IsNullOrEmpty(this.Location))
            {
                if (this.actionManagerList.ContainsKey(typeId))
                {
                    // Each action's settings live in "<Location>\<uid>.xml".
                    return this.actionManagerList[typeId].CreateAction(Path.Combine(this.Location, actionUid.ToString() + FileExtention));
                }
            }
            else
            {
                throw new InvalidOperationException("Please initialize database location before calling this method.");
            }

            return null;
        }

        /// <summary>
        /// Get action manager by typeId.
        /// </summary>
        /// <param name="typeId">action type id.</param>
        /// <returns>ActionManager object.</returns>
        public ActionManager GetActionManager(Guid typeId)
        {
            if (this.actionManagerList.ContainsKey(typeId))
            {
                return this.actionManagerList[typeId];
            }

            return null;
        }

        /// <summary>
        /// Update action.
        /// </summary>
        /// <param name="typeId">action type id</param>
        /// <param name="actions">array of Action</param>
        public void Update(Guid typeId, IAction[] actions)
        {
            // Remove current actions settings from file
            var actionProjectList = new ActionProject[actions.Length];

            // An unknown typeId gives null here, and the next call then throws.
            ActionManager targetManager = this.GetActionManager(typeId);
            // The old files are deleted before the new ones are written, so a failed save leaves
            // no settings file for that action.
            this.DeleteActionSettings(targetManager);

            if (!string.IsNullOrEmpty(this.Location))
            {
                // make sure the path is existence
                System.IO.Directory.CreateDirectory(this.Location);
            }

            int index = 0;
            foreach (var item in actions)
            {
                try
                {
                    // The index only advances when the save succeeds, so the next action reuses
                    // the failed slot.
                    actionProjectList[index] = new ActionProject(item);
                    string actionFile = Path.Combine(this.Location, item.Id.ToString() + FileExtention);

                    item.Save(actionFile);

                    index++;
                }
                catch
                {
                }
            }

            // Load Action files
            targetManager.SetActions(actionProjectList);

            // Writing the table requires Location and throws without it.
            this.Save();
        }

        private void DeleteActionSettings(ActionManager targetManager)
        {
            foreach (var item in targetManager.Actions)
            {
                string path = Path.Combine(this.Location, item.Uid.ToString() + FileExtention);
                if (File.Exists(path))
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch (System.IO.IOException)
                    {
                    }
                    catch (System.UnauthorizedAccessException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Open Folder.
        /// </summary>
        private class OpenFolderActionManager : ActionManager
        {
            private static readonly Guid OpenFolderActionTypeId = new Guid("893E1127-852A-4032-977B-3DD51C30B294");

            /// <summary>
            /// Initializes a new instance of the OpenFolderActionManager class.
            /// </summary>
            /// <param name="modelId">modelId.</param>
            public OpenFolderActionManager(int modelId)
                : base(OpenFolderActionTypeId, global::DocumentCaptureCore.Properties.Resources.String_OpenFolder, modelId)
            {
                this.OrderHint = -1;
            }

            /// <summary>
            /// Gets a value indicating whether it can create an empty action.
            /// </summary>
            public override bool CanCreateEmptyAction
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// Create action.
            /// </summary>
            /// <param name="file">file name string</param>
            /// <returns>IAction object</returns>
            public override IAction CreateAction(string file)
            {
                return new SimpleOpenFolderAction();
            }

            private class SimpleOpenFolderAction : IAction
            {
                private string targetFolder;

                private void OpenFolderWithExplorer()
                {
                    // The folder is started as a quoted shell path so that paths with spaces open
                    // in the default file browser.
                    using (System.Diagnostics.Process.Start("\"" + this.targetFolder + "\""))
                    {
                    }
                }

                /// <summary>
                /// Add one file at a time.
                /// </summary>
                /// <param name="fileInfo">fileInfo object</param>
                public void AddFile(Mivolix.Action.IFileInfo fileInfo)
                {
                    // Only the first file sets the target folder; later files are ignored.
                    if (!string.IsNullOrEmpty(this.targetFolder))
                    {
                        return;
                    }

                    this.targetFolder = Path.GetDirectoryName(fileInfo.FileName);

                    try
                    {
                        // A "BaseFolder" property that exists on disk replaces the folder of the
                        // file. Any failure to read it keeps the file's folder.
                        string baseFolder = (string)fileInfo.GetProperty("BaseFolder");
                        if (Directory.Exists(baseFolder))
                        {
                            this.targetFolder = baseFolder;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                /// <summary>
                /// Cancel current action during running.
                /// </summary>
                /// <returns>true</returns>
                public bool Cancel()
                {
                    return true;
                }

                /// <summary>
                /// Perform action process.
                /// </summary>
                public void DoAction()
                {
                    this.OpenFolderWithExplorer();
                    if (this.ProgressChanged != null)
                    {
                        // Progress goes straight to 100 because the action finishes as soon as the
                        // folder opens.
                        this.ProgressChanged(this, new ProgressChangedEventArgs(100, null));
                    }
                }

                /// <summary>
                /// Gets or sets Id of the action instance
                /// Not supported...
                /// </summary>
                public Guid Id
                {
                    get
                    {
                        return Guid.Empty;
                    }

                    set
                    {
                    }
                }

                /// <summary>
                /// Gets or sets Name of the action instance
                /// Not supported...
                /// </summary>
                public string Name
                {
                    get
                    {
                        return string.Empty;
                    }

                    set
                    {
                    }
                }

                /// <summary>
                /// Report progress to outter application.
                /// </summary>
                public event ProgressChangedEventHandler ProgressChanged;

                /// <summary>
                /// Save settings values to INI file.
                /// </summary>
                /// <param name="fileName">INI file name used for load</param>
                public void Save(string fileName)
                {
                }

                /// <summary>
                /// Setup parameters.
                /// Property accepted keyword : BaseFolder
                /// </summary>
                /// <param name="name">Parameter name</param>
                /// <param name="value">Parameter value</param>
                public void SetParameter(string name, object value)
                {
                    // This overrides any folder taken from added files, and later AddFile calls
                    // then leave it unchanged.
                    if (name == "BaseFolder" && value is string)
                    {
                        this.targetFolder = (string)value;
                    }
                }

                /// <summary>
                /// Gets TypeId status of the action.
                /// </summary>
                public Guid TypeId
                {
                    get
                    {
                        return OpenFolderActionTypeId;
                    }
                }
            }
        }

        /// <summary>
        /// No Action ..
        /// </summary>
        private class NullActionManager : ActionManager
        {
            /// <summary>
            /// Despite its name, this holds Guid.Empty, the type id of the "no action" entry, and
            /// matches the id the file-less ActionManager constructor uses.
            /// </summary>
            private static System.Guid OpenFolderActionTypeId = System.Guid.Empty;

            /// <summary>
            /// Initializes a new instance of the NullActionManager class.
            /// </summary>
            /// <param name="modelId">modelId.</param>
            public NullActionManager(int modelId)
                : base(OpenFolderActionTypeId, global::DocumentCaptureCore.Properties.Resources.Label_TakeNoAction, modelId)
            {
                // The -99 hint sorts "no action" ahead of open folder (-1) and the file-based
                // types.
                this.OrderHint = -99;
            }

            /// <summary>
            /// Gets a value indicating whether it can create an empty action.
            /// </summary>
            public override bool CanCreateEmptyAction
            {
                get
                {
                    return true;
                }
            }

            public override IAction CreateAction(string file)
            {
                return new NullAction();
            }

            private class NullAction : IAction
            {
                /// <summary>
                /// Add one file at a time.
                /// </summary>
                /// <param name="fileInfo">fileInfo object</param>
                public void AddFile(IFileInfo fileInfo)
                {
                }

                /// <summary>
                /// Cancel current action during running.
                /// </summary>
                /// <returns>true</returns>
                public bool Cancel()
                {
                    return true;
                }

                /// <summary>
                /// Perform action process.
                /// </summary>
                public void DoAction()
                {
                    if (this.ProgressChanged != null)
                    {
                        // Reports completion at once so callers waiting for 100 percent go on.
                        this.ProgressChanged(this, new ProgressChangedEventArgs(100, null));
                    }
                }

                /// <summary>
                /// Gets or sets Id of the action instance
                /// Not supported...
                /// </summary>
                public Guid Id
                {
                    get
                    {
                        return Guid.Empty;
                    }

                    set
                    {
                    }
                }

                /// <summary>
                /// Gets or sets Name of the action instance
                /// Not supported...
                /// </summary>
                public string Name
                {
                    get
                    {
                        return string.Empty;
                    }

                    set
                    {
                    }
                }

                /// <summary>
                /// Report progress to outter application.
                /// </summary>
                public event ProgressChangedEventHandler ProgressChanged;

                /// <summary>
                /// Save settings values to INI file.
                /// </summary>
                /// <param name="fileName">INI file name used for load</param>
                public void Save(string fileName)
                {
                }

                /// <summary>
                /// Setup parameters.
                /// </summary>
                /// <param name="name">Parameter name</param>
                /// <param name="value">Parameter value</param>
                public void SetParameter(string name, object value)
                {
                }

                /// <summary>
                /// Gets TypeId status of the action.
                /// </summary>
                public Guid TypeId
                {
                    get
                    {
                        return OpenFolderActionTypeId;
                    }
                }
            }
        }
    }
}
