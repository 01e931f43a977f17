using System;
using System.ComponentModel;

namespace ScanManager
{
    /// <summary>
    /// A destination offered after scanning, as the action list shows it: the action type of an
    /// ActionManager and whether it is offered as a trial.
    /// </summary>
    public class DcpAction : INotifyPropertyChanged
    {
        private readonly ActionManager manager;
        private bool isTrial;

        public event PropertyChangedEventHandler PropertyChanged;

        public DcpAction(ActionManager manager)
        {
            this.manager = manager;
        }

        public Guid ActionTypeId => manager.TypeId;

        public string Name => string.IsNullOrEmpty(manager.SimpleModeCaption) ? manager.Name : manager.SimpleModeCaption;

        public bool IsTrial
        {
            get { return isTrial; }
            set
            {
                isTrial = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsTrial)));
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
