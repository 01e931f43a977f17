using System;
using System.Windows.Media;

namespace ScanManager
{
    /// <summary>
    /// Progress state shown to the user: title, text, icon and image describe the work, and the
    /// flags shape the dialog.
    /// </summary>
    public interface IProgressInfo
    {
        bool IsBusy { get; set; }
        string ProgressText { get; set; }
        string ProgressTitle { get; set; }
        ImageSource ProgressIcon { get; set; }

        /// <summary>
        /// Sets if progress bar is in determinate or indeterminate mode.
        /// </summary>
        bool IsIndeterminateProgress { get; set; }

        /// <summary>
        /// Set progress in percentage (0 to 100)
        /// </summary>
        int Progress { get; set; }

        /// <summary>
        /// Controls Cancel button visibility
        /// </summary>
        bool ShowCancelButton { get; set; }

        /// <summary>
        /// Controls Close button visibility
        /// </summary>
        bool ShowCloseButton { get; set; }


        /// <summary>
        /// A settable delegate property, not an event, so assigning replaces any handler already
        /// set instead of adding to it.
        /// </summary>
        EventHandler CancelRequested { get; set; }

        /// <summary>
        /// Image progress requires special handling. HasProgressImage exists for other objects to check if there is anything to display
        /// </summary>
        bool HasProgressImage { get; }
        ImageSource ProgressImage { get; set; }
    }
}
