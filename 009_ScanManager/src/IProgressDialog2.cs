/*
 * Exposes total and downloaded sizes for progress, plus a read-only cancellation flag.
 */
namespace ScanManager
{
    public interface IProgressDialog2
    {
        long TotalSize { get; set; }

        long DownloadedSize { get; set; }

        bool IsCanceled { get; }
    }
}
