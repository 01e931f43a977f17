/*
 * Keeps one ImagesRepresentation per session: every scan, delete, crop, combine or return from the
 * destinations changes its database, then ShowPages rebuilds the page items and the preview from
 * it. The buttons follow the page count and the list selection. The ScanController lives as long
 * as the window and outlasts sessions, while NewSession replaces the representation and
 * DataContext after a destination has finished. A later start through App.ArgsReceived reuses the
 * same scan and destination steps as the buttons.
 */
using DocumentCaptureCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ScanManager
{
    /// <summary>
    /// The window of a normal start: choose the scanner, scan (each scan adds its pages), look at
    /// the pages (PreviewControl), turn, delete, crop (CropView) or combine (StitchView) them,
    /// and go on to the destinations (ActionSelectView in a ScanManagerNavigationWindow). A
    /// later start of the program (a scanner's button) hands its arguments here
    /// (App.ArgsReceived): the window scans and goes on to the destinations.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly ScanController scanController = new ScanController();
        private readonly PreviewControlViewModel preview = new PreviewControlViewModel();
        /// <summary>
        /// The items are replaced on every ShowPages, so numbering restarts from 1: after deleting
        /// page "2" of three, the old page "3" is listed as "2".
        /// </summary>
        private readonly ObservableCollection<IImageDbItem> pages = new ObservableCollection<IImageDbItem>();
        /// <summary>
        /// Replaced by NewSession; Window_Closed purges the cache of the current one only.
        /// </summary>
        private ImagesRepresentation images;

        public MainWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            ProjectUtility.SetMessageBoxOptions(this);
            pageList.ItemsSource = pages;
            preview.BindingControl(previewControl);
            NewSession();
            App.ArgsReceived += App_ArgsReceived;
        }

        /// <summary>Starts again without pages.</summary>
        private void NewSession()
        {
            images = new ImagesRepresentation(null, scanController);
            DataContext = images;
            ShowPages();
        }

        private bool IsPhotoMode => images.GetEditMode() == EditMode.Auto_Photo;

        /// <summary>
        /// Ordered by page index, not by the order of selection: picking page 3 then page 1 gives
        /// [1, 3], so the first entry is the lowest page.
        /// </summary>
        private List<IImageDbItem> SelectedPages => pageList.SelectedItems.Cast<IImageDbItem>().OrderBy(page => page.Index).ToList();

        private void ShowPages()
        {
            pages.Clear();
            for (int i = 0; i < images.Database.ItemCount; i++)
            {
                pages.Add(new ScannedImageItem(images.Database, i));
            }
            // The preview is set up again with the database so it matches the new list.
            preview.SetupImages(images.Database, IsPhotoMode);
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            nextButton.IsEnabled = pages.Count > 0;
            // Crop needs exactly one selected page and combine exactly two; the click handlers
            // check again.
            cropButton.IsEnabled = pageList.SelectedItems.Count == 1;
            combineButton.IsEnabled = pageList.SelectedItems.Count == 2;
        }

        private void ShowScanner()
        {
            scannerName.Text = string.IsNullOrEmpty(scanController.DriverName) ? Properties.Resources.DEVICE_NONE : scanController.DriverName;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The scanner used last, or the scanner selection when there is none.
            var settings = AppGlobalSettings.Instance;
            // Done on Loaded, once the window exists to own any dialog the scanner selection
            // shows.
            scanController.Initialize(images, this, settings.LastSelectedScannerDSName, settings.LastSelectedScannerAddress,
                settings.LastSelectedScannerSerialNumber, true, false);
            ShowScanner();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only a window with pages asks; any answer but Yes keeps it open, and No is the
            // default.
            if (pages.Count > 0 && MessageBox.Show(this, Properties.Resources.MESSAGE_CLOSE_APP, Properties.Resources.String_AppName,
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, ProjectUtility.GetMessageBoxOptions()) != MessageBoxResult.Yes)
            {
                e.Cancel = true;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // App.ArgsReceived is static, so the handler is removed here or the event would keep
            // calling into the closed window.
            App.ArgsReceived -= App_ArgsReceived;
            preview.ReleaseBindingControl();
            images.Database.PurgeCache();
        }

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationUtility.HideToolBarOverflowGrip(sender);
        }

        private void ChangeScanner_Click(object sender, RoutedEventArgs e)
        {
            scanController.ShowDeviceSelecter(images, this, scanController.DriverName, AppGlobalSettings.Instance.LastSelectedScannerAddress, true);
            ShowScanner();
        }

        private async void Scan_Click(object sender, RoutedEventArgs e)
        {
            await ScanAsync();
        }

        /// <summary>Scans with the chosen scanner; true when pages were added.</summary>
        private async Task<bool> ScanAsync()
        {
            // Without a device the selection is offered first; if still none is chosen, nothing is
            // scanned.
            if (scanController.ProjectManager?.Device == null)
            {
                scanController.ShowDeviceSelecter(images, this, null, null, true);
                ShowScanner();
                if (scanController.ProjectManager?.Device == null)
                {
                    return false;
                }
            }
            if (!NetworkProfileCheck.ConfirmBeforeScan(this, AppGlobalSettings.Instance.LastSelectedScannerAddress))
            {
                return false;
            }

            // The count before scanning decides the result: 4 pages before and 7 after gives true,
            // while a cancelled scan that leaves 4 gives false.
            int pageCount = images.Database.ItemCount;
            // The button stays disabled during the scan and is enabled again even when StartScan
            // throws.
            scanButton.IsEnabled = false;
            try
            {
                Guid.TryParse(AppGlobalSettings.Instance.SelectedScanProfileId, out var profileId);
                await scanController.StartScan(this, profileId, images, images);
            }
            finally
            {
                scanButton.IsEnabled = true;
            }
            ShowPages();
            return images.Database.ItemCount > pageCount;
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            var view = new AppSettingView(scanController, true) { Owner = this };
            if (view.ShowDialog() == true)
            {
                // The actions are set up again only when the settings were accepted; the scanner
                // name is refreshed either way.
                scanController.InitializeAction();
            }
            ShowScanner();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            ApplicationUtility.ShowHelpOnBrowser(scanController.ProjectManager?.DevCap?.IsSupportPhotoMode ?? false);
        }

        private void PageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The preview follows the lowest selected page; with nothing selected it keeps its
            // current image.
            var first = SelectedPages.FirstOrDefault();
            if (first != null)
            {
                preview.SelectedImage = preview.Images.FirstOrDefault(image => image.Index == first.Index);
            }
            UpdateButtons();
        }

        private void RotateLeft_Click(object sender, RoutedEventArgs e)
        {
            Rotate(ImagesRepresentation.GetCounterClockwiseAngle);
        }

        private void RotateRight_Click(object sender, RoutedEventArgs e)
        {
            Rotate(ImagesRepresentation.GetClockwiseAngle);
        }

        /// <summary>The pages are turned when they are saved or sent.</summary>
        private void Rotate(Func<Rotation, Rotation> turn)
        {
            var selected = SelectedPages;
            foreach (var page in selected)
            {
                page.RotationAngle = turn(page.RotationAngle);
            }
            if (selected.Count > 0)
            {
                // The preview is rebuilt to show the new angles, which drops its selection, so the
                // first turned page is selected again.
                preview.SetupImages(images.Database, IsPhotoMode);
                preview.SelectedImage = preview.Images.FirstOrDefault(image => image.Index == selected[0].Index);
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            var selected = SelectedPages;
            if (selected.Count == 0 || MessageBox.Show(this, Properties.Resources.MESSAGE_DELETE_IMAGE, Properties.Resources.String_AppName,
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, ProjectUtility.GetMessageBoxOptions()) != MessageBoxResult.Yes)
            {
                return;
            }
            // Pages are removed from the highest index down, so a removal never shifts a page that
            // is still to be removed.
            foreach (var page in selected.OrderByDescending(page => page.Index))
            {
                images.Database.RemoveAt(page.Index);
            }
            ShowPages();
        }

        private void Crop_Click(object sender, RoutedEventArgs e)
        {
            var page = SelectedPages.FirstOrDefault();
            if (page == null)
            {
                return;
            }
            var view = new CropView(page) { Owner = this };
            // A cancelled dialog or a crop area of zero width or height changes nothing.
            if (view.ShowDialog() == true && view.ActualCroppedImageWidth > 0 && view.ActualCroppedImageHeight > 0)
            {
                RunEdit(new CropCommand(images.Database, page, images.GetEditMode(), view.CroppedAreaRect,
                    view.ActualCroppedImageWidth, view.ActualCroppedImageHeight, view.CropAngle));
                // The orientation chosen in CropView is applied after the crop has run.
                page.RotationAngle = view.CropOrientation;
                ShowPages();
            }
        }

        private void Combine_Click(object sender, RoutedEventArgs e)
        {
            var selected = SelectedPages;
            if (selected.Count != 2)
            {
                return;
            }
            // The pair is in page order, as SelectedPages gives it.
            var pair = new ObservableCollection<IImageDbItem>(selected);
            var view = new StitchView(pair, IsPhotoMode) { Owner = this };
            if (view.ShowDialog() == true)
            {
                RunEdit(new StichCommand(images.Database, pair, !view.IsHorizontal, images.GetEditMode()));
                ShowPages();
            }
        }

        /// <summary>Runs an edit of the image processor and tells when it failed.</summary>
        private void RunEdit(IImageCommand command)
        {
            string message = null;
            try
            {
                // Exceptions other than the ones caught below leave this method.
                command.DoCommand();
            }
            catch (OutOfMemoryException)
            {
                message = Properties.Resources.MESSAGE_MEMORY_ERROR;
            }
            catch (Exception e) when (e is ArgumentException || e is System.ComponentModel.Win32Exception)
            {
                // A failed edit, or no image processor to run.
                message = Properties.Resources.Message_Error_ImageProcess;
            }
            // At most one message per edit; the callers rebuild the list afterwards whether the
            // edit worked or not.
            if (message != null)
            {
                MessageBox.Show(this, message, Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Exclamation,
                    MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
            }
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            ShowDestinations();
        }

        /// <summary>
        /// The destinations for the pages; after a destination has finished, the window starts
        /// again without pages.
        /// </summary>
        private void ShowDestinations()
        {
            // With no pages there is nothing to send, so the destinations are not opened.
            if (images.Database.ItemCount == 0)
            {
                return;
            }
            var navigation = new ScanManagerNavigationWindow(scanController, images.Database, images.GetEditMode()) { Owner = this };
            // The destination views navigate in the application's main window and close it when done.
            Application.Current.MainWindow = navigation;
            try
            {
                navigation.ShowDialog();
            }
            finally
            {
                // Restored even when the dialog throws, so later dialogs again belong to this
                // window.
                Application.Current.MainWindow = this;
            }
            // A finished destination starts a new session without pages; otherwise the pages stay
            // and the list is rebuilt from the database.
            if (navigation.IsClosedSilently)
            {
                NewSession();
            }
            else
            {
                ShowPages();
            }
        }

        /// <summary>
        /// A later start of the program: with a scanner's button (a launch mode other than the
        /// normal one) the window scans with that scanner and goes on to the destinations, or
        /// straight to the destination the button names.
        /// </summary>
        private async void App_ArgsReceived(string[] args)
        {
            var mode = App.GetLauchMode(args);
            // The window comes to the front for every later start, the normal one included.
            Activate();
            if (mode == App.ScanSmartLaunchMode.NormalMode)
            {
                return;
            }
            // The action id stays registered for the scan and the destinations, then is set back
            // to normal below.
            App.RegisterActionId(mode);
            var settings = AppGlobalSettings.Instance;
            // The scanner is set up again only when the saved driver differs from the one in use.
            if (settings.LastSelectedScannerDSName != scanController.DriverName)
            {
                scanController.Initialize(images, this, settings.LastSelectedScannerDSName, settings.LastSelectedScannerAddress,
                    settings.LastSelectedScannerSerialNumber, true, true);
                ShowScanner();
            }
            // The destinations open only when the scan added pages.
            if (await ScanAsync())
            {
                ShowDestinations();
            }
            App.RegisterActionId(App.ScanSmartLaunchMode.NormalMode);
        }
    }
}
