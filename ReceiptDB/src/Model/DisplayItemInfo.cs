/*
 * Wraps a list entry for binding. Each property setter goes through SetProperty, which stores the
 * new value and raises PropertyChanged only when the value actually differs.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ReceiptDB.Model
{
    /// <summary>
    /// A master-list entry as the settings page shows it, with a check box for IsVisible.
    /// </summary>
    public class DisplayItemInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        long _id;
        public long Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        string _displayName;
        public string DisplayName
        {
            get => _displayName;
            set => SetProperty(ref _displayName, value);
        }

        bool _isVisible;
        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            // The static object.Equals treats two nulls, or two equal values, as unchanged, so
            // setting the same value raises no event.
            if (Equals(field, value)) return;
            field = value;
            // The property name comes from CallerMemberName, for example "IsVisible" when that
            // setter calls this.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
