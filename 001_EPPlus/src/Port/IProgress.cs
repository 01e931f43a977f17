namespace EPPlus.Port
{
    /// <summary>
    /// Back-port of the progress interface that .NET 4.5 added as System.IProgress&lt;T&gt;.
    /// </summary>
    public interface IProgress<in T>
    {
        void Report(T value);
    }
}
