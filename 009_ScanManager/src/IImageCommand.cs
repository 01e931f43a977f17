/*
 * Declares a parameterless command whose work runs through DoCommand.
 */
namespace ScanManager
{
    public interface IImageCommand
    {
        void DoCommand();
    }
}
