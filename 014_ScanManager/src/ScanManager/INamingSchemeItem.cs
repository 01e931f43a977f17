using System;
using Mivolix.DocumentCaptureCore.ImagingCore.Advanced;

namespace ScanManager 
{
	/// <summary>
	/// Interface of naming scheme for the smart naming
	/// </summary>
    public interface INamingSchemeItem : ICloneable
    {
		/// <summary>
		/// If true, sub folder is not created
		/// </summary>
        bool IsDirectory { get; }

		/// <summary>
		/// Types of naming
		/// </summary>
        Guid TypeId { get; }

		/// <summary>
		/// If true, naming uses imagemetadata
		/// </summary>
        bool IsImageMetadata { get; }		
        
		/// <summary>
		/// Sets parameter to naming
		/// </summary>
		/// <param name="key">key on naming</param>
		/// <param name="value">parameter</param>
		void SetProperty(string key, object value);

		/// <summary>
		/// Setting save to file
		/// </summary>
		/// <param name="document">file to be saved file name</param>
		/// <param name="sectionName">section name</param>
		void Save(IniDocument document, string sectionName);

		/// <summary>
		/// Setting load to file
		/// </summary>
		/// <param name="document">file to be loaded file name</param>
		/// <param name="sectionName">section name</param>
		void Load(IniDocument document, string sectionName);
	}
}
