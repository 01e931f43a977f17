using System.Collections.Generic;

namespace ScanManager
{
    /// <summary>
    /// The scanner chosen for this session: its device information, the settings kept for it,
    /// what it can do, and the destinations (actions) available with it.
    /// </summary>
    public class ProjectManager
    {
        public ProjectManager(DeviceInfo device, DeviceSettings deviceSettings, DeviceCapability deviceCapability)
        {
            Device = device;
            DevSetting = deviceSettings;
            DevCap = deviceCapability;
        }

        public DeviceInfo Device { get; }

        public DeviceSettings DevSetting { get; }

        public DeviceCapability DevCap { get; }

        /// <summary>
        /// The destinations of this scanner's model; set by ScanController.InitializeAction.
        /// </summary>
        public ActionStore ActionDataStore { get; internal set; }

        /// <summary>
        /// Saved jobs of the scanner. ScanSmart keeps none; the list stays empty.
        /// </summary>
        public List<ProjectInfo> Projects { get; } = new List<ProjectInfo>();
    }
}
