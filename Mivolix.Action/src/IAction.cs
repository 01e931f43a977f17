using System;
using System.ComponentModel;

namespace Mivolix.Action
{
    /// <summary>
    /// One transfer step (destination) that receives the saved files and sends them on.
    /// </summary>
    public interface IAction
    {
        /// <summary>
        /// Gets or sets the id of this action instance.
        /// </summary>
        Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name shown for this action instance.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets the type id of the action; it matches the TypeId of the action's .adi file.
        /// </summary>
        Guid TypeId { get; }

        /// <summary>
        /// Adds one file to send.
        /// </summary>
        void AddFile(IFileInfo fileInfo);

        /// <summary>
        /// Asks the running action to stop.
        /// </summary>
        bool Cancel();

        /// <summary>
        /// Sends the added files; failures are reported with ActionException.
        /// </summary>
        void DoAction();

        /// <summary>
        /// Saves the settings of the action to the given file.
        /// </summary>
        void Save(string fileName);

        /// <summary>
        /// Sets a named parameter given by the host.
        /// </summary>
        void SetParameter(string name, object value);

        /// <summary>
        /// Reports the progress of DoAction in percent.
        /// </summary>
        event ProgressChangedEventHandler ProgressChanged;
    }
}
