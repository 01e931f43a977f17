using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace ScanManager
{
    /// <summary>
    /// The fixed text at the start of the saved files' names (the first part of the save
    /// settings' naming scheme), edited in the PrefixNameControl it holds.
    /// </summary>
    public partial class AppSetting_FilenameCtrl : UserControl, INotifyPropertyChanged
    {
        private SaveSetting saveSetting;

        public event PropertyChangedEventHandler PropertyChanged;

        public AppSetting_FilenameCtrl()
        {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>Set before the control is shown; the caller saves it.</summary>
        public SaveSetting SaveSetting
        {
            get { return saveSetting; }
            set
            {
                saveSetting = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Prefix)));
            }
        }

        public string Prefix
        {
            get
            {
                var item = SaveSetting?.FileNamingScheme?.GetItem(FixedStringCharacterNamingItem.GetTypeId()) as FixedStringCharacterNamingItem;
                return item?.NameString;
            }
            set
            {
                if (SaveSetting == null)
                {
                    return;
                }
                var scheme = new FileNamingScheme();
                scheme.Add(new FixedStringCharacterNamingItem(value ?? string.Empty, false));
                var others = SaveSetting.FileNamingScheme?.Items.Where(item => item.TypeId != FixedStringCharacterNamingItem.GetTypeId());
                foreach (var item in others ?? Enumerable.Empty<INamingSchemeItem>())
                {
                    scheme.Add(item);
                }
                SaveSetting.FileNamingScheme = scheme;
            }
        }
    }
}
