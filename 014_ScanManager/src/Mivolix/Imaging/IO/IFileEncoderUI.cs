using System;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// The settings dialog of one encoder and the settings it edits.
    /// </summary>
    public interface IFileEncoderUI
    {
        IFileEncoderSettings Settings { get; }

        /// <summary>
        /// Returns true when the user confirmed the dialog.
        /// </summary>
        bool ShowSetting(IntPtr owner);
    }

    /// <summary>
    /// Named encoder settings; the value types are int, bool or string.
    /// </summary>
    public interface IFileEncoderSettings
    {
        int Count { get; }

        string GetKey(int index);

        object GetValue(string key);

        void SetValue(string key, object value);
    }
}
