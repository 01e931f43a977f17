using Mivolix.Imaging.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using DocumentCaptureCore;

namespace ScanManager
{
  /// <summary>
  /// AppSetting_FileSaveCtrl.xaml
  /// </summary>
  public partial class AppSetting_FileSaveCtrl : System.Windows.Controls.UserControl
  {
    #region properties
    /// <summary>
    /// Gets the name of the header.
    /// </summary>
    /// <value>
    /// The name of the header.
    /// </value>
    public string HeaderName
    {
      get
      {
        return ScanManager.Properties.Resources.CONFIG_SCANNER_SETTING;
      }
    }
    /// <summary>
    /// Gets the header icon path.
    /// </summary>
    /// <value>
    /// The header icon path.
    /// </value>
    public string HeaderIconPath
    {
      get
      {
        return "..\\Resources\\launch_scan_bk.png";
      }
    }
    /// <summary>
    /// Gets the header active icon path.
    /// </summary>
    /// <value>
    /// The header active icon path.
    /// </value>
    public string HeaderActiveIconPath
    {
      get
      {
        return "..\\Resources\\launch_scan_bk.png";
      }
    }

    /// <summary>
    /// Set/Get Open Folder after Save
    /// </summary>
    public bool OpenFolderAfterSave
    {
      get
      {
        // Reads and writes the global setting directly, with no separate save step in this
        // control.
        return AppGlobalSettings.Instance.OpenFolderAfterSaving;
      }
      set
      {
        AppGlobalSettings.Instance.OpenFolderAfterSaving = value;
      }
    }
    /// <summary>
    /// Must be assigned before any format button is clicked; every handler reads and writes it.
    /// </summary>
    public SaveSetting SaveSetting { get; set; }
    #endregion
    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public AppSetting_FileSaveCtrl()
    {
      InitializeComponent();

      this.DataContext = this;
    }

    #endregion

    #region PrivateMethod

    private void JPEGSettingClicked(object sender, RoutedEventArgs e)
    {
      SaveFormat fileType = SaveFormat.JPEG;
      // Format is changed before the dialog and not restored when it is cancelled or no encoder UI
      // exists, so it keeps the last clicked format.
      SaveSetting.Format = SaveFormat.JPEG;
      IFileEncoderUI encoderUI = new FileEncodeManager().CreateEncoderUI(fileType);
      if (encoderUI != null)
      {
        //must sync data at first, otherwise the show setting will fail
        FileEncodeManager.SyncToUI(SaveSetting, encoderUI);
        // The dialog is owned by the hosting window, so the control must be in a window when
        // clicked. Settings are read back and saved only when it returns true.
        if (encoderUI.ShowSetting(new WindowInteropHelper(Window.GetWindow(this)).Handle))
        {
          FileEncodeManager.SyncFromUI(SaveSetting, encoderUI);
          SaveSetting.Save(ApplicationUtility.GetSaveSettingPath());
        }
      }
    }

    private void PDFSettingClicked(object sender, RoutedEventArgs e)
    {
      SaveFormat fileType = SaveFormat.PDF;
      SaveSetting.Format = SaveFormat.PDF;
      IFileEncoderUI encoderUI = new FileEncodeManager().CreateEncoderUI(fileType);
      if (encoderUI != null)
      {
        //must sync data at first, otherwise the show setting will fail
        FileEncodeManager.SyncToUI(SaveSetting, encoderUI);
        if (encoderUI.ShowSetting(new WindowInteropHelper(Window.GetWindow(this)).Handle))
        {
          FileEncodeManager.SyncFromUI(SaveSetting, encoderUI);
          SaveSetting.Save(ApplicationUtility.GetSaveSettingPath());
        }
      }
    }

    private void TiffSettingClicked(object sender, RoutedEventArgs e)
    {
      SaveFormat fileType = SaveFormat.TIFF;
      SaveSetting.Format = SaveFormat.TIFF;
      IFileEncoderUI encoderUI = new FileEncodeManager().CreateEncoderUI(fileType);
      if (encoderUI != null)
      {
        //must sync data at first, otherwise the show setting will fail
        FileEncodeManager.SyncToUI(SaveSetting, encoderUI);
        if (encoderUI.ShowSetting(new WindowInteropHelper(Window.GetWindow(this)).Handle))
        {
          FileEncodeManager.SyncFromUI(SaveSetting, encoderUI);
          SaveSetting.Save(ApplicationUtility.GetSaveSettingPath());
          //apply the same setting to multipage TIFF
          SaveSetting.Format = SaveFormat.MultiTiff;
          // Reads the same dialog values a second time under the multipage format, so Format is
          // left at MTIFF after this handler.
          FileEncodeManager.SyncFromUI(SaveSetting, encoderUI);
          SaveSetting.Save(ApplicationUtility.GetSaveSettingPath());
        }
      }
    }

    #endregion
  }
}
