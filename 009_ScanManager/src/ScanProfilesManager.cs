using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ScanManager
{
    /// <summary>
    /// The scan settings (profiles) kept for a scanner model, one "*.scp" file each in the model's
    /// profile folder. The automatic and the batch (push-button) settings are the files
    /// "Auto.scp" and "BatchJob.scp"; without such a file the driver's own settings are used.
    /// </summary>
    public static class ScanProfilesManager
    {
        private const string ProfileExtension = ".scp";
        private const string AutoModeProfile = "Auto";
        private const string BatchJobModeProfile = "BatchJob";

        /// <summary>
        /// The saved profiles of the model, by name, without the automatic and batch settings.
        /// </summary>
        public static IEnumerable<ScanSetting> GetProfiles(DeviceInfo device)
        {
            var folder = SpecialPath.GetDeviceScanProfilePath(device);
            return Directory.GetFiles(folder, "*" + ProfileExtension)
                .Select(file => new { file, name = Path.GetFileNameWithoutExtension(file) })
                .Where(p => p.name != AutoModeProfile && p.name != BatchJobModeProfile)
                .OrderBy(p => p.name)
                .Select(p => new ScanSetting(p.file) { Name = p.name })
                .ToList();
        }

        public static ScanSetting GetAutoModeScanSetting(DeviceInfo device)
        {
            return GetNamedSetting(device, AutoModeProfile);
        }

        public static ScanSetting GetBatchJobModeScanSetting(DeviceInfo device)
        {
            return GetNamedSetting(device, BatchJobModeProfile);
        }

        /// <summary>
        /// The named profile file of the model; without one, a setting that resets the driver to
        /// its defaults.
        /// </summary>
        private static ScanSetting GetNamedSetting(DeviceInfo device, string name)
        {
            var file = Path.Combine(SpecialPath.GetDeviceScanProfilePath(device), name + ProfileExtension);
            if (File.Exists(file))
            {
                return new ScanSetting(file) { Name = name };
            }
            return new ScanSetting { Name = name, NeedReset = true };
        }
    }
}
