/*
 * Print view model; adds nothing to ActionViewModelBase.
 */
namespace ScanManager
{
    public class PrintviewModel : ActionViewModelBase
    {
        public PrintviewModel()
        {
        }
    }
}
