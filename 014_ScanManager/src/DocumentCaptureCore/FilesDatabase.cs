using DocumentCaptureCore;
using System.Collections.Generic;

namespace DocumentCaptureCore
{
    /// <summary>
    /// Hold the image files that will be transferred
    /// </summary>
    public class FilesDatabase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="files">File list that will be transferred</param>
        /// <param name="annotations">Annotation list that will be transferre</param>
        public FilesDatabase(IReadOnlyList<TargetFileInfo> files, PageAnnotationList annotations)
        {
            this.Files = files;
            this.FileAnnotations = annotations;
        }

        /// <summary>
        /// File list that will be transferred
        /// </summary>
        public IReadOnlyList<TargetFileInfo> Files { get; private set; }

        /// <summary>
        /// Annotation list that will be transferre
        /// </summary>
        public PageAnnotationList FileAnnotations { get; private set; }
    }
}
