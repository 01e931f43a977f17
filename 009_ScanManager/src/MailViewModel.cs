/*
 * Mail view model; ShowCancelButton always returns false and ignores writes.
 */
namespace ScanManager
{
    public class MailViewModel : ActionViewModelBase
    {
        public MailViewModel()
        {
        }

        override public bool ShowCancelButton { get { return false; } set { } }
    }
}
