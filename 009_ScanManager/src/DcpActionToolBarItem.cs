using System;
using System.ComponentModel;

namespace ScanManager
{
    /// <summary>
    /// A destination in the destination settings list: shown or hidden, its place in the order and
    /// how often it was used, starting from the values its ActionManager holds.
    /// </summary>
    public class DcpActionToolBarItem : INotifyPropertyChanged
    {
        private readonly ActionManager manager;
        private bool isVisible;
        private bool isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public DcpActionToolBarItem(ActionManager manager)
        {
            this.manager = manager;
            isVisible = manager.IsVisible;
            DisplayOrder = manager.DisplayOrder;
            UsageFrequency = manager.UsageFrequency;
        }

        public Guid TypeId => manager.TypeId;

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisible)));
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public int DisplayOrder { get; set; }

        public int UsageFrequency { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(manager.SimpleModeCaption) ? manager.Name : manager.SimpleModeCaption;
        }
    }
}
