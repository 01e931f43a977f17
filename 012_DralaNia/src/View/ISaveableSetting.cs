/*
 * Contract for setting objects that persist themselves through Save.
 */
namespace DralaNia.View
{
    public interface ISaveableSetting
    {
        void Save();
    }
}
