/*
 * Declares a progress window that runs an assigned Action through StartAction, plus a factory
 * interface that creates such windows.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ScanManager
{
    public interface IProgressWindow
    {
        Action Action { get; set; }
        Task<int> StartAction();

        string ProgressTitle { get; set; }
        string ProgressText { get; set; }
        ProgressChangedEventHandler ProgressChanged { get; }
    }

    public interface IProgressWindowFactory
    {
        IProgressWindow CreateProgressWindow();
    }
}
