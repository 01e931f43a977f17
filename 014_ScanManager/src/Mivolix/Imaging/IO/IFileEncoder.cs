using System.ComponentModel;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Writes the added pages to one or more files; each file name comes from the name generator
    /// and each written file is reported to the name store.
    /// </summary>
    public interface IFileEncoder
    {
        event ProgressChangedEventHandler ProgressChanged;

        void AddFile(IImageFile imageFile);

        void Save(IFileNameGenerator nameSource, IFileNameStore nameStore);

        void SetEncoderProperty(string key, object value);
    }
}
