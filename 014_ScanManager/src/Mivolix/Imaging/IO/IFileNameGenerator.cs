namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Gives the output path, without extension, for a page of the file being written; an empty
    /// string means the file is not to be saved.
    /// </summary>
    public interface IFileNameGenerator
    {
        string CreateFileName(int pageIndex);
    }
}
