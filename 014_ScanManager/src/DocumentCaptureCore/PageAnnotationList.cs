using System.Collections.Generic;

namespace DocumentCaptureCore
{
    /// <summary>
    /// The annotations of the saved pages, in page order.
    /// </summary>
    public class PageAnnotationList
    {
        private readonly List<PageAnnotation> pages = new List<PageAnnotation>();

        public int PageCount
        {
            get { return this.pages.Count; }
        }

        public void AddPage(PageAnnotation page)
        {
            this.pages.Add(page);
        }

        /// <summary>
        /// An index outside the list gives null.
        /// </summary>
        public PageAnnotation GetPage(int index)
        {
            return (index >= 0 && index < this.pages.Count) ? this.pages[index] : null;
        }
    }
}
