/*
 * Wraps one saved address as a list row. The row carries a selection flag and a visibility for its
 * initial letter, and each of these raises PropertyChanged only when its value actually changes.
 * From the sendee's furigana it derives the gojūon row the entry is filed under, or "#" when the
 * furigana does not start with a listed kana.
 */
using System.ComponentModel;
using System.Windows;

namespace EPPlus.Data
{
    /// <summary>
    /// 住所録ダイアログの一行（宛先、印刷対象の選択、フリガナの頭文字）
    /// </summary>
    public class AddressData : INotifyPropertyChanged
    {
        /// <summary>
        /// The event arguments are cached and reused, since they carry only the property name.
        /// </summary>
        private static readonly PropertyChangedEventArgs IsSelectedChangedEventArgs = new PropertyChangedEventArgs(nameof(IsSelected));
        private static readonly PropertyChangedEventArgs InitialVisibilityChangedEventArgs = new PropertyChangedEventArgs(nameof(InitialVisibility));

        /// <summary>
        /// 五十音の行ごとの仮名（小書き、濁音、半濁音を含む）。各行の最初の文字が頭文字になる。
        /// </summary>
        private static readonly string[] KanaRows =
        {
            "あぁいぃうぅゔえぇおぉ",
            "かがきぎくぐけげこごゕゖ",
            "さざしじすずせぜそぞ",
            "ただちぢつっづてでとど",
            "なにぬねの",
            "はばぱひびぴふぶぷへべぺほぼぽ",
            "まみむめも",
            "やゃゆゅよょ",
            "らりるれろ",
            "わゎゐゑをん",
        };

        public event PropertyChangedEventHandler PropertyChanged;

        public DatabaseAddress2 Address { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    PropertyChanged?.Invoke(this, IsSelectedChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Null when there is no address or no sendee.
        /// </summary>
        public string NameFurigana => Address?.Sendee?.NameFurigana;

        /// <summary>
        /// フリガナの最初の文字が属する五十音の行の頭（"あ"、"か"…"わ"）。仮名で始まらなければ "#"。
        /// </summary>
        public string Initial
        {
            get
            {
                // An entry with no furigana is filed under "#".
                if (string.IsNullOrEmpty(NameFurigana))
                {
                    return "#";
                }
                char first = NameFurigana[0];
                // カタカナはひらがなに直す
                if (first >= 'ァ' && first <= 'ヶ')
                {
                    // Katakana from ァ to ヶ sit exactly 0x60 above the matching hiragana in
                    // Unicode, so 'カ' becomes 'か' and files under "か", and 'ヴ' becomes 'ゔ' and
                    // files under "あ". The long-vowel mark 'ー' or a Latin letter lies outside the
                    // range, matches no row and gives "#".
                    first = (char)(first - ('ァ' - 'ぁ'));
                }
                // Rows are searched in order, and the first row that contains the character
                // supplies its first kana as the initial.
                foreach (var row in KanaRows)
                {
                    if (row.IndexOf(first) >= 0)
                    {
                        return row.Substring(0, 1);
                    }
                }
                return "#";
            }
        }

        private Visibility _initialVisibility = Visibility.Visible;
        public Visibility InitialVisibility
        {
            get { return _initialVisibility; }
            set
            {
                if (_initialVisibility != value)
                {
                    _initialVisibility = value;
                    PropertyChanged?.Invoke(this, InitialVisibilityChangedEventArgs);
                }
            }
        }
    }
}
