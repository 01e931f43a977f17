/*
 * OneDrive view model with a bindable icon path; each set raises PropertyChanged under that
 * property's name so the view refreshes.
 */
namespace ScanManager
{
    public class OneDriveViewModel : ActionViewModelBase
    {
        public OneDriveViewModel()
        {
        }

        private string iconpath;

        public string ActionIconImagePath
        {
            get
            {
                return iconpath;
            }
            set
            {
                iconpath = value;
                this.RaisePropertyChanged("ActionIconImagePath");
            }
        }
    }
}
