namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Implemented by the PDF encoder: joins PDF and image files into one PDF.
    /// </summary>
    public interface IPDFEncoder
    {
        void Merge(string[] files, string file);
    }
}
