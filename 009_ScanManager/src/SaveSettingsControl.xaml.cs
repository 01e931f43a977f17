/*
 * Code-behind for a WPF save-settings panel that passes the user's choices to its view model. A
 * shared changedByInput flag marks text changes in the file-name combo box that come from the
 * user. Paste, typed text and Backspace/Delete set the flag. Only flagged changes, or undo/redo,
 * rebuild the naming scheme from the typed text. Choosing SPDF may call for an OCR download
 * confirmation, and the language combo opens a dialog that keeps a short list of recent language
 * sets. Keyboard focus that lands on the control itself is passed on to a neighbouring element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Path = System.IO.Path;

namespace ScanManager
{
    /// <summary>
    /// Interaction logic for SaveSettingsControl.xaml
    /// </summary>
    public partial class SaveSettingsControl : UserControl
    {
        /// <summary>
        /// Set by the paste, text-input and key handlers, then read and cleared in
        /// fileNameInputBox_TextChanged, so text the program sets (such as a picked history entry)
        /// does not replace NamingScheme.
        /// </summary>
        bool changedByInput = false;
        /// <summary>
        /// Assigning a new view model also resets DataContext, so the XAML bindings follow the
        /// replacement.
        /// </summary>
        public SaveSettingsControlViewModel ViewModel
        {
            get => viewModel; set
            {
                viewModel = value;
                DataContext = viewModel;
                UpdateLayout();
            }
        }

        SaveSettingsControlViewModel viewModel = new SaveSettingsControlViewModel();
        public SaveSettingsControl()
        {
            InitializeComponent();
            // The getter returns the field initialised below, so a default view model is bound
            // before any caller assigns one.
            this.DataContext = ViewModel;
        }
        private void SaveSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus raises GotFocus, whose handler opens the drop-down; closing it straight
            // afterwards keeps the list shut when the panel first appears.
            DataObject.AddPastingHandler(fileNameInputBox, OnPaste);
            fileNameInputBox.Focus();
            fileNameInputBox.IsDropDownOpen = false;
        }

        private void SaveSettingsControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DataObject.RemovePastingHandler(fileNameInputBox, OnPaste);
        }

        /// <summary>
        /// Pasted text does not go through PreviewTextInput, so the flag has to be set here for
        /// TextChanged to accept it.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            this.changedByInput = true;
        }
        private void fileTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.SaveFormat = (EnumInfoWithIconPath)fileTypeCombo.SelectedItem;

            if (ViewModel.SaveFormat.Value == (int)SaveFormat.SPDF)
            {
                // Because of short-circuiting, the download prompt appears only when OCR is
                // neither supported nor installed; declining it reverts the choice and clears the
                // PDF search-text option.
                if(!OcrEngineConfiguration.Instance.IsNuanceOcrSupported && !OcrEngineConfiguration.IsOCRComponentInstalled()
                    && !ScanController.ShowNuanceDownloadConfirmation(Window.GetWindow(this), ScanController.OCRCompType.Normal))
                {
                    // Setting SelectedIndex raises SelectionChanged again, so this handler runs
                    // for the first entry before the return below.
                    fileTypeCombo.SelectedIndex = 0;
                    ViewModel.SaveSettings.FileFormatSettings.SetData(SaveFormat.PDF, "HasSearchText", "False");
                    return;
                }

                // The OCR language chooser is visible only while SPDF is selected.
                ViewModel.IsShowLanguage = Visibility.Visible;
            }
            else
            {
                ViewModel.IsShowLanguage = Visibility.Collapsed;
            }

            // In case of PDF, reset the OCR option.
            if (ViewModel.SaveFormat.Value == (int)SaveFormat.PDF)
            {
                ViewModel.SaveSettings.FileFormatSettings.SetData(SaveFormat.PDF, "HasSearchText", "False");
            }
        }
        /// <summary>
        /// Input is blocked if it contains any character from Path.GetInvalidFileNameChars, or if
        /// the box already holds 64 or more characters. For example, with 64 characters present,
        /// typing "a" is marked handled and never reaches the text.
        /// </summary>
        private void fileNameInputBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                if (e.Text.IndexOf(c) >= 0)
                {
                    e.Handled = true;
                    return;
                }
                if (fileNameInputBox.Text.Length >= 64)
                {
                    e.Handled = true;
                }
            }
            this.changedByInput = true;
        }

        /// <summary>
        /// Picking a drop-down entry copies that entry's stored naming scheme into the view model.
        /// It then raises one of two notifications, depending on whether the entry is a suggestion
        /// or a history item.
        /// </summary>
        private void fileNameInputBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }
            FileNamingScheme scheme = new FileNamingScheme();

            if (fileNameInputBox.SelectedItem != null)
            {
                viewModel.NamingScheme = (fileNameInputBox.SelectedItem as SaveSettingsControlViewModel.FileComboItem).Value;
                if ((fileNameInputBox.SelectedItem as SaveSettingsControlViewModel.FileComboItem).historyOrSuggest.Equals(Properties.Resources.SAVE_SUGGESSTION))
                {
                    ViewModel.SelectRecommemdedFileNamePropertyChanged();
                }
                else
                {
                    ViewModel.InputBoxSelectionChangedPropertyChanged();
                }
            }
        }

        private void fileNameInputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }
            // Undo and redo bypass the input handlers that set the flag, so they are accepted on
            // their own.
            if (changedByInput || e.UndoAction == UndoAction.Undo || e.UndoAction == UndoAction.Redo)
            {
               
                FileNamingScheme scheme = new FileNamingScheme();
                if (!string.IsNullOrEmpty(fileNameInputBox.Text))
                {
                    // The extension check is case-insensitive, and a recognised extension is
                    // stripped. "Scan.PDF" becomes the fixed item "Scan", while "scan.txt" is kept
                    // whole as "scan.txt".
                    if (Path.GetExtension(fileNameInputBox.Text)?.ToLower() == ".pdf" ||
                        Path.GetExtension(fileNameInputBox.Text)?.ToLower() == ".jpg" ||
                        Path.GetExtension(fileNameInputBox.Text)?.ToLower() == ".jpeg" ||
                        Path.GetExtension(fileNameInputBox.Text)?.ToLower() == ".tiff" ||
                        Path.GetExtension(fileNameInputBox.Text)?.ToLower() == ".bmp" ||
                        Path.GetExtension(fileNameInputBox.Text)?.ToLower() == ".png")
                    {
                        scheme.Add(new FixedStringCharacterNamingItem(Path.GetFileNameWithoutExtension(fileNameInputBox.Text), false));
                    }
                    else
                    {
                        scheme.Add(new FixedStringCharacterNamingItem(fileNameInputBox.Text, false));
                    }
                   
                }
                // Empty text still assigns a scheme, one with no items.
                viewModel.NamingScheme = scheme;
                ViewModel.InputBoxTextChangedPropertyChanged();
            }
            // The flag is cleared whether or not this change was accepted, so the next change the
            // program makes is ignored.
            this.changedByInput = false;
        }

        /// <summary>
        /// Records the entry under the mouse pointer in HoveringComboItem, provided the item's
        /// content is a FileComboItem.
        /// </summary>
        private void ComboBoxItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }
            var comboBoxItem = sender as ComboBoxItem;
            if (comboBoxItem != null)
            {
                var comboItem = comboBoxItem.Content as SaveSettingsControlViewModel.FileComboItem;
                if (comboItem != null)
                {
                    viewModel.HoveringComboItem = comboItem;
                }
            }
        }

        /// <summary>
        /// Opening the list on every focus gain lets the user see history and suggestions without
        /// clicking the arrow.
        /// </summary>
        private void fileNameInputBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as ComboBox).IsDropDownOpen = true;
        }

        /// <summary>
        /// Deletions do not raise PreviewTextInput, so these keys set the flag themselves.
        /// </summary>
        private void fileNameInputBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                changedByInput = true;
            }
        }

        private void fileNameInputBox_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// An entry of type LANGUAGE_SELECT_MENU acts as a command: selecting it opens the language
        /// dialog instead of choosing a language.
        /// </summary>
        private void LanguageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }
            if (viewModel.SelectedLanguage == null)
            {
                return;
            }
            if (viewModel.SelectedLanguage.ItemType == (int)SaveSettingsControlViewModel.languageListType.LANGUAGE_SELECT_MENU)
            {
                LangSettingsComboMenu_Click(null, null);
            }
        }

        /// <summary>
        /// On OK, the chosen languages become one combo entry of type 1. If languageComboItem's
        /// equality finds it already in the list, the existing entry is reused; otherwise it is
        /// inserted at the front and selected.
        /// </summary>
        private void LangSettingsComboMenu_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }
            LanguageSelectView selView = new LanguageSelectView();
            selView.Owner = Window.GetWindow(this);
            bool? selectDone = selView.ShowDialog();
            if (selectDone == true)
            {
                var selectMulti = selView.SelectedLangages();
                languageComboItem itemselected = new languageComboItem(new List<String>(), new List<string>(), 1);
                foreach (var item in selectMulti)
                {
                    itemselected.Names.Add(item.LangName);
                    itemselected.languageCodes.Add(item.LangID);
                }
                if (!viewModel.Languages.Contains(itemselected))
                {             
                    viewModel.Languages.Insert(0, itemselected);
                    viewModel.SelectedLanguage = itemselected;
                    
                }
                else
                {
                    ViewModel.SelectedLanguage = viewModel.Languages[viewModel.Languages.IndexOf(itemselected)];
                }

                // Trimming starts at 8 entries: with 8, the entry at index 5 is removed and 7
                // remain.
                if (viewModel.Languages.Count - 2 > 5)
                {
                    ViewModel.Languages.RemoveAt(5);
                }
            }
            else
            {
                // If the dialog is cancelled, the first list entry is selected; this may be the
                // set inserted most recently.
                ViewModel.SelectedLanguage = viewModel.Languages[0];
            }
        }



        /// <summary>
        /// Once the list closes, the hover target goes back to the selected entry.
        /// </summary>
        private void fileNameInputBox_DropDownClosed(object sender, EventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }
            ViewModel.HoveringComboItem = ViewModel.SelectedFilenameComboItem;
        }


        /// <summary>
        /// Routes the event to the override below.
        /// </summary>
        private void UserControl_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            OnGotKeyboardFocus(e);
        }

        /// <summary>
        /// When the UserControl itself takes keyboard focus, focus moves to a neighbouring element.
        /// If focus came from one of its own descendants (for example Shift+Tab out of the inner
        /// box), it moves to the previous element; otherwise it moves to the next. The event is
        /// then marked handled.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            if (IsKeyboardFocused == true)
            {
                if (e.OldFocus is DependencyObject && this.ContainsVisualChild(this, e.OldFocus as DependencyObject))
                {
                    // prev
                    this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
                else
                {
                    // next
                    this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Searches the visual tree below parent depth-first and returns true at the first match.
        /// The parent itself is not compared, and a node with no children yields false.
        /// </summary>
        private bool ContainsVisualChild(DependencyObject parent, DependencyObject d)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child == d)
                {
                    return true;
                }

                if (ContainsVisualChild(child, d))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
