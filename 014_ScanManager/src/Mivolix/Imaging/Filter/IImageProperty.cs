namespace Mivolix.Imaging.Filter
{
    /// <summary>
    /// One result of a filter; keys such as "Text" and "SymbolType" give its data, unknown keys
    /// give null.
    /// </summary>
    public interface IImageProperty
    {
        object GetData(string keyName);
    }
}
