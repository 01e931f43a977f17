/*
 * Holds one paper size entry for a selection list: a display name, an id, an integer value and a
 * checked flag that raises PropertyChanged, so a bound control follows it.
 */
using System.ComponentModel;

namespace EPPlus.Dialog
{
    public class PaperSizeData : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public int Value { get; set; }


        private bool _isChecked;
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // Notifies only on a real change, so setting the same value twice raises the event
                // once.
                if (_isChecked != value)
                {
                    _isChecked = value;
                    PropertyChanged?.Invoke(this, IsChekcedChangedEventArgs);
                }
            }
        }
        static readonly PropertyChangedEventArgs IsChekcedChangedEventArgs = new PropertyChangedEventArgs(nameof(IsChecked));





        public event PropertyChangedEventHandler PropertyChanged;
    }
}
