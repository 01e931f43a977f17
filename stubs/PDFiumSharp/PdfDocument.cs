// Stand-in for PDFiumSharp's PdfDocument and PdfPage: a PDF opened by PDFium (PDFium.cs), its pages loaded
// one at a time as they are enumerated, with their size in points (1/72 inch).
using System;
using System.Collections.Generic;
using System.IO;

namespace PDFiumSharp
{
    public class PdfDocument : IDisposable
    {
        private IntPtr handle;

        public PdfDocument(string fileName, string password)
        {
            PDFium.Init();
            handle = PDFium.FPDF_LoadDocument(fileName, password);
            if (handle == IntPtr.Zero)
            {
                int error = PDFium.FPDF_GetLastError();
                if (error == PDFium.FPDF_ERR_PASSWORD)
                {
                    throw new UnauthorizedAccessException("The password of the PDF file is wrong.");
                }
                throw new IOException(string.Format("PDFium cannot open the PDF file (error {0}).", error));
            }
        }

        // Each page stays loaded until the enumeration moves on to the next one.
        public IEnumerable<PdfPage> Pages
        {
            get
            {
                int count = PDFium.FPDF_GetPageCount(handle);
                for (int i = 0; i < count; i++)
                {
                    var page = new PdfPage(PDFium.FPDF_LoadPage(handle, i), i);
                    try
                    {
                        yield return page;
                    }
                    finally
                    {
                        PDFium.FPDF_ClosePage(page.Handle);
                    }
                }
            }
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
            {
                PDFium.FPDF_CloseDocument(handle);
                handle = IntPtr.Zero;
            }
        }
    }

    public class PdfPage
    {
        internal PdfPage(IntPtr handle, int index)
        {
            if (handle == IntPtr.Zero)
            {
                throw new IOException(string.Format("PDFium cannot load page {0}.", index));
            }
            Handle = handle;
        }

        internal IntPtr Handle { get; }

        public double Width => PDFium.FPDF_GetPageWidth(Handle);

        public double Height => PDFium.FPDF_GetPageHeight(Handle);
    }
}
