/*
 * File naming settings that can be cloned, and saved or loaded by file and section.
 */
using System;
using Mivolix.DocumentCaptureCore.ImagingCore.Advanced;

namespace ScanManager
{

    public interface IFileNameSetting : ICloneable
    {
        void Save(string fileName);
        void Save(string fileName, string sectionName);
        void Load(string fileName, string sectionName);
    }
}
