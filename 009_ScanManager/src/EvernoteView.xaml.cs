/*
 * Shows the panel that sends scanned images to an Evernote action, and holds the view model that
 * backs it. The constructor gives the view model to the shared base view, hides the save-settings
 * icons this panel does not use, and restores any saved action settings from disk. The send button
 * runs the transfer through TransferController. The action settings are written back to disk only
 * when the transfer returns 0. The view model keeps its notebook list in step with whichever
 * action is assigned to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Mivolix.Action;
using Mivolix.Action.Evernote;
using Mivolix.Action.EvernoteConnector;

namespace ScanManager
{
    /// <summary>
    /// EvernoteView.xaml の相互作用ロジック
    /// </summary>
    public partial class EvernoteView : ActionViewBase
    {

        /// <summary>
        /// Taken from ActionFactory, so InitializeView and the settings loader below identify the
        /// same action.
        /// </summary>
        public static readonly Guid evernoteActionGuid = ActionFactory.evernoteActionGuid;

        /// <summary>
        /// Created when the field is initialised, so the constructor can pass it to InitializeView
        /// before DataContext is set.
        /// </summary>
        private EvernoteViewModel viewModel = new EvernoteViewModel();
        private ProjectManager projectMgr;

        internal EvernoteView(ImageDatabase database, ProjectManager projectManager, EditMode editmode)
        {
            projectMgr = projectManager;
            InitializeComponent();
            // Photo mode counts as unsupported when the device capability object is null.
            InitializeView(viewModel, database, previewControl, evernoteActionGuid, false,editmode, projectManager.DevCap?.IsSupportPhotoMode ?? false);
            DataContext = viewModel;

            // These four settings switch off the directory, filename, file type and language icons
            // in the shared save-settings panel.
            viewModel.saveSettingsViewModel.ShowDirectoryIcon = Visibility.Collapsed;
            viewModel.saveSettingsViewModel.ShowFilenameIcon = Visibility.Collapsed;
            viewModel.saveSettingsViewModel.ShowFiletypeIcon = Visibility.Collapsed;
            viewModel.saveSettingsViewModel.languageIconVisibility = System.Windows.Visibility.Collapsed;

            // Both controls get the same save-settings view model instance, so an edit in one
            // shows in the other.
            saveSettingsControl.ViewModel = viewModel.saveSettingsViewModel;
            saveSettingDirectory.ViewModel = viewModel.saveSettingsViewModel;

            // When a settings file exists, the action built from it replaces the default action
            // the view model constructor created. Assigning it through ViewModel.Action also
            // refills the notebook list.
            if (System.IO.File.Exists(SpecialPath.EvernoteActionSettingPath()))
            {
                var action = new ActionFactory().Create(evernoteActionGuid, SpecialPath.EvernoteActionSettingPath());
                ViewModel.Action = action as EvernoteActionImpl;
            }

            // The icon is set only when the action data store has a manager registered for this
            // GUID.
            ActionManager actionManager = projectMgr.ActionDataStore.GetActionManager(ActionFactory.evernoteActionGuid);
            if (actionManager != null)
            {
                ViewModel.ActionIconImagePath = actionManager.Icon48File;
                ViewModel.SetActionIcon(actionManager);
            }

        }

        /// <summary>
        /// The setter also resets DataContext, so the bindings follow a replaced view model.
        /// </summary>
        public EvernoteViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                viewModel = value;
                DataContext = viewModel;
            }
        }

        /// <summary>
        /// The button stays disabled while the transfer is awaited, so a second click cannot start
        /// a second send.
        /// </summary>
        private async void sendButton_Click(object sender, RoutedEventArgs e)
        {

            sendButton.IsEnabled = false;
            // The format is read before the transfer runs, and that value is the one passed to
            // DidAction.
            SaveFormat cacheSaveFormat = viewModel.saveSettingsViewModel.SaveSettings.Format;
            // When WillSave declines, the button is re-enabled and nothing is sent.
            if (!this.WillSave(viewModel.saveSettingsViewModel.SaveSettings, viewModel.IsNeedSave))
            {
                sendButton.IsEnabled = true;
                return;
            }

            using (TransferController tc = new TransferController(Window.GetWindow(this), viewModel.Database, projectMgr, viewModel.saveSettingsViewModel.SaveSettings))
            {
                var result = await tc.DoAction(
                    Window.GetWindow(this),
                    ViewModel.Action,
                    viewModel,
                    viewModel.saveSettingsViewModel.SaveSettings,
                    viewModel.IsNeedSave);
                // Only a result of 0 writes the action settings file and calls DidAction. Any
                // other result leaves the stored settings as they were.
                if (result == 0)
                {
                    ViewModel.Action.Save(SpecialPath.EvernoteActionSettingPath());
                    DidAction(cacheSaveFormat, viewModel.IsNeedSave);
                }
                sendButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// This reads the current action directly. The view model constructor always assigns one,
        /// but a replaced Action or ViewModel could change that.
        /// </summary>
        public bool IsEnableAction()
        {
            return viewModel.Action.IsActionValid;
        }
    }


    /// <summary>
    /// Cloud用のViewModel
    /// </summary>
    public class EvernoteViewModel : ActionViewModelBase
    {
        private string iconpath;

        /// <summary>
        /// This is a plain List, so the UI learns of changes only through the "Notebooks"
        /// notification raised in the Action setter.
        /// </summary>
        public List<string> Notebooks { get; set; } = new List<string>();

        private EvernoteActionImpl evernoteAction;

        /// <summary>
        /// Assigns a default action, so evernoteAction is not null from construction onward.
        /// </summary>
        public EvernoteViewModel()
        {
            Action = new EvernoteActionImpl();
        }

        /// <summary>
        /// Reads and writes the notebook straight through to the action. It returns null when there
        /// is no action, and the setter raises the change even when there is no action to store the
        /// value.
        /// </summary>
        public string NotebookName
        {
            get
            {
                return evernoteAction?.NoteBook;
            }
            set
            {
                if (evernoteAction != null)
                {
                    evernoteAction.NoteBook = value;
                }
                RaisePropertyChanged("NotebookName");
            }
        }

        public EvernoteActionImpl Action
        {
            get { return evernoteAction; }
            set
            {
                // The value must not be null, because IsActionValid is read from it. Notebooks are
                // fetched only from a valid action, so an invalid one leaves the list empty. No
                // NotebookName change is raised here.
                Notebooks.Clear();
                if (value.IsActionValid)
                {
                    Notebooks.AddRange(value.GetNotebooks());
                }
                evernoteAction = value;
                RaisePropertyChanged("Notebooks");
            }
        }

        public string ActionIconImagePath
        {
            get
            {
                return iconpath;
            }
            set
            {
                iconpath = value;
                RaisePropertyChanged("ActionIconImagePath");
            }

        }
    }
}
