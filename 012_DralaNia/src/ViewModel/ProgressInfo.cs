namespace DralaNia.ViewModel
{
    /// <summary>
    /// One progress report. Only the values set are applied; the others keep what the progress
    /// shows already.
    /// </summary>
    public class ProgressInfo
    {
        public string ProgressTitle { get; set; }
        public string ProgressText { get; set; }
        /// <summary>
        /// Path of the icon image, relative to the application's pack root.
        /// </summary>
        public string ProgressIcon { get; set; }
        public int? ProgressValue { get; set; }
        public bool? IsBusy { get; set; }
        public bool? IsIndeterminateProgress { get; set; }
        public bool? ShowCancelButton { get; set; }
        public bool? ShowCloseButton { get; set; }
    }
}
