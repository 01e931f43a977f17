/*
 * Lets the user tick one or more text recognition languages in a dialog. The list is built by
 * reflection from the public static string fields of a language id type, each wrapped in a
 * LanguageItem with its display name, and the window binds to itself. OK closes with true only
 * when something is ticked, and the caller then reads SelectedLangages.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace ScanManager
{
    /// <summary>
    /// Chooses one or more text recognition languages (the codes of NuanceLangId, with their
    /// names in the user's language); SelectedLangages gives the ticked ones in list order.
    /// </summary>
    public partial class LanguageSelectView : Window
    {
        public class LanguageItem : INotifyPropertyChanged
        {
            private bool isSelected;

            public LanguageItem(string langId)
            {
                LangID = langId;
                LangName = LanguageNames.GetLangName(langId);
            }

            public string LangID { get; }
            public string LangName { get; }

            public bool IsSelected
            {
                get { return isSelected; }
                set
                {
                    isSelected = value;
                    // Raised on every set, changed or not, so bound checkboxes follow changes made
                    // in code, such as ClearButton_Click.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        public LanguageSelectView()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            // Every public static field must hold a string, or the cast throws; the order is the
            // one GetFields returns, which .NET does not promise to be declaration order.
            Languages = typeof(NuanceLangId).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(field => new LanguageItem((string)field.GetValue(null)))
                .ToList();
            DataContext = this;
        }

        public List<LanguageItem> Languages { get; }

        public List<LanguageItem> SelectedLangages()
        {
            // Returns a new list on each call, empty when nothing is ticked.
            return Languages.Where(language => language.IsSelected).ToList();
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var language in Languages)
            {
                language.IsSelected = false;
            }
        }

        /// <summary>Closes with true only when a language is ticked.</summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing ticked the click does nothing and the dialog stays open.
            if (Languages.Any(language => language.IsSelected))
            {
                DialogResult = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
