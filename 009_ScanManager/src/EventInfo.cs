/*
 * Describes one scan event loaded from the [Event] section of an INI file: its ID, caption, icon,
 * show mask, default project and accepted projects. IsSupported decides whether a project fits the
 * event by combining the listed project IDs with bitmasks of acceptable project types. Two further
 * constructors copy an existing event under a new ID or build one directly from values. The copy
 * shares the template's arrays.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ScanManager
{
    public class EventInfo
    {
        private const string EventKey = "Event";
        private readonly int[] projectIDs;
        /// <summary>
        /// Starts as an empty array so the field is never null before a constructor assigns it.
        /// </summary>
        private readonly ProjectType[] acceptableTypeMasks = new ProjectType[0];
        
        public EventInfo(string fileName, int modelId)
        {
            var ini = new IniDocument();
            var ids = new List<int>();
            var acceptableTypes = new List<ProjectType>();

            ini.Load(fileName);

            Id = ini.GetValueAsInt(EventKey, "EventID", 0);

            /* Get the specified default project id depending on model id.
                If there's nothing, try to get the default id for DCU's 
                (without specified model like FF).If there's nothing as well,
                get the value in DefaultProject. */
            int defaultProjId = -1;
            // Default project lookup order for model 0x013A: "013A.DefaultProject", then
            // "DCU.DefaultProject", then "DefaultProject" with 0 as the last resort. At each step,
            // -1 marks a missing key. Model 0 skips the first step.
            if (modelId != 0)
            {
                defaultProjId = ini.GetValueAsInt(EventKey, modelId.ToString("X4", CultureInfo.InvariantCulture) + ".DefaultProject", -1);
            }

            if (defaultProjId == -1)
            {
                defaultProjId = ini.GetValueAsInt(EventKey, "DCU.DefaultProject", -1);
            }

            if (defaultProjId != -1)
            {
                DefaultProjectId = defaultProjId;
            }
            else
            {
                DefaultProjectId = ini.GetValueAsInt(EventKey, "DefaultProject", 0);
            }
            ShowMask = ProjectUtility.ReadHex(ini.GetValueAsString(EventKey, "Show", ""));
            
            // プロジェクトIDの列
            var projectIDStr = ini.GetValueAsString(EventKey, "Project", "");
            // "Project" must hold comma-separated decimal integers. An empty or non-numeric entry
            // makes int.Parse throw FormatException, and construction fails.
            foreach (var projectId in projectIDStr.Split(','))
            {
                ids.Add(int.Parse(projectId, CultureInfo.InvariantCulture));
            }
            this.projectIDs = ids.ToArray();

            var acceptableProjectTypeMaskValue = ini.GetValueAsString(EventKey, "AcceptableProjectType", "");
            // Each comma-separated entry is read through ProjectUtility.ReadHex and cast to a
            // ProjectType mask.
            foreach (var typeStr in acceptableProjectTypeMaskValue.Split(','))
            {
                acceptableTypes.Add((ProjectType)ProjectUtility.ReadHex(typeStr));
            }

            this.acceptableTypeMasks = acceptableTypes.ToArray();

            var iconFile = ini.GetValueAsString(EventKey, "Icon", "");
            // Without an Icon key, the icon defaults to "<EventInfoDir>\<INI file name without
            // extension>\icon.png".
            if (string.IsNullOrEmpty(iconFile))
            {
                iconFile = SpecialPath.EventInfoDir + "\\" + Path.GetFileNameWithoutExtension(fileName) + "\\" + "icon.png";
            }
            this.IconFile = iconFile;
            this.Name = ProjectUtility.LoadString(SpecialPath.EventInfoDir, System.IO.Path.GetFileNameWithoutExtension(fileName), "Caption");
        }

        /// <summary>
        /// Check if nID is custom profile id
        /// </summary>
        /// <param name="nID">id to check</param>
        /// <param name="target">profile id</param>
        /// <returns>true if nID is custom profile id, false otherwise</returns>
        public static bool IsCutomProjectId(int nID, int target)
        {
            // True only when the listed ID is 700 and the target is in 700–799. For example, (700,
            // 705) gives true, while (700, 800) and (705, 705) give false.
            return nID == 700 && (target >= 700 && target < 800);
        }

        // 対応ProjectTypeか確認
        private bool IsSupportedProjectType(int projectTypeMask)
        {
            var isSupported = false;

            // A project type matches when it shares at least one bit with any acceptable mask;
            // with no masks the result is false.
            foreach (var t in this.acceptableTypeMasks)
            {
                isSupported = ((int)t & projectTypeMask) != 0;
                if (isSupported)
                {
                    break;
                }
            }
            return isSupported;
        }

        public bool IsSupported(ProjectInfoBase pi)
        {
            // A listed ID of 0 accepts a project whose Id is 0 without any type check. Otherwise
            // the type must pass IsSupportedProjectType, and some listed ID must equal pi.Id or be
            // 700 with pi.Id in 700–799. Example: IDs {700} and an acceptable-type project with Id
            // 705 give true.
            if (pi == null) { return false; }

            // プロジェクトID("0"は全てのプロジェクトを示す)とProjectTypeを見る
            if (Array.FindIndex(this.projectIDs, n => { if (n == pi.Id && n == 0) { return true; } return false; }) >= 0 ||
                ( IsSupportedProjectType(pi.ProjectTypeMask) && 
                  (Array.FindIndex(this.projectIDs, n => { if (n != pi.Id || n != 0) { return (n == pi.Id || EventInfo.IsCutomProjectId(n, pi.Id)); } return true; }) >= 0 ) 
                )
              )
            {
                return true;
            }

            return false;
        }

        public EventInfo(EventInfo templateEvent, int eventId)
        {
            // The arrays are assigned by reference, so the copy and the template share the same
            // project ID and mask instances.
            this.projectIDs = templateEvent.projectIDs;
            this.acceptableTypeMasks = templateEvent.acceptableTypeMasks;
            this.IconFile = templateEvent.IconFile;
            this.Name = templateEvent.Name;
            this.ShowMask = templateEvent.ShowMask;
            this.DefaultProjectId = templateEvent.DefaultProjectId;

            this.Id = eventId;
        }

        public EventInfo(int eventId, string name, int[] supportedProjectId, ProjectType[] masks, int showMask, int defaultProjectId)
        {
            this.Id = eventId;
            this.Name = name;
            this.projectIDs = supportedProjectId;
            this.acceptableTypeMasks = masks;
            this.DefaultProjectId = defaultProjectId;
            this.ShowMask = showMask;
        }

        /// <summary>
        /// Caption of the event
        /// </summary>
        public string Name { get; private set; }

        public string IconFile { get; private set; }

        /// <summary>
        /// EventID
        /// </summary>
        public int Id { get; private set; }
        /// <summary>
        /// When loaded from INI, this comes from the "Show" key through ProjectUtility.ReadHex.
        /// </summary>
        public int ShowMask { get; private set; }

        public IEnumerable<int> SupportedProjectIds
        {
            get
            {
                // Guards against a null array, which the value constructor can receive.
                if (projectIDs == null)
                {
                    yield break;
                }

                foreach (var s in projectIDs)
                {
                    yield return s;
                }
            }
        }

        /// <summary>
        /// the default ProjectId
        /// </summary>
        public int DefaultProjectId { get; set; }
    }
}
