using System;

namespace Mivolix.Action
{
    /// <summary>
    /// Creates the actions of a plug-in module.
    /// </summary>
    public interface IActionFactory
    {
        /// <summary>
        /// Creates the action of the given type from its settings file, or returns null for a
        /// type the factory does not make.
        /// </summary>
        IAction Create(Guid typeId, string fileName);
    }
}
