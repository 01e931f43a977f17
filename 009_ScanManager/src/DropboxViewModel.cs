/*
 * Dropbox view model with one bindable icon path; setting it raises PropertyChanged under that
 * property's name so bindings refresh.
 */
namespace ScanManager
{
    public class DropBoxViewModel : ActionViewModelBase
    {
        public DropBoxViewModel()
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
