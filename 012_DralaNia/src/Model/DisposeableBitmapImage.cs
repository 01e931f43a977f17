/*
 * Wraps a BitmapImage so holders can release it through IDisposable. PixelWidth and PixelHeight
 * read 0 once the image is released or when none was given. Dispose and the finalizer share one
 * path, guarded by a flag, that drops the reference and forces garbage collection.
 */
using System;
using System.Windows.Media.Imaging;

namespace DralaNia.Model
{
    public class DisposeableBitmapImage : IDisposable
    {
        BitmapImage _bitmapImage = null;
        bool _isDisposed = false;

        public BitmapImage BitmapImage
        {
            get { return _bitmapImage; }
        }

        public int PixelWidth
        {
            // Zero when the wrapped image is null.
            get { return BitmapImage?.PixelWidth ?? 0; }
        }

        public int PixelHeight
        {
            get { return BitmapImage?.PixelHeight ?? 0; }
        }

        public DisposeableBitmapImage(BitmapImage bmp)
        {
            this._bitmapImage = bmp;
        }

        ~DisposeableBitmapImage()
        {
            Dispose(false);
        }

        private void Dispose(bool isDisposing)
        {
            // The flag makes release run once, however many times Dispose or the finalizer call
            // it.
            if (_isDisposed)
            {
                return;
            }

            _bitmapImage = null;

            // The collect, wait and collect sequence lets objects freed by finalizers be reclaimed
            // by the second pass.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is skipped after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
    }
}
