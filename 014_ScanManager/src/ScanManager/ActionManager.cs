namespace ScanManager
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using DocumentCaptureCore;
    using Mivolix.Action;

    /// <summary>
    /// Manage single type of action.
    /// </summary>
    public class ActionManager
    {
        /// <summary>
        /// Extension key string expression.
        /// </summary>
        private const string WildCard = "*";

        private readonly int modelId;

        private static readonly Guid PrintActionTypeId = new Guid("4BC1135B-AFE0-483f-8B86-1F5DA1314D55");
        private const string ActionFactoryClassName = "Mivolix.Action.ActionFactory";
        private string actionFactoryClassName = ActionFactoryClassName;
        private readonly List<ActionProject> actions = new List<ActionProject>();
        private SaveFormat[] supportedFileTypes = new SaveFormat[0];

        /// <summary>
        /// Initializes a new instance of the ActionManager class.
        /// From Module configuration file.
        /// </summary>
        /// <param name="file">configuration file This must be full pathed file.</param>
        /// <param name="modelId">modelId</param>
        public ActionManager(string file, int modelId)
        {
            this.modelId = modelId;

            // A null or empty path builds the "take no action" entry with an empty type id and
            // every save format the model offers, leaving icons, modules and display settings
            // unset.
            if (string.IsNullOrEmpty(file))
            {
                NullInit();
                return;
            }

            IniDocument doc = new IniDocument();
            // The INI document is read once here, and every later value comes from it or from
            // files beside it.
            doc.Load(file);

            string location = Path.GetDirectoryName(file);
            // Captions and tooltips come from a resource folder named after the configuration
            // file, so "C:\Actions\Mail.ini" reads strings for "Mail" under "C:\Actions".
            this.Name = ProjectUtility.LoadString(location, Path.GetFileNameWithoutExtension(file), "Caption");
            this.ExtensionUIModule = doc.GetValueAsString("Launch_Win", "ExtUIModule", string.Empty);
            this.ExtensionUIModule2 = doc.GetValueAsString("Launch_Win", "ExtUIModule2", string.Empty);
            this.ExtensionUIModule3 = doc.GetValueAsString("Launch_Win", "ExtUIModule3", string.Empty);
            this.ExtModule = doc.GetValueAsString("Launch_Win", "ExtActionModule", string.Empty);
            this.actionFactoryClassName = doc.GetValueAsString("Launch_Win", "ExtActionFactory", ActionFactoryClassName);
            // TypeId is required: a missing or malformed value makes the Guid constructor throw,
            // which aborts the whole store, because the store builds every manager in its
            // constructor.
            this.TypeId = new Guid(doc.GetValueAsString("Launch", "TypeId", string.Empty));
            // Icons live in a subfolder named after the configuration file, so
            // "C:\Actions\Mail.ini" gives "C:\Actions\Mail\icon.png". The path is built whether or
            // not the file exists.
            this.IconFile = location + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(file) + Path.DirectorySeparatorChar + "icon.png";
            this.Icon32File = location + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(file) + Path.DirectorySeparatorChar + "icon32.png";
            this.Icon48File = location + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(file) + Path.DirectorySeparatorChar + "icon48.png";
            // A missing AcceptableFileTypes key falls back to the wildcard, which accepts every
            // format the model offers.
            var fileFormatFilter = doc.GetValueAsString("Launch", "AcceptableFileTypes", WildCard);
            this.supportedFileTypes = ParseAdiFileFormatFilter(fileFormatFilter, this.modelId);

            // Integer flags are read as booleans, so any nonzero value means true.
            this.CanDeleteFile = doc.GetValueAsInt("Launch", "CanDeleteFile", 0) != 0;
            this.OrderHint = doc.GetValueAsInt("Launch", "OrderHint", 0);
            this.DestinationSelectionToolDisabled = doc.GetValueAsInt("Launch", "DestinationSelectionToolDisabled", 0) != 0;
            this.SimpleModeCaption = ProjectUtility.LoadString(location, Path.GetFileNameWithoutExtension(file), "SimpleModeCaption");
            this.TooltipString = ProjectUtility.LoadString(location, Path.GetFileNameWithoutExtension(file), "Tooltip");
            this.TooltipIcon = location + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(file) + Path.DirectorySeparatorChar + "tooltipicon.png";

            // Every action type loaded from a file gets the same Id of 900, so Id cannot tell
            // types apart; use TypeId instead.
            this.Id = 900;
            this.Enabled = true;
            // Saved user options keyed by the type id string override the defaults from the file.
            // Without them the type is visible, is never counted as used, and sorts by its own
            // OrderHint.
            if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(this.TypeId.ToString()))
            {
                this.IsVisible = AppGlobalSettings.Instance.ActionOptions[this.TypeId.ToString()].Visible;
                this.DisplayOrder = AppGlobalSettings.Instance.ActionOptions[this.TypeId.ToString()].OrderHint;
                this.UsageFrequency = AppGlobalSettings.Instance.ActionOptions[this.TypeId.ToString()].UsageFrequency;
            }
            else
            {
                this.IsVisible = true;
                this.DisplayOrder = this.OrderHint;
                this.UsageFrequency = 0;
            }
        }

        /// <summary>
        /// Initializes a new instance of the ActionManager class.
        /// For special buildtin function.
        /// </summary>
        /// <param name="typeId">Action type id.</param>
        /// <param name="name">Action name.</param>
        /// <param name="modelId">modelId.</param>
        public ActionManager(Guid typeId, string name, int modelId)
        {
            this.modelId = modelId;
            this.Name = name;
            this.TypeId = typeId;
            // Built-in types accept every format the model offers. Enabled, IsVisible and
            // DisplayOrder stay at their default values of false and zero.
            this.supportedFileTypes = ProjectUtility.GetAvailableSaveFormats(modelId);
        }

        /// <summary>
        /// Gets a value indicating whether gets whether it can create an empty action.
        /// </summary>
        public virtual bool CanCreateEmptyAction
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the second setting user interface module is registered.
        /// </summary>
        public bool HasUIExtension2
        {
            get
            {
                return !string.IsNullOrEmpty(this.ExtensionUIModule2);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the third setting user interface module is registered.
        /// </summary>
        public bool HasUIExtension3
        {
            get
            {
                return !string.IsNullOrEmpty(this.ExtensionUIModule3);
            }
        }

        /// <summary>
        /// Gets name of property to access simple mode caption.
        /// </summary>
        public string SimpleModeCaption { get; protected set; }

        /// <summary>
        /// Gets name of tooltip string.
        /// </summary>
        public string TooltipString
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets CanDeleteFile.
        /// </summary>
        public bool CanDeleteFile
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the file name which stores an icon picture.
        /// </summary>
        public string IconFile { get; protected set; }

        /// <summary>
        /// Gets the file name which stores an icon picture.
        /// </summary>
        public string TooltipIcon { get; protected set; }

        /// <summary>
        /// Gets a module name
        /// </summary>
        public string ExtModule { get; protected set; }

        /// <summary>
        /// Gets a module name
        /// </summary>
        public string ExtensionUIModule { get; protected set; }

        /// <summary>
        /// Gets a second module name.
        /// </summary>
        public string ExtensionUIModule2 { get; protected set; }

        /// <summary>
        /// Gets a third module name.
        /// </summary>
        public string ExtensionUIModule3 { get; protected set; }

        /// <summary>
        /// Gets the name of an action
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Gets the Id of an action
        /// </summary>
        public int Id { get; protected set; }

        /// <summary>
        /// Gets the location of configration files.
        /// </summary>
        public string SettingBaseLocation { get; protected set; }

        /// <summary>
        /// Gets the identifier of an action type. This is used to specify the type of an action.
        /// </summary>
        public Guid TypeId { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the destination selection tool disabled.
        /// </summary>
        public bool DestinationSelectionToolDisabled { get; protected set; }

        /// <summary>
        /// Gets the file name which stores an icon picture for 32-size.
        /// </summary>
        public string Icon32File { get; protected set; }

        /// <summary>
        /// Gets the file name which stores an icon picture for 48-size.
        /// </summary>
        public string Icon48File { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether any setting user interface module is registered.
        /// </summary>
        public bool HasSettingUI
        {
            get
            {
                return !string.IsNullOrEmpty(this.ExtensionUIModule)
                    || !string.IsNullOrEmpty(this.ExtensionUIModule2)
                    || !string.IsNullOrEmpty(this.ExtensionUIModule3);
            }
        }

        /// <summary>
        /// Create action
        /// </summary>
        /// <param name="file">file name to store an action</param>
        /// <returns>Action object</returns>
        public virtual IAction CreateAction(String file)
        {
            // Without an action module no plug-in can be built, so the method returns null.
            if (!string.IsNullOrEmpty(this.ExtModule))
            {
                try
                {
                    // The module must expose the factory class named by ExtActionFactory in the
                    // file, or the default name. A failure to load it, or a factory of the wrong
                    // type, ends in a null return instead of an exception.
                    IActionFactory f = (IActionFactory)ProjectUtility.CreateInstance(this.ExtModule, this.actionFactoryClassName);
                    // The settings file must already exist; otherwise null is returned even when
                    // the factory loaded.
                    if ((f != null) && File.Exists(file))
                    {
                        return f.Create(this.TypeId, file);
                    }
                }
                catch (System.IO.FileLoadException)
                {
                }
                catch (BadImageFormatException)
                {
                }
                catch (System.IO.FileNotFoundException)
                {
                }
                catch (InvalidOperationException)
                {
                    // When the factory throws InvalidOperationException, the settings file is
                    // deleted before null is returned.
                    System.IO.File.Delete(file);
                }
                catch (InvalidCastException)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Create runner form
        /// </summary>
        /// <returns>IActionRunnerUI object</returns>
        public IActionRunnerUI CreateRunnerForm()
        {
            if (!string.IsNullOrEmpty(this.ExtensionUIModule))
            {
                try
                {
                    // The runner UI and the first setting form both come from ExtensionUIModule
                    // through the same factory class.
                    IActionSettingUIFactory f = (IActionSettingUIFactory)ProjectUtility.CreateInstance(this.ExtensionUIModule, "Mivolix.Action.SettingUIFactory");
                    if (f != null)
                    {
                        return f.CreateRunnerUI(this.TypeId);
                    }
                }
                catch (System.IO.FileLoadException)
                {
                }
                catch (BadImageFormatException)
                {
                }
                catch (System.IO.FileNotFoundException)
                {
                }
                catch (System.TypeLoadException)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Create setting control for DC.
        /// </summary>
        /// <returns>IActionSettingUI3 object</returns>
        public IActionSettingUI3 CreateSettingControl3()
        {
            if (!string.IsNullOrEmpty(this.ExtensionUIModule3))
            {
                try
                {
                    // The third-generation setting UI has its own module and factory class,
                    // independent of the first two.
                    IActionSettingUIFactory3 f = (IActionSettingUIFactory3)ProjectUtility.CreateInstance(this.ExtensionUIModule3, "Mivolix.Action.SettingUIFactory3");
                    if (f != null)
                    {
                        return f.Create(this.TypeId);
                    }
                }
                catch (System.IO.FileLoadException)
                {
                }
                catch (BadImageFormatException)
                {
                }
                catch (System.IO.FileNotFoundException)
                {
                }
                catch (System.TypeLoadException)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Create setting control.
        /// </summary>
        /// <returns>IActionSettingUI2 object</returns>
        [CLSCompliant(false)]
        public IActionSettingUI2 CreateSettingControl()
        {
            if (!string.IsNullOrEmpty(this.ExtensionUIModule2))
            {
                try
                {
                    // The second-generation setting UI uses ExtensionUIModule2 and its own factory
                    // class.
                    IActionSettingUIFactory2 f = (IActionSettingUIFactory2)ProjectUtility.CreateInstance(this.ExtensionUIModule2, "Mivolix.Action.SettingUIFactory2");
                    if (f != null)
                    {
                        return f.Create(this.TypeId);
                    }
                }
                catch (System.IO.FileLoadException)
                {
                }
                catch (BadImageFormatException)
                {
                }
                catch (System.IO.FileNotFoundException)
                {
                }
                catch (System.TypeLoadException)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Create form object.
        /// </summary>
        /// <returns>Form object</returns>
        public IActionSettingUI CreateSettingForm()
        {
            if (!string.IsNullOrEmpty(this.ExtensionUIModule))
            {
                try
                {
                    IActionSettingUIFactory f = (IActionSettingUIFactory)ProjectUtility.CreateInstance(this.ExtensionUIModule, "Mivolix.Action.SettingUIFactory");
                    if (f != null)
                    {
                        return f.Create(this.TypeId);
                    }
                }
                catch (System.IO.FileLoadException)
                {
                }
                catch (BadImageFormatException)
                {
                }
                catch (System.IO.FileNotFoundException)
                {
                }
                catch (System.TypeLoadException)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Gets an enumerator of Action project.
        /// </summary>
        public IEnumerable<ActionProject> Actions
        {
            // The list is yielded lazily. Calling SetActions while a caller is still enumerating
            // makes the List enumerator throw.
            get
            {
                foreach (var action in this.actions)
                {
                    yield return action;
                }
            }
        }

        /// <summary>
        /// Gets this ActionManager requires saving.
        /// </summary>
        public bool IsSaveReuired
        {
            get
            {
                // Indicate to ignore onetime print execution
                return this.TypeId != PrintActionTypeId;
            }
        }

        /// <summary>
        /// Set all actions
        /// </summary>
        /// <param name="newActions">new actions</param>
        public void SetActions(ActionProject[] newActions)
        {
            // The old list is always cleared, so passing null leaves the manager with no actions.
            this.actions.Clear();
            if (newActions != null)
            {
                this.actions.AddRange(newActions);
            }
        }

        /// <summary>
        /// Return true if this action can handle specified file format.
        /// </summary>
        /// <param name="currentFormat">A file format to check</param>
        /// <returns>true if this action can handle specified file format.</returns>
        public bool IsSupported(SaveFormat currentFormat)
        {
            // The check uses the parsed list from construction, so "JPEG,PDF" accepts JPEG and
            // rejects PNG.
            return Array.FindIndex(
                    this.GetSupportedFileFormat(),
                    delegate(SaveFormat value)
                        {
                            return value == currentFormat;
                        })
                >= 0;
        }

        /// <summary>
        /// Gets a value indicating whether Onetime action support by checking icon32.png file existence.
        /// </summary>
        public bool IsOnetimeActionSupported
        {
            get
            {
                // Support is decided only by whether icon32.png exists on disk, and this is
                // checked again on every read.
                return System.IO.File.Exists(this.Icon32File);
            }
        }

        /// <summary>
        /// Parse filter string and returns SaveFormat[] object.
        /// </summary>
        /// <param name="fileFormatFilter">filter string(JPEG|PDF . . .)</param>
        /// <param name="modelId">model id</param>
        /// <returns>file format object list</returns>
        public static SaveFormat[] ParseAdiFileFormatFilter(string fileFormatFilter, int modelId)
        {
            SaveFormat[] all = ProjectUtility.GetAvailableSaveFormats(modelId);
            string[] formatNames = new string[] { "JPEG", "PDF", "BMP", "TIFF", "MultiTiff", "PNG", "DOCX", "XLSX", "PPTX" };

            // Split always returns at least one element, even for an empty string, so an empty
            // filter yields an empty array, not all formats.
            string[] filters = fileFormatFilter.Split(',');
            if (filters.Length == 0)
            {
                return all;
            }

            // Only a leading "*" means every format. "PDF,*" accepts PDF alone, because "*" is not
            // a known name.
            if (filters[0] == WildCard)
            {
                return all;
            }

            List<SaveFormat> result = new List<SaveFormat>();
            foreach (var item in filters)
            {
                // Names are trimmed and compared without regard to case, so " pdf" matches PDF.
                // Unknown names are dropped, and duplicates are kept.
                string f = item.Trim();
                int index = Array.FindIndex(
                    formatNames,
                    delegate(string value)
                        {
                            return string.Compare(value, f, StringComparison.OrdinalIgnoreCase) == 0;
                        });

                if (index >= 0)
                {
                    // This relies on each name in the table matching a SaveFormat enum member
                    // exactly. The result is not limited to the formats the model offers.
                    result.Add((SaveFormat)Enum.Parse(typeof(SaveFormat), formatNames[index]));
                }
            }

            return result.ToArray();
        }

        private void NullInit()
        {
            this.Name = global::DocumentCaptureCore.Properties.Resources.Label_TakeNoAction;
            this.TypeId = Guid.Empty;
            // The "no action" entry accepts every format so it can apply to any output.
            this.supportedFileTypes = ProjectUtility.GetAvailableSaveFormats(this.modelId);
        }

        /// <summary>
        /// Return supported file formats from the action.
        /// </summary>
        /// <returns>A string array to express file types.</returns>
        public SaveFormat[] GetSupportedFileFormat()
        {
            return this.supportedFileTypes;
        }

        #region AppOption4 methods

        /// <summary>
        /// Gets or sets whether it enables the action.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the order hint.
        /// </summary>
        public int OrderHint { get; set; }

        /// <summary>
        /// Gets or sets whether it visibles the action.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Gets or sets the display order (new order hint).
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Gets or sets the usage frequency.
        /// </summary>
        public int UsageFrequency { get; set; }
        #endregion       
    }
}
