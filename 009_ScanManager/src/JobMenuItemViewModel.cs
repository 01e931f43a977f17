namespace ScanManager
{
    /// <summary>
    /// An entry of the job (project) menu of the simple-mode view. Nothing fills the menu yet.
    /// </summary>
    public class JobMenuItemViewModel
    {
    }
}
