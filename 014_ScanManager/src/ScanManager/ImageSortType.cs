using System;

namespace ScanManager
{
    /// <summary>
    /// Image Sort Type
    /// </summary>
    public enum ImageSortType
    {
		/// <summary>Sort by String </summary>
        String,

		/// <summary>Image Type</summary>
        ImageType,

		/// <summary>Size</summary>
        ImageSize
    }
}
