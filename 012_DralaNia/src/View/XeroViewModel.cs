/*
 * An action-button view model that adds a bindable icon path to its ActionViewModelBase base.
 */
using DralaNia.ViewModel;
using ScanManager;
using DralaNia.Properties;
using DralaNia.Xero;
using System;
using System.Windows;

namespace DralaNia.View
{
    public class XeroViewModel : ActionViewModelBase
    {
        // Action Button viewmodel
        public XeroViewModel()
            : base()
        {
        }
        string iconpath;
        public string ActionIconImagePath 
        {
            get { return iconpath; }
            set
            {
                iconpath = value;
                // The literal must match the property name exactly or bindings to the icon will
                // not update.
                RaisePropertyChanged("ActionIconImagePath");
            }
        }
    }
}
