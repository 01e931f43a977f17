namespace ScanManager
{
	public enum SubFolderSetting
	{
        /// <summary>No Create</summary>
		NoCreate = 0,
        
        /// <summary>Create Date named folder</summary>
        CreateDateNameFolder = 1,

        /// <summary>Create JobSeparator named folder</summary>
        CreateJobSeparatorNameFolder = 2
	}
}
