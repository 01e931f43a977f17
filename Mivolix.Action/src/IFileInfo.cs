namespace Mivolix.Action
{
    /// <summary>
    /// A file handed to an action, with the properties the host attached to it.
    /// </summary>
    public interface IFileInfo
    {
        /// <summary>
        /// Gets the full path of the file.
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Gets a property of the file by name, such as "BaseFolder".
        /// </summary>
        object GetProperty(string name);
    }
}
