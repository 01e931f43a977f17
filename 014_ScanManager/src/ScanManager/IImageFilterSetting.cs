using System;
using Mivolix.Imaging.Filter;
using Mivolix.DocumentCaptureCore.ImagingCore.Advanced;

namespace ScanManager 
{
    /// <summary>
    /// Defines the interface of the image processing filter setting.
    /// </summary>
    public interface IImageFilterSetting : ICloneable
    {
        /// <summary>
        /// Creates an instance of the Image Processing Filter containing the Setting.
        /// </summary>
    	/// <returns>Returns an instance of the Image Processing Filter.</returns>
    	IImageFilter CreateFilter();

        /// <summary>
        /// Gets the GUID indicating the image processing filter setting type.
        /// </summary>
        Guid TypeId { get; }

        /// <summary>
        /// Saves the setting to the file.
        /// </summary>
        void Save(string fileName, string sectionName);
        
        /// <summary>
        /// Fetches value from file.
        /// </summary>
        void Load(string fileName, string sectionName);

        /// <summary>
        /// Generates id to be uniquely identified for each settings.
        /// </summary>
        void CreateUniqueIndexKey();
        /// <summary>
        /// Gets index for this setting.
        /// </summary>
        Guid IndexKey { get; }
    }
}
