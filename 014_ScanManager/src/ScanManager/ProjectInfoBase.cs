/*
 * Holds the identity shared by every job (name, description, id, Uid, type mask, action and
 * project file path) and drives saving. Save sets ProjectFile and creates the support-data folder,
 * named after the Uid, next to that file. It then lets the derived SaveProperties fill an INI
 * document, writes the caption file, and writes the project file last. SupportDataDirectory and
 * CaptionFileName derive from ProjectFile, so both throw until a load or Save has set it.
 */
using System;
using System.IO;

namespace ScanManager
{
    public abstract class ProjectInfoBase
    {

        /// <summary>
        /// Written as ActionID whenever an Action is present. The action is then identified by its
        /// Uid and type id instead.
        /// </summary>
        protected const int NoActionId = -1;
        protected const string EventLaunchKey = "Event_Launch_Win";
        protected const string LaunchKey = "Launch";
        protected const int NullId = 0;

        public string Name { set; get; }
        public string Description { set; get; }
        public int Id { set; get; }
        public Guid Uid { get; protected set; }
        public int ProjectTypeMask { get; protected set; }
        public ActionProject Action { set; get; }
        public string ProjectFile { get; protected set; }

        protected string CaptionFileName
        {
            get
            {
                return Path.Combine(SupportDataDirectory, "String.def");
            }
        }

        /// <summary>
        /// For C:\Jobs\Scan.ini with Uid g this gives C:\Jobs\g. It throws
        /// InvalidOperationException while ProjectFile is null or empty.
        /// </summary>
        protected string SupportDataDirectory
        {
            get
            {
                if (String.IsNullOrEmpty(ProjectFile))
                {
                    throw new InvalidOperationException();
                }
                return Path.GetDirectoryName(ProjectFile) + Path.DirectorySeparatorChar + Uid.ToString();
            }
        }

        protected ProjectInfoBase()
        {
            // Each new job starts with its own Uid, which also names its support folder and
            // scan-setting file.
            Uid = Guid.NewGuid();
            Id = NullId;
            Action = new ActionProject();
            Name = "Job";
        }

        // for Clone
        protected ProjectInfoBase(ProjectInfoBase info)
        {
            // A clone never inherits the source Uid, so its files cannot collide with the
            // source's. ProjectFile is not copied, and the clone must be saved before its support
            // folder can be used.
            Uid = Guid.NewGuid();
            Id = info.Id;
            Action = info.Action;
            Name = info.Name;
            Description = info.Description;
            ProjectTypeMask = info.ProjectTypeMask;
        }

        public void Save(string fileName)
        {
            IniDocument doc = new IniDocument();
            // ProjectFile is set first because SupportDataDirectory depends on it. The folder is
            // created before SaveProperties, which writes files into it.
            ProjectFile = fileName;

            Directory.CreateDirectory(SupportDataDirectory);

            SaveProperties(doc);
            SaveCaptionString();

            doc.Save(fileName);
        }

        private void SaveCaptionString()
        {
            // With ProjectFile already set by Save, the property here returns a non-empty path
            // rather than throwing.
            if (!String.IsNullOrEmpty(SupportDataDirectory))
            {
                Directory.CreateDirectory(SupportDataDirectory);
            }

            string captionFile = CaptionFileName;
            IniDocument doc = new IniDocument();
            // The caption file always goes to String.def in the support folder, under the "String"
            // section that ProjectUtility.LoadString reads first.
            doc.SetValueAsString("String", "Caption", Name);
            doc.SetValueAsString("String", "Description", Description);
            doc.Save(captionFile);
        }

        protected virtual void SaveProperties(IniDocument document)
        {
            document.SetValueAsInt(LaunchKey, "ProjectID", Id);
            document.SetValueAsString(LaunchKey, "ProjectUid", Uid.ToString());
            // When Action is non-null, the later write replaces this value with NoActionId. The
            // saved ActionID then ends as -1, with ExtActionUid and ExtActionTypeId carrying the
            // action.
            document.SetValueAsInt(LaunchKey, "ActionID", Action.Id);
            // Mask 3 is written as "0x0003", the form the loader parses back with base 16.
            document.SetValueAsString(LaunchKey, "ProjectType", ProjectUtility.CreateHexString(ProjectTypeMask));
            document.SetValueAsString(LaunchKey, "ProjectVersion", "3.0");
            document.SetValueAsString(EventLaunchKey, "ProjectAppName", string.Empty);


            if (Action != null)
            {
                document.SetValueAsString(EventLaunchKey, "ExtActionUid", Action.Uid.ToString());
                document.SetValueAsString(EventLaunchKey, "ExtActionTypeId", Action.TypeId.ToString());
                document.SetValueAsInt(LaunchKey, "ActionID", NoActionId);
            }
        }

        protected void LoadCaptionString(string fileName)
        {
            string dir = Path.GetDirectoryName(fileName);
            string name = Path.GetFileNameWithoutExtension(fileName);
            // Captions saved by Save sit in the Uid-named folder. Without that folder, a folder
            // named after the project file is used, which is the layout of predefined jobs.
            if (Directory.Exists(dir + Path.DirectorySeparatorChar + Uid.ToString()))
            {
                name = Uid.ToString();
            }

            Name = ProjectUtility.LoadString(dir, name, "Caption");
            Description = ProjectUtility.LoadString(dir, name, "Description");
        }

    }
}
