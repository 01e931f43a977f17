using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ScanManager
{
    /// <summary>
    /// Page files arrive from the scanner driver while it scans (PushBackQueue) and are handed to
    /// the image view one by one, text-enhanced first when the model asks for it (DDE). The task
    /// of StartImageProcess ends after NotifyFinishScan, once every page is processed: it gives
    /// the number of pages, -1 when memory ran out and -2 for a 16-bit image.
    /// </summary>
    public class ScannedImageQueue
    {
        private readonly BlockingCollection<string> files = new BlockingCollection<string>();
        private readonly int modelId;
        private readonly int ddeId;
        private readonly int ddeAdvanced;

        public ScannedImageQueue(int modelId, int ddeId, int ddeAdvanced)
        {
            this.modelId = modelId;
            this.ddeId = ddeId;
            this.ddeAdvanced = ddeAdvanced;
        }

        public void PushBackQueue(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && !files.IsAddingCompleted)
            {
                files.Add(fileName);
            }
        }

        public void NotifyFinishScan()
        {
            files.CompleteAdding();
        }

        public Task<int> StartImageProcess(IImageView view)
        {
            return Task.Run(() =>
            {
                int count = 0;
                foreach (var file in files.GetConsumingEnumerable())
                {
                    if (!File.Exists(file))
                    {
                        continue;
                    }
                    if (Is16Bit(file))
                    {
                        return -2;
                    }
                    var page = file;
                    if (ddeId != 0)
                    {
                        string enhanced;
                        int result = new ImageProcessor(modelId).ProcessTextEnahnce(file, ddeId, ddeAdvanced, out enhanced);
                        if (result == ImageProcessor.IMAGE_PROCESS_RESULT_MEM_ERROR)
                        {
                            return -1;
                        }
                        if (!string.IsNullOrEmpty(enhanced))
                        {
                            page = enhanced;
                        }
                    }
                    view?.AddImage(page, null, page == file ? null : file, new ImageEnhancedInfo { ModelId = modelId });
                    count++;
                }
                return count;
            });
        }

        private static bool Is16Bit(string file)
        {
            try
            {
                var format = BitmapFrame.Create(new Uri(file), BitmapCreateOptions.DelayCreation, BitmapCacheOption.None).Format;
                return format == PixelFormats.Gray16 || format == PixelFormats.Rgb48 || format == PixelFormats.Rgba64 || format == PixelFormats.Prgba64;
            }
            catch (NotSupportedException)
            {
                return false;
            }
        }
    }
}
