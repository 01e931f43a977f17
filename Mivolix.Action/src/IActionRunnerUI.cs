using System;
using System.Windows.Forms;

namespace Mivolix.Action
{
    /// <summary>
    /// A dialog of a plug-in that lets the user pick one of its saved actions before it runs.
    /// </summary>
    public interface IActionRunnerUI : IDisposable
    {
        /// <summary>
        /// Gets or sets the action chosen in the dialog.
        /// </summary>
        IAction SelectedAction { get; set; }

        /// <summary>
        /// Shows the dialog; OK means SelectedAction is to be run.
        /// </summary>
        DialogResult ShowSetting(IWin32Window owner);
    }
}
