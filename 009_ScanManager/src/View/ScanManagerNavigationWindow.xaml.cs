using DocumentCaptureCore;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Navigation;

namespace ScanManager
{
    /// <summary>
    /// The destinations: its first page is ActionSelectView, which navigates to the chosen
    /// destination's page; a destination that has finished closes the window (SilentClose).
    /// Started by the program (every launch mode but the normal one), it first scans with the
    /// scanner the command line named, with the paper size and sides its button asks for, and
    /// goes straight to the destination of that mode when there is one (the first scan from a
    /// button shows PushScanMessage). From the main window it takes the pages scanned there.
    /// </summary>
    public partial class ScanManagerNavigationWindow : NavigationWindow
    {
        private const string SettingKey = @"HKEY_CURRENT_USER\Software\MIVOLIX\MivolixScanManager\";
        private const string PushScanMessageShown = "FirstPushScanMessageShown";

        private readonly ScanController scanController;
        private readonly ActionSelectView actionSelectView = new ActionSelectView();
        private readonly ImagesRepresentation images;
        private bool isClosedSilently;

        /// <summary>Started by the program: scans first.</summary>
        public ScanManagerNavigationWindow()
            : this(new ScanController(), null, EditMode.Custom)
        {
            images = new ImagesRepresentation(null, scanController);
        }

        /// <summary>Offers the destinations for pages already scanned.</summary>
        internal ScanManagerNavigationWindow(ScanController scanController, ImageDatabase database, EditMode editMode)
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            this.scanController = scanController;
            actionSelectView.EditMode = editMode;
            actionSelectView.GoBack += (sender, e) => Close();
            if (database != null)
            {
                actionSelectView.SetScanController(scanController, database);
            }
            Navigate(actionSelectView);
        }

        /// <summary>True once a destination has finished and closed the window.</summary>
        public bool IsClosedSilently => isClosedSilently;

        /// <summary>Closes without asking.</summary>
        public void SilentClose()
        {
            isClosedSilently = true;
            Close();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (images == null)
            {
                ShowDestinationOfLaunch();
                return;
            }
            ShowFirstPushScanMessage();
            var settings = AppGlobalSettings.Instance;
            scanController.Initialize(images, this, settings.LastSelectedScannerDSName, settings.LastSelectedScannerAddress,
                settings.LastSelectedScannerSerialNumber, false, true);
            var projectManager = scanController.ProjectManager;
            if (projectManager?.Device == null
                || !NetworkProfileCheck.ConfirmBeforeScan(this, settings.LastSelectedScannerAddress))
            {
                SilentClose();
                return;
            }

            // The button's event number may set the paper size and the sides, as for the batch scan.
            bool? isDuplex = null;
            if ((projectManager.Device.ModifiedEvent & BatchScanWindow.EREQ_FEATURE_BIT_PAPERSIZE) != 0)
            {
                var paperSize = BatchScanWindow.GetPaperSizeIdFromEventNum(App.PushScanEventNumber);
                if (paperSize != DrvDocumentSize.kDrvDocumentSizeNone)
                {
                    projectManager.DevSetting.SelectedDocumentSize = paperSize;
                }
            }
            if ((projectManager.Device.ModifiedEvent & BatchScanWindow.EREQ_FEATURE_BIT_DUPLEX) != 0)
            {
                isDuplex = BatchScanWindow.GetDuplexScanParam(App.PushScanEventNumber);
            }

            Guid.TryParse(settings.SelectedScanProfileId, out var profileId);
            await scanController.StartScan(this, profileId, images, images, isDuplex);
            if (images.Database.ItemCount == 0)
            {
                SilentClose();
                return;
            }
            actionSelectView.SetScanController(scanController, images.Database);
            ShowDestinationOfLaunch();
        }

        /// <summary>The first scan from a scanner's button tells where that is set (once).</summary>
        private void ShowFirstPushScanMessage()
        {
            if (App.LaunchMode != App.ScanSmartLaunchMode.PushScanMode
                || Registry.GetValue(SettingKey, PushScanMessageShown, 0) is int shown && shown != 0)
            {
                return;
            }
            new PushScanMessage { Owner = this }.Show();
            Registry.SetValue(SettingKey, PushScanMessageShown, 1, RegistryValueKind.DWord);
        }

        /// <summary>The destination that the launch mode names (RegisterActionId), if any.</summary>
        private void ShowDestinationOfLaunch()
        {
            if (Guid.TryParse(AppGlobalSettings.Instance.TransferAfterScanningActionId, out var actionId))
            {
                actionSelectView.ShowActionView(actionId);
            }
        }

        /// <summary>
        /// Started by the program, closing drops the scanned pages, so it is asked first.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!isClosedSilently && images != null && images.Database.ItemCount > 0
                && MessageBox.Show(this, Properties.Resources.MESSAGE_CLOSE_APP, Properties.Resources.String_AppName,
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, ProjectUtility.GetMessageBoxOptions()) != MessageBoxResult.Yes)
            {
                e.Cancel = true;
            }
        }
    }
}
