/*
 * Delegate types that let callers open, close or query the export menu, load or save data grid
 * status, and get the preview control or the receipt grid.
 */
using System.Windows.Controls;

namespace DralaNia.ViewModel
{
    public delegate void CloseExportMenuDelegate();
    public delegate void OpenExportMenuDelegate();
    public delegate bool IsExportMenuClosedDelegate();
    public delegate bool IsExportMenuOpenedDelegate();
    public delegate void LoadDataGridStatusDelegate();
    public delegate void SaveDataGridStatusDelegate();
    public delegate DralaNia.View.PreviewControl PreviewControlDelegate();
    public delegate DataGrid ReceiptDataGridDelegate();
}
