using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DocumentCaptureCore;

namespace ScanManager
{
    /// <summary>
    /// Base page of the destination views (mail, print, OCR, cloud services): it shows the scanned
    /// pages in the view's preview, joins the view's "also save" check box to the view model,
    /// checks the save folder before an action (WillSave) and records the finished action
    /// (DidAction). The toolbar, back and help handlers of the views' XAML are here.
    /// </summary>
    public class ActionViewBase : Page
    {
        private const int FileNameHistoryMax = 10;
        private readonly PreviewControlViewModel previewViewModel = new PreviewControlViewModel();
        private ActionViewModelBase actionViewModel;
        private Guid actionId;

        public bool IsSupportPhotoMode { get; private set; }

        /// <summary>The destination works on this computer (mail, print, OCR) rather than in a cloud service.</summary>
        protected bool IsLocalDestination { get; private set; }

        protected EditMode EditMode { get; private set; }

        protected void InitializeView(ActionViewModelBase viewModel, ImageDatabase database, PreviewControl preview, Guid actionId, bool isLocalDestination,
            EditMode editMode, bool isSupportPhotoMode)
        {
            actionViewModel = viewModel;
            this.actionId = actionId;
            IsLocalDestination = isLocalDestination;
            EditMode = editMode;
            IsSupportPhotoMode = isSupportPhotoMode;
            viewModel.Database = database;

            if (preview != null && database != null)
            {
                previewViewModel.BindingControl(preview);
                previewViewModel.SetupImages(database, editMode == EditMode.Auto_Photo);
            }
            if (FindName("SaveCheck") is ToggleButton saveCheck)
            {
                BindingOperations.SetBinding(saveCheck, ToggleButton.IsCheckedProperty,
                    new Binding(nameof(ActionViewModelBase.IsNeedSave)) { Source = viewModel, Mode = BindingMode.TwoWay });
            }
        }

        /// <summary>
        /// Before an action: when the pages are also saved, the save folder must exist or be
        /// created. False stops the action.
        /// </summary>
        protected bool WillSave(SaveSetting saveSetting, bool isNeedSave)
        {
            if (!isNeedSave)
            {
                return true;
            }
            try
            {
                Directory.CreateDirectory(saveSetting.GetSaveFolder());
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                MessageBox.Show(Window.GetWindow(this), Properties.Resources.Message_SaveFileError, Properties.Resources.String_AppName,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                return false;
            }
        }

        /// <summary>
        /// After a finished action: counts the use of the destination, keeps the file name and the
        /// save settings when the pages were saved, reports the destination and closes the
        /// window.
        /// </summary>
        protected void DidAction(SaveFormat format, bool isSaved)
        {
            var settings = AppGlobalSettings.Instance;
            var key = actionId.ToString();
            if (settings.ActionOptions.ContainsKey(key))
            {
                settings.ActionOptions[key].UsageFrequency++;
            }
            else
            {
                settings.ActionOptions.Add(key, new ActionOption { Visible = true, UsageFrequency = 1 });
            }

            var saveSettings = actionViewModel?.saveSettingsViewModel.SaveSettings;
            if (isSaved && saveSettings != null)
            {
                var name = saveSettings.FileNamingScheme?.ToString();
                if (!string.IsNullOrEmpty(name))
                {
                    settings.FileNameHistory = new[] { name }
                        .Concat((settings.FileNameHistory ?? new string[0]).Where(n => n != name))
                        .Take(FileNameHistoryMax).ToArray();
                }
                saveSettings.Save(ApplicationUtility.GetSaveSettingPath());
            }

            try
            {
                GoogleAnalytics4Manager.GetInstance().SendDestination(new AnalyticsDestinationInfo
                {
                    Model = App.GA_LabelScanner,
                    Connection = App.GA_LabelConnection,
                    DestinationType = key,
                    FileType = format.ToString(),
                    SettingType = EditMode.ToString(),
                    DestinationCount = actionViewModel?.Database?.ItemCount ?? 0,
                }, true);
            }
            catch
            {
                // Usage reports never stop the application.
            }

            (Window.GetWindow(this) as ScanManagerNavigationWindow)?.SilentClose();
        }

        protected void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationUtility.HideToolBarOverflowGrip(sender);
        }

        protected void Back_Button_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService?.CanGoBack == true)
            {
                NavigationService.GoBack();
            }
        }

        protected void helpButton_Click(object sender, RoutedEventArgs e)
        {
            ApplicationUtility.ShowHelpOnBrowser(IsSupportPhotoMode);
        }
    }
}
