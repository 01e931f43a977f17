namespace ScanManager
{
    public interface IFileSystem
    {
        /// <summary>Determines whether the specified path exists.</summary>
        bool ExistsDirectory( string path );

        /// <summary>Determines whether the specified file exists.</summary>
        bool ExistsFile( string path );

        /// <summary>Creates all directories and subdirectories in the specified path unless they already exist.</summary>
        void CreateDirectory( string path );
    }
}
