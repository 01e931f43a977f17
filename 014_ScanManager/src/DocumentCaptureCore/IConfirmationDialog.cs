using System;

namespace DocumentCaptureCore
{
    /// <summary>
    /// Defines the interface of a confirmation screen.
    /// </summary>
    public interface IConfirmationDialog : IDisposable
    {
        /// <summary>
        /// Gets a value that indicates whether the confirmation dialog is already closed or not.
        /// </summary>
        bool IsClosed { get; }

        /// <summary>
        /// Gets or sets the result of confirmation.
        /// </summary>
        ProcessResult ProcessResult { get; set; }

        /// <summary>
        /// Gets a value that indicates whether the confirmation dialog is visible or not.
        /// </summary>
        bool Visible { get; }
        /// <summary>
        /// Shows the confirmation.
        /// </summary>
        void ShowConfirmation();
        /// <summary>
        /// Closes the confirmation.
        /// </summary>
        void CloseConfirmation();
    }
}
