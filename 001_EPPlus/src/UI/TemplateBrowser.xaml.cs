/*
 * Wraps TemplateListBox: the owner fills ItemsSource and reads the selection as a TemplateId, and
 * each selection change, including the one ClearSelectedFile causes, reaches
 * SelectedTemplateChanged.
 */
using System;
using System.Collections;
using System.Windows.Controls;
using EPPlus.Data;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// The thumbnails of one category's templates. Picking one raises SelectedTemplateChanged with
    /// the picked template, clearing the pick raises it with null.
    /// </summary>
    public partial class TemplateBrowser : UserControl
    {
        /// <summary>
        /// Handlers must accept a null TemplateId.
        /// </summary>
        public event EventHandler<SelectedTemplateChangedEventArgs> SelectedTemplateChanged;

        public TemplateBrowser()
        {
            InitializeComponent();
        }

        public IEnumerable ItemsSource
        {
            get { return TemplateListBox.ItemsSource; }
            set { TemplateListBox.ItemsSource = value; }
        }

        public TemplateId SelectedFile
        {
            // Null when nothing is selected or the item is not a TemplateId.
            get { return TemplateListBox.SelectedItem as TemplateId; }
        }

        public void ClearSelectedFile()
        {
            // Index -1 clears the selection, which raises SelectedTemplateChanged with null.
            TemplateListBox.SelectedIndex = -1;
        }

        public void ResetListBoxScrollPos()
        {
            // When no ScrollViewer is found inside the list box, nothing scrolls.
            VisualUtil.FindVisualChild<ScrollViewer>(TemplateListBox)?.ScrollToHome();
        }

        private void TemplateListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedTemplateChanged?.Invoke(this, new SelectedTemplateChangedEventArgs(SelectedFile));
        }

        public class SelectedTemplateChangedEventArgs : EventArgs
        {
            public TemplateId TemplateId { get; private set; }

            public SelectedTemplateChangedEventArgs(TemplateId templateId)
            {
                TemplateId = templateId;
            }
        }
    }
}
