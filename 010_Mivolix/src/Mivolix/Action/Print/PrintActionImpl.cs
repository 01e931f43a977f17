/*
 * Prints queued image and PDF files on a named installed printer, one printed page per image frame
 * or PDF page. DoAction settles the printer name, may show a copy-count dialog loaded by
 * reflection, checks the printer is installed and applies stored device-mode bytes. It then builds
 * one renderer per queued file and starts the PrintDocument. Each PrintPage call draws the current
 * renderer's current page, then advances printedIndex or that renderer's own page cursor. Very
 * large bitmaps, or bitmaps GDI+ runs out of memory on, are drawn row by row by ImageRenderer.
 * Settings round-trip through ReadXml and WriteXml.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.ComponentModel;
using Microsoft.Win32;
using Mivolix.IO.Imaging;
using Mivolix.Action;
using Mivolix.Action.Print;
using PrintAction.Properties;

namespace Mivolix.Action.Print {
  
    [XmlRoot("PrintAction")]
    public class PrintActionImpl : IAction, IXmlSerializable {

        /// <summary>
        /// Opens the file again on every GetImage call. The first call counts frames along the
        /// first frame dimension, and every call selects the frame at currentIndex, so a
        /// multi-frame image yields one Bitmap per page.
        /// </summary>
        private class RenderImageInfo : IRenderImageInfo {
            public RenderImageInfo(string fileName) {
                this.FileName = fileName;
                this.HasMultiPage = false;
                this.currentIndex = 0;
                this.frameCount = 0;
            }

            public Bitmap GetImage() {
                // A new Bitmap is created on each call and handed to the caller, which disposes it
                // after drawing the page.
                Bitmap bmp = new Bitmap(this.FileName);
                if ( !this.isImageInit ) {
                    FrameDimension dimension = new FrameDimension(bmp.FrameDimensionsList[0]);
                    this.HasMultiPage = bmp.GetFrameCount(dimension) > 1;
                    this.currentIndex = 0;
                    this.frameCount = bmp.GetFrameCount(dimension);
                    this.isImageInit = true;
                }
                if ( this.HasMultiPage ) {
                    FrameDimension dimension = new FrameDimension(bmp.FrameDimensionsList[0]);
                    // Selecting the frame makes the returned Bitmap show page currentIndex; for
                    // example, after two NextImage steps the next call shows frame 2.
                    bmp.SelectActiveFrame(dimension, this.currentIndex);
                }
                return bmp;
            }

            /// <summary>
            /// Returns whether another frame exists after advancing. With 3 frames, successive
            /// calls return true, true, false; a single-frame image returns false at once, so the
            /// caller moves on to the next file.
            /// </summary>
            public bool NextImage() {
                if (this.HasMultiPage) {
                    this.currentIndex++;
                    return (this.currentIndex < this.frameCount);
                }
                return false;
            }

            private bool isImageInit = false;
            private int frameCount;
            private int currentIndex;

            public string FileName {
                get;
                protected set;
            }

            public bool HasMultiPage {
                get;
                protected set;
            }
        }

        /// <summary>
        /// Decodes the PDF once, on the first GetImage call, then renders the page at currentIndex
        /// on each call. The page is converted into a System.Drawing Bitmap through GetBitmap, and
        /// only the most recent page object is kept.
        /// </summary>
        private class PDFRenderImageInfo : IRenderImageInfo {
            public PDFRenderImageInfo(string fileName) {
                this.FileName = fileName;
                this.HasMultiPage = false;
            
                this.currentIndex = 0;
            }

            public Bitmap GetImage() {
                if ( !this.isImageInit ) {
                    // Decode file
                    try {
                        // Read errors are swallowed here; whatever page count the decoder then
                        // reports drives HasMultiPage and the page stepping.
                        this.decoder.ReadFile(this.FileName);
                    } catch (Exception) {
                    }

                    // Check pages
                    this.HasMultiPage = (this.decoder.PageCount > 1);
                    this.currentIndex = 0;

                    this.isImageInit = true;
                }

                // Dispose the page before making a new one (necessary to prevent memory leak)
                if (this.pdfPage != null)
                    ((IDisposable)this.pdfPage).Dispose();

                // The returned Bitmap holds its own copy of the page pixels made by GetBitmap, so
                // the caller can dispose it independently of pdfPage.
                this.pdfPage = this.decoder.GetImage(this.currentIndex);
                return PrintActionImpl.GetBitmap(this.pdfPage.Bitmap.Bitmap);
            }

            /// <summary>
            /// Bounded by the decoder's page count. A three-page PDF returns true, true, false; a
            /// one-page PDF returns false straight away.
            /// </summary>
            public bool NextImage() {
                if (this.HasMultiPage) {
                    this.currentIndex++;
                    return (this.currentIndex < this.decoder.PageCount);
                }
                return false;
            }

            private bool isImageInit = false;
            private PDFDecoder decoder = new PDFDecoder();

            private IPdfPage pdfPage;
            private int currentIndex;

            public string FileName {
                get;
                protected set;
            }

            public bool HasMultiPage {
                get;
                protected set;
            }
        }

        /// <summary>
        /// Draws a Bitmap into a pixel rectangle, either with Graphics.DrawImage or one destination
        /// row at a time through a scratch bitmap one pixel high. The row path is used for very
        /// large images, or after DrawImage throws OutOfMemoryException. On that path only one
        /// source row is locked at a time, and scaling is nearest-neighbour.
        /// </summary>
        private static class ImageRenderer {
            /// <summary>
            /// At 25 million pixels, a 5000 x 5000 image sits exactly on the limit and still goes
            /// through DrawImage. A 5001 x 5000 image takes the row path if its format is
            /// supported.
            /// </summary>
            private const int LargeImageSizeInPixels = 25000000;

            /// <summary>
            /// Formats the row copiers read directly. Any other format is converted to 24bpp as
            /// each row is locked by the fallback.
            /// </summary>
            private static bool CanRender(Bitmap bmp) {
		return (bmp.PixelFormat == PixelFormat.Format24bppRgb ||
                    bmp.PixelFormat == PixelFormat.Format32bppRgb ||
                    bmp.PixelFormat == PixelFormat.Format32bppArgb ||
                    bmp.PixelFormat == PixelFormat.Format8bppIndexed);
            }
            /// <summary>
            /// A null bitmap draws nothing. Exceptions from the fallback are swallowed, so a page
            /// can come out blank without any error reaching the caller.
            /// </summary>
            public static void DrawImage(Graphics g, Bitmap bmp, Rectangle rcImage) {

                if ( bmp == null ) {
                    return;
                }

                // A large image in a supported format skips DrawImage entirely. A large image in
                // any other format still tries DrawImage first.
                if ((bmp.Width * bmp.Height > LargeImageSizeInPixels) && CanRender(bmp)) {
                    rcImage = DrawWithCustomRender(g, bmp, rcImage);
                    return;
                }

                bool drawn = false;
                try {
                    // Only OutOfMemoryException switches to the fallback; any other exception from
                    // DrawImage goes to the caller.
                    g.DrawImage(bmp, rcImage);
                    drawn = true;
             
                }catch ( OutOfMemoryException ) {
                }

                try {
                    if (!drawn) {
                        rcImage = FallbackRender(g, bmp, rcImage);
                    }

                } catch (Exception ) {
                }
            }
            
            /// <summary>
            /// Supported formats are copied in their own format; everything else goes through the
            /// 24bpp conversion path.
            /// </summary>
            private static System.Drawing.Rectangle FallbackRender(Graphics g, Bitmap bmp, Rectangle rcImage) {

                if (CanRender(bmp)) {
                    rcImage = DrawWithCustomRender(g, bmp, rcImage);
                }

                else {
                    rcImage = DrawWithCustomRenderAs24bpp(g, bmp, rcImage);
                }

                return rcImage;
            }

            /// <summary>
            /// Both the scratch row and the locked source rows are 24bpp here, so GDI+ converts
            /// each source row as it is locked. Smoothing and text hints are switched off for the
            /// row draws and set back afterwards.
            /// </summary>
            private static System.Drawing.Rectangle DrawWithCustomRenderAs24bpp(Graphics g, Bitmap bmp, Rectangle rcImage) {
                SmoothingMode smoothingMode = g.SmoothingMode;
                System.Drawing.Text.TextRenderingHint textRenderingHint = g.TextRenderingHint;
                
                g.SmoothingMode = SmoothingMode.None;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
                
                // The scratch row is as wide as the destination rectangle and one pixel high. It
                // is disposed once every row has been drawn.
                using (Bitmap destLineBmp = new Bitmap(rcImage.Width, 1, PixelFormat.Format24bppRgb)) {
                    rcImage = Render24bppBigImage(g, bmp, rcImage, destLineBmp);
                }
                
                g.SmoothingMode = smoothingMode;
                g.TextRenderingHint = textRenderingHint;
                return rcImage;
            }

            private static System.Drawing.Rectangle DrawWithCustomRender(Graphics g, Bitmap bmp, Rectangle rcImage) {
                SmoothingMode smoothingMode = g.SmoothingMode;
                System.Drawing.Text.TextRenderingHint textRenderingHint = g.TextRenderingHint;
                
                g.SmoothingMode = SmoothingMode.None;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;

                // The scratch row shares the source pixel format, so the row copiers move bytes
                // across unchanged.
                using (Bitmap destLineBmp = new System.Drawing.Bitmap(rcImage.Width, 1, bmp.PixelFormat)) {
                    rcImage = RenderBigImage(g, bmp, rcImage, destLineBmp);
                }

                g.SmoothingMode = smoothingMode;
                g.TextRenderingHint = textRenderingHint;
                return rcImage;
            }

            /// <summary>
            /// Picks a row copier by bytes per pixel. Any format not listed draws nothing and
            /// returns the rectangle unchanged.
            /// </summary>
            private static System.Drawing.Rectangle RenderBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp) {
                switch (bmp.PixelFormat) {
                case PixelFormat.Format24bppRgb:
                    rcImage = Render24bppBigImage(g, bmp, rcImage, destLineBmp);
                    break;

                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppRgb:
                    rcImage = Render32bppBigImage(g, bmp, rcImage, destLineBmp);
                    break;

                case PixelFormat.Format8bppIndexed:
                    rcImage = Render8bppBigImage(g, bmp, rcImage, destLineBmp);
                    break;
                default:
                    break;
                }
                return rcImage;
            }

            /// <summary>
            /// Nearest-neighbour copy for indexed images. Destination row j reads source row j*H/h,
            /// and destination column i reads source column i*(W-1)/w. For example, a 1000-wide
            /// source drawn into 250 columns maps column 1 to source column 3 (999/250 rounded
            /// down). The palette is copied onto the scratch row so the indices keep their colours.
            /// </summary>
            private static System.Drawing.Rectangle Render8bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp) {
                int scaledWidth = rcImage.Width;
                int scaledHeight = rcImage.Height;
                // The four spare bytes cover stride padding, since a row's stride is rounded up to
                // a multiple of four and the whole stride is copied.
                byte[] srcBmpBuffer = new byte[bmp.Width + 4];
                byte[] destLineBmpBuffer = new byte[scaledWidth + 4];
                ColorPalette palette = bmp.Palette;
                destLineBmp.Palette = palette;

                for (int j = 0; j < scaledHeight; j++) {
                    BitmapData bmpData = null;
                    try {
                        // Only one source row is locked per destination row. For example, drawing
                        // a 4000-row image into 1000 rows locks source rows 0, 4, 8 and so on.
                        bmpData = bmp.LockBits(new Rectangle(0, ((j * bmp.Height) / scaledHeight), bmp.Width, 1),
                                              ImageLockMode.ReadOnly,
                                              bmp.PixelFormat);

                        System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, srcBmpBuffer, 0, bmpData.Stride);

                        for (int i = 0; i < scaledWidth; i++) {
                            int k = (i * (bmp.Width - 1)) / scaledWidth;
                            destLineBmpBuffer[i] = srcBmpBuffer[k];
                        }

                        BitmapData destData = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1), ImageLockMode.WriteOnly, destLineBmp.PixelFormat);
                        if ( destData != null ) {
                            System.Runtime.InteropServices.Marshal.Copy(destLineBmpBuffer, 0, destData.Scan0, destData.Stride);
                            destLineBmp.UnlockBits(destData);
                        }
                        // The row is drawn at offset j with equal source and destination sizes, so
                        // no further scaling happens here. A row whose copy or draw throws is
                        // skipped, and drawing continues with the next row.
                        g.DrawImage(destLineBmp, new Rectangle(rcImage.X, rcImage.Y + j, rcImage.Width, 1), new Rectangle(0, 0, rcImage.Width, 1), GraphicsUnit.Pixel);
                    } catch (Exception ) {
                    }

                    // The unlock sits outside the try, so the source row is released even when
                    // copying or drawing that row failed.
                    if (bmpData != null) {
                        bmp.UnlockBits(bmpData);
                    }
                }
                return rcImage;
            }

            /// <summary>
            /// Same nearest-neighbour walk as the 8bpp copier, with four bytes per pixel. For
            /// example, destination column 2 of 500 from a 2000-wide source reads source column 7
            /// (3998/500 rounded down), which starts at byte 28.
            /// </summary>
            private static System.Drawing.Rectangle Render32bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp) {

                int scaledWidth = rcImage.Width;
                int scaledHeight = rcImage.Height;
                // A 32bpp stride is exactly four bytes per pixel, so the extra four bytes are
                // slack.
                byte[] srcBmpBuffer = new byte[(bmp.Width * 4) + 4];
                byte[] destLineBmpBuffer = new byte[(scaledWidth * 4) + 4];

                for (int j = 0; j < scaledHeight; j++) {
                    BitmapData bmpData = null;
                    try {
                        bmpData = bmp.LockBits(new Rectangle(0, ((j * bmp.Height) / scaledHeight), bmp.Width, 1),
                                              ImageLockMode.ReadOnly,
                                              bmp.PixelFormat);

                        System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, srcBmpBuffer, 0, bmpData.Stride);

                        for (int i = 0; i < scaledWidth; i++) {
                            int k = ((i * (bmp.Width - 1)) / scaledWidth) * 4;
                            destLineBmpBuffer[i * 4] = srcBmpBuffer[k];
                            destLineBmpBuffer[(i * 4) + 1] = srcBmpBuffer[k + 1];
                            destLineBmpBuffer[(i * 4) + 2] = srcBmpBuffer[k + 2];
                            destLineBmpBuffer[(i * 4) + 3] = srcBmpBuffer[k + 3];
                        }

                        BitmapData destData = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1), ImageLockMode.WriteOnly, destLineBmp.PixelFormat);
                        if ( destData != null ) {
                            System.Runtime.InteropServices.Marshal.Copy(destLineBmpBuffer, 0, destData.Scan0, destData.Stride);
                            destLineBmp.UnlockBits(destData);
                        }
                        g.DrawImage(destLineBmp, new Rectangle(rcImage.X, rcImage.Y + j, rcImage.Width, 1), new Rectangle(0, 0, rcImage.Width, 1), GraphicsUnit.Pixel);
                    } catch (Exception ) {
                    }

                    if (bmpData != null) {
                        bmp.UnlockBits(bmpData);
                    }
                }
                return rcImage;
            }

            /// <summary>
            /// Always locks the source as 24bpp, whatever its own format, which is what lets the
            /// conversion path pass in any format. Column k starts at byte k*3. The +4 on the
            /// buffers covers the up-to-3 bytes of padding a 24bpp stride may carry.
            /// </summary>
            private static System.Drawing.Rectangle Render24bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp) {
                int scaledWidth = rcImage.Width;
                int scaledHeight = rcImage.Height;
                byte[] srcBmpBuffer = new byte[(bmp.Width * 3) + 4];
                byte[] destLineBmpBuffer = new byte[(scaledWidth * 3) + 4];

                for (int j = 0; j < scaledHeight; j++) {
                    BitmapData bmpData = null;
                    try {
                        bmpData = bmp.LockBits(new Rectangle(0, ((j * bmp.Height) / scaledHeight), bmp.Width, 1),
                                              ImageLockMode.ReadOnly,
                                              PixelFormat.Format24bppRgb);

                        System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, srcBmpBuffer, 0, bmpData.Stride);

                        for (int i = 0; i < scaledWidth; i++) {
                            int k = ((i * (bmp.Width - 1)) / scaledWidth) * 3;
                            destLineBmpBuffer[i * 3] = srcBmpBuffer[k];
                            destLineBmpBuffer[(i * 3) + 1] = srcBmpBuffer[k + 1];
                            destLineBmpBuffer[(i * 3) + 2] = srcBmpBuffer[k + 2];
                        }

                        BitmapData destData = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1), ImageLockMode.WriteOnly, destLineBmp.PixelFormat);
                        if ( destData != null ) {
                            System.Runtime.InteropServices.Marshal.Copy(destLineBmpBuffer, 0, destData.Scan0, destData.Stride);
                            destLineBmp.UnlockBits(destData);
                        }
                        g.DrawImage(destLineBmp, new Rectangle(rcImage.X, rcImage.Y + j, rcImage.Width, 1), new Rectangle(0, 0, rcImage.Width, 1), GraphicsUnit.Pixel);
                    } catch (Exception ) {
                    }

                    if (bmpData != null) {
                        bmp.UnlockBits(bmpData);
                    }
                }
                return rcImage;
            }
        }

        /// <summary>
        /// When empty or null, DoAction falls back to Name before validating the printer.
        /// </summary>
        public string DriverName { get; set; } = string.Empty;

        public bool ShowConfirmationScreen { get; set; }

        /// <summary>
        /// Raw device-mode bytes. DoAction copies them into unmanaged memory and hands them to
        /// PrinterSettings.SetHdevmode, and they are persisted as base64 with a byte count.
        /// </summary>
        public byte[] DeviceRawData { get; set; }

        /// <summary>
        /// SetParameter and DoAction clamp copies to 1..1000. Values from ReadXml or the dialog are
        /// clamped only when DoAction applies them.
        /// </summary>
        private const int MaxCopies = 1000;

        /// <summary>
        /// ShowDialog's result is compared as an int; 1 is DialogResult.OK in Windows Forms.
        /// </summary>
        private const int DialogResultOk = 1;

        public int Copies { get; set; }

        /// <summary>
        /// One renderer per queued file, rebuilt on each DoAction call. printedIndex points at the
        /// file currently being printed.
        /// </summary>
        private List<IRenderImageInfo> renderFiles = new List<IRenderImageInfo>();
        private int printedIndex;

        /// <summary>
        /// Filled by AddFile and replaced with an empty list at the end of every DoAction call,
        /// whether it succeeds or fails.
        /// </summary>
        private List<IFileInfo> sendFiles = new List<IFileInfo>();

        private PrintDocument printDocument = new PrintDocument();

        /// <summary>
        /// Set by Cancel or by a page error, reset at the start of DoAction, and read after each
        /// page to stop the job.
        /// </summary>
        private bool shouldCancel;

        public PrintActionImpl() {
            this.Copies = 1;

            this.Id = Guid.NewGuid();
        }

        /// <summary>
        /// Maps a WPF pixel format to a GDI+ format with the same bytes per pixel. Gray8 and
        /// Indexed8 become 8bpp indexed, Indexed1 and BlackWhite become 1bpp, and anything unlisted
        /// is treated as 32bpp.
        /// </summary>
        private static System.Drawing.Imaging.PixelFormat GetPixelFormat(System.Windows.Media.Imaging.BitmapSource source) {
            if (source.Format == System.Windows.Media.PixelFormats.Bgr24)
                return System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            if ((source.Format == System.Windows.Media.PixelFormats.Gray8) || (source.Format == System.Windows.Media.PixelFormats.Indexed8))
                return System.Drawing.Imaging.PixelFormat.Format8bppIndexed;
            if ((source.Format == System.Windows.Media.PixelFormats.Indexed1) || (source.Format == System.Windows.Media.PixelFormats.BlackWhite))
                return System.Drawing.Imaging.PixelFormat.Format1bppIndexed;
            return System.Drawing.Imaging.PixelFormat.Format32bppRgb;
        }

        /// <summary>
        /// Allocates a GDI+ bitmap of the same size, locks it for writing and lets the BitmapSource
        /// copy its pixels straight into the locked memory, using the GDI+ stride and a buffer of
        /// height times stride bytes. For example, a 100-pixel-wide Bgr24 source writes rows with a
        /// stride of 300. The source DPI is carried over so print scaling matches the original.
        /// </summary>
        public static Bitmap GetBitmap(System.Windows.Media.Imaging.BitmapSource source) {
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(source.PixelWidth, source.PixelHeight,
                                          GetPixelFormat(source));

            System.Drawing.Imaging.BitmapData data = bmp.LockBits(
              new System.Drawing.Rectangle(System.Drawing.Point.Empty, bmp.Size),
            System.Drawing.Imaging.ImageLockMode.WriteOnly, GetPixelFormat(source));

            source.CopyPixels(System.Windows.Int32Rect.Empty, data.Scan0, data.Height * data.Stride,
                              data.Stride);

            bmp.UnlockBits(data);
            bmp.SetResolution((float)source.DpiX, (float)source.DpiY);
            return bmp;
        }

        /// <summary>
        /// Prints one page per call: the current renderer's current frame. The finally block then
        /// advances the frame or the file, and HasMorePages stays true until printedIndex passes
        /// the last file. Example: with a two-frame first file and a single-frame second file, the
        /// calls print file 0 frame 0, file 0 frame 1, then file 1, and HasMorePages is false after
        /// the third call.
        /// </summary>
        private void pd_PrintPage(object sender, PrintPageEventArgs e) {

            string fileName = string.Empty;
            try {
                // A file that no longer exists is not an error. Nothing is drawn, a blank page is
                // still emitted, and the index still advances.
                if ((printedIndex >= 0) && (printedIndex < renderFiles.Count) &&
                    System.IO.File.Exists(renderFiles[this.printedIndex].FileName)) {

                    fileName = Path.GetFileName(renderFiles[this.printedIndex].FileName);
                    using (Bitmap bmp = renderFiles[this.printedIndex].GetImage()) { 
                        PointF offset = GetPageOffset(e.Graphics, bmp);
                        bool uiDrawnSucceeded = false;
                        try {
                            // The offset is negated, so an image slightly larger than the
                            // printable area is shifted up and left and sits centred over the
                            // margins.
                            RenderImage(e.Graphics, bmp, new PointF(-offset.X, -offset.Y));
                            uiDrawnSucceeded = true;
                        }catch (OutOfMemoryException) { 
                        }
                        // After an OutOfMemoryException the image is redrawn through
                        // ImageRenderer, into a rectangle sized for the printer DPI. For example,
                        // a 3000-pixel-wide 300 dpi bitmap on a 600 dpi device becomes 6000 device
                        // pixels wide.
                        if (!uiDrawnSucceeded) {
                            GraphicsUnit oldUnit = e.Graphics.PageUnit;
                            try {
                                 e.Graphics.PageUnit = GraphicsUnit.Pixel;
                                 float scaledWidth = (e.Graphics.DpiX * bmp.Width) / bmp.HorizontalResolution;
                                 float scaledHeight = (e.Graphics.DpiY * bmp.Height) / bmp.VerticalResolution;

                                 ImageRenderer.DrawImage(e.Graphics, bmp, new Rectangle((int)-offset.X, (int)-offset.Y, (int)Math.Ceiling(scaledWidth), (int)Math.Ceiling(scaledHeight)));
                             } finally {
                                // PageUnit is restored even when the fallback throws, so later
                                // drawing on this page uses the original unit.
                                e.Graphics.PageUnit = oldUnit;
                             } 
                        }
                    }
                }
 
            } catch (Exception ex) {
                // Any failure flags cancellation, so the finally block stops further pages. It is
                // rethrown with the file name appended to the message.
                shouldCancel = true;
                throw new ActionException(PrintAction.Properties.Resources.Message_Error_CannotPrintFile + Environment.NewLine  + fileName , ex);
            } finally {
     
                // Steps within a multi-frame file first, and moves to the next file only once
                // NextImage reports no frame is left.
                if (!renderFiles[this.printedIndex].NextImage()) {
                    this.printedIndex++;
                }

                e.HasMorePages = (this.printedIndex < (renderFiles.Count));
                if (shouldCancel) {
                    e.HasMorePages = false;
                }

                // Setting e.Cancel aborts the whole job, not just the page sequence.
                e.Cancel = this.shouldCancel;
            }
        }

        /// <summary>
        /// Measures how far an image, drawn at its own DPI, overhangs the visible area, converting
        /// the overhang to centimetres. If it is under 2 cm, half of it is returned so the image
        /// can be centred; larger overhangs give 0, and the image is clipped at the right or
        /// bottom. Example: at 600 dpi, an image 300 pixels wider than the visible area overhangs
        /// 1.27 cm, so offset X is 150.
        /// </summary>
        private static PointF GetPageOffset(Graphics g, Bitmap bmp) {
            PointF offset = new PointF(0, 0);
            GraphicsUnit oldUnit = g.PageUnit;
            // Pixel units make the clip bounds and the scaled image size comparable in device
            // pixels.
            g.PageUnit = GraphicsUnit.Pixel;
            float visibleWidth = g.VisibleClipBounds.Width;
            float visibleHeight = g.VisibleClipBounds.Height;
            float scaledWidth = (g.DpiX * bmp.Width) / bmp.HorizontalResolution;
            float scaledHeight = (g.DpiY * bmp.Height) / bmp.VerticalResolution;

            if (scaledWidth > visibleWidth && (((scaledWidth - visibleWidth) / g.DpiX) * 2.54f < 2)) {
                offset.X = (scaledWidth - visibleWidth) / 2;
            }
            if (scaledHeight > visibleHeight && (((scaledHeight - visibleHeight) / g.DpiX) * 2.54f < 2)) {
                offset.Y = (scaledHeight - visibleHeight) / 2;
            }
            g.PageUnit = oldUnit;
            return offset;
        }

        /// <summary>
        /// Draws at the bitmap's own resolution in pixel units, then reports progress as the share
        /// of files already finished. For example, printedIndex 1 of 4 files reports 25.
        /// </summary>
        private void RenderImage(Graphics g, Bitmap bmp, PointF offset) {
            GraphicsUnit oldUnit = g.PageUnit;
            try {
                g.PageUnit = GraphicsUnit.Pixel;
                g.DrawImage(bmp, offset);
            } finally {
                g.PageUnit = oldUnit;
            }

            if (this.ProgressChanged != null) {
                this.ProgressChanged(this, new ProgressChangedEventArgs(((this.printedIndex * 100) / this.renderFiles.Count), string.Empty));
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive comparison against the installed printer names; no match
        /// throws ActionException.
        /// </summary>
        private void ValidatePrinter() {
            bool found = false;
            foreach (string name in PrinterSettings.InstalledPrinters) {
                if (name == this.DriverName) {
                    found = true;
                    break;
                }
            }

            if (!found) {
                throw new ActionException(PrintAction.Properties.Resources.Message_Error_CannotFindPrinter);
            }
        }
       
        /// <summary>
        /// Loads a form from PrintActionUI.dll beside this assembly by reflection, presets TopMost,
        /// Copies and PrinterName, and shows it modally. OK copies the chosen count back; any other
        /// result throws a cancelled ActionException. A missing DLL or missing members raise one of
        /// the four caught exception types, which are swallowed, and printing continues with the
        /// current Copies.
        /// </summary>
        private void ShowPrintConfirmation() {
            string uiPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(typeof(PrintActionImpl)).Location), "PrintActionUI.dll");
            try {
                // If the type is not found in the DLL, nothing is shown and printing proceeds
                // silently.
                Type formType = System.Reflection.Assembly.LoadFrom(uiPath).GetType("PrintActionUI.PrintCountForm");
                if ( formType != null ) {
                    object formObj = Activator.CreateInstance(formType);
                    if ( formObj == null ) {
                        return;
                    }

                    formType.GetProperty("TopMost").SetValue(formObj, true, null);

                    System.Reflection.MethodInfo showDialogMethod = formType.GetMethod("ShowDialog", System.Type.EmptyTypes);
                    if ( showDialogMethod == null ) {
                        return;
                    }

                    System.Reflection.PropertyInfo copiesProp = formType.GetProperty("Copies");
                    copiesProp.SetValue(formObj, this.Copies, null);

                    formType.GetProperty("PrinterName").SetValue(formObj, this.DriverName, null);
                    // Copies are read back only on OK, and the value from the form is clamped
                    // later by DoAction.
                    if ((int)showDialogMethod.Invoke(formObj, null) == DialogResultOk) {
                        this.Copies = (int)copiesProp.GetValue(formObj, null);
                    } else {
                        throw new ActionException(PrintAction.Properties.Resources.Message_Error_Cancelled);
                    }
                }
            } catch (System.IO.IOException ) {
            } catch (System.Security.SecurityException ) {
            } catch (System.Reflection.TargetInvocationException ) {
            } catch (System.MissingMethodException ) {
            }
        }

        /// <summary>
        /// Files wait here until the next DoAction call and are dropped afterwards.
        /// </summary>
        public void AddFile(IFileInfo fileInfo) {
            sendFiles.Add(fileInfo);
        }

        /// <summary>
        /// The order matters. The printer name is settled before the dialog and the
        /// installed-printer check, cancellation is reset before any page, and renderers and copies
        /// are prepared before Print raises PrintPage for each page. ArgumentException and
        /// InvalidPrinterException are rethrown as ActionException, and the queued files are
        /// discarded whatever the outcome.
        /// </summary>
        public void DoAction() {
            try {
                // If for some reason there is nothing in this field use name
                if ( string.IsNullOrEmpty(this.DriverName) ) {
                    this.DriverName = this.Name;
                }

                if (this.ShowConfirmationScreen) {
                    this.ShowPrintConfirmation();
                }

                this.shouldCancel = false;

                this.ValidatePrinter();
                this.printDocument.PrintPage += new PrintPageEventHandler(this.pd_PrintPage);
                this.printDocument.PrinterSettings.PrinterName = this.DriverName;
                this.printDocument.DocumentName = this.DriverName;

                // Renderers left over from an earlier run are discarded before the new queue is
                // turned into renderers.
                this.renderFiles.Clear();

                if (this.DeviceRawData != null && this.DeviceRawData.Length > 0) {
                    // Set the per document settings in hDevMode
                    IntPtr memDevMode = System.Runtime.InteropServices.Marshal.AllocHGlobal(this.DeviceRawData.Length);

                    if (memDevMode != IntPtr.Zero) {
                        IntPtr pDevMode = Mivolix.Action.Print.UnsafeNativeMethods.GlobalLock(memDevMode);
                        System.Runtime.InteropServices.Marshal.Copy(this.DeviceRawData, 0, pDevMode, this.DeviceRawData.Length);
                        Mivolix.Action.Print.UnsafeNativeMethods.GlobalUnlock(memDevMode);

                        this.printDocument.PrinterSettings.SetHdevmode(memDevMode);
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(memDevMode);
                    }
                }

                foreach (IFileInfo file in sendFiles){
                    // Only the renderer type is chosen here; each file is opened when its page is
                    // printed.
                    renderFiles.Add(CreateRenderer(file.FileName));
                }
                // Clamps to 1..1000, for example 0 becomes 1 and 5000 becomes 1000, so the cast to
                // short cannot overflow.
                this.printDocument.PrinterSettings.Copies = (short)Math.Max(1, Math.Min(MaxCopies, this.Copies));
                // Reset so the first PrintPage call starts at the first file and its first frame.
                this.printedIndex = 0;
                this.printDocument.Print();
            } catch (ArgumentException e) {
                throw new ActionException(PrintAction.Properties.Resources.Message_Error_CannotPrint, e);
            } catch (InvalidPrinterException e) {
                throw new ActionException(PrintAction.Properties.Resources.Message_Error_CannotPrint, e);
            } finally { 
                // The queue is replaced rather than cleared, so each DoAction call consumes
                // exactly the files added before it, even when printing fails.
                sendFiles = new List<IFileInfo>();
            }
        }

        /// <summary>
        /// Only a .pdf extension, in any letter case because of ToLower, uses the PDF renderer. For
        /// example, "scan.PDF" goes to the PDF renderer and "scan.tif" goes to the GDI+ image
        /// renderer.
        /// </summary>
        private IRenderImageInfo CreateRenderer(string fileName) {
            if (System.IO.Path.GetExtension(fileName).ToLower() == ".pdf") {
                return new PDFRenderImageInfo(fileName);
            } else {
                return new RenderImageInfo(fileName);
            }
        }

        /// <summary>
        /// GetImage returns a new Bitmap for the current page, which the caller disposes. NextImage
        /// moves to the next page and returns false once the file has none left, which tells
        /// pd_PrintPage to move to the next file.
        /// </summary>
        private interface IRenderImageInfo {

            Bitmap GetImage();
            bool NextImage();

            string FileName {
                get;
            }

            bool HasMultiPage {
                get;
            }
        }

        #region IAction Members

        public Guid Id {
            get;
            set;
        }

        public string Name {
            get;
            set;
        }

        /// <summary>
        /// Serializes through WriteXml, overwriting the file; ActionFactory.Create reads such a
        /// file back through ReadXml.
        /// </summary>
        public void Save(string fileName) {
            XmlSerializer serializer = new XmlSerializer(typeof(PrintActionImpl));
            using (StreamWriter writer = new StreamWriter(fileName)) {
                serializer.Serialize(writer, this);
            }
        }

        /// <summary>
        /// Only "Copies" with a boxed int is honoured, clamped to 1..1000. Null values, empty
        /// names, other names and other value types are ignored, so a long 5 has no effect.
        /// </summary>
        public void SetParameter(string name, object value) {
            if (value == null || string.IsNullOrEmpty( name ) ) {
                return;
            }

            if (name == "Copies" && value.GetType() == typeof(int)) {
                this.Copies = Math.Max(1, Math.Min(MaxCopies, (int)value));
            }
        }

        /// <summary>
        /// Same identifier the factory accepts.
        /// </summary>
        public Guid TypeId {
            get { return new Guid("{4BC1135B-AFE0-483f-8B86-1F5DA1314D55}"); }
        }

        /// <summary>
        /// Only raises the flag, which pd_PrintPage reads when the current page ends; the return
        /// value is always true.
        /// </summary>
        public bool Cancel() {
            this.shouldCancel = true;
            return shouldCancel;
        }

        public event ProgressChangedEventHandler ProgressChanged;

        #endregion

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema() {
            return null;
        }

        /// <summary>
        /// Registers one handler per known element and lets ParseTree dispatch them. Elements may
        /// appear in any order, unknown ones are skipped, and any property that is absent keeps its
        /// constructor value, so a file with no Copies element leaves Copies at 1.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader) {
            Dictionary<string, XmlElementFoundEventHandler> readers = new Dictionary<string, XmlElementFoundEventHandler>();
            Version version = null;
            // Reads the start tag and the text, then SkipElement moves past the end tag so
            // ParseTree lands on the next sibling.
            readers.Add("Version", delegate {
                reader.ReadStartElement();
                string versionString = reader.ReadString();
                version = new Version(versionString);
                SerializationUtility.SkipElement(reader);
            });

            readers.Add("Name", delegate {
                this.Name = reader.ReadElementContentAsString();
            });

            readers.Add("Id", delegate {
                this.Id = new Guid(reader.ReadElementContentAsString());
            });

            readers.Add("Copies", delegate {
                this.Copies = reader.ReadElementContentAsInt();
            });

            readers.Add("DeviceRawData", delegate {
                // The bytecount attribute must be present and must equal the decoded length,
                // otherwise reading throws.
                int byteCount = int.Parse(reader.GetAttribute("bytecount"), CultureInfo.InvariantCulture);
                this.DeviceRawData = SerializationUtility.ReadElementContentsAsBaseEncodedBinary(reader, byteCount);
            });

            readers.Add("ShowConfirmationScreen", delegate {
                this.ShowConfirmationScreen = reader.ReadElementContentAsBoolean();
            });

            readers.Add("DriverName", delegate {
                this.DriverName = reader.ReadElementContentAsString();
            });

            SerializationUtility.ParseTree(reader, readers, "PrintAction");
        }

        /// <summary>
        /// Writes the elements in a fixed order using invariant culture. A null DeviceRawData is
        /// replaced by an empty array, so saving changes the property and emits bytecount 0. A null
        /// writer writes nothing.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer) {
            if (writer == null) {
                return;
            }

            writer.WriteElementString("Version", "1.1");
            writer.WriteElementString("Name", this.Name);
            writer.WriteElementString("Copies", this.Copies.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Id", this.Id.ToString("D"));
            if (this.DeviceRawData == null) {
                this.DeviceRawData = new byte[0];
            }
            SerializationUtility.WriteElementContentsAsBaseEncodedBinary(writer, "DeviceRawData", this.DeviceRawData);
            SerializationUtility.WriteBooleanElement(writer, "ShowConfirmationScreen", this.ShowConfirmationScreen);
            writer.WriteElementString("DriverName", this.DriverName);
        }
        #endregion
    }
}
