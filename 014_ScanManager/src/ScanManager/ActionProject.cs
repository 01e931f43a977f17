namespace ScanManager
{
    using System;
    using Mivolix.Action;

    /// <summary>
    /// hold action project management terms
    /// </summary>
    public class ActionProject
    {
        /// <summary>
        /// Gets or sets Name for displaying.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Gets or sets action id. mapped to IAction's ID.
        /// </summary>
        public Int32 Id { get; set; }

        /// <summary>
        /// Gets or sets the location of configration files.
        /// </summary>
        public String SettingBaseLocation { get; set; }

        /// <summary>
        /// Gets or sets the uid for the action.
        /// </summary>
        public Guid Uid { get; set; }

        /// <summary>
        /// Gets or sets the identifier of an action type. This is used to specify the type of an action.
        /// </summary>
        public Guid TypeId { get; set; }

        /// <summary>
        /// Initializes a new instance of the ActionProject class.
        /// </summary>
        public ActionProject()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ActionProject class.
        /// Create action project from action.
        /// </summary>
        /// <param name="action">Action object</param>
        public ActionProject(IAction action)
        {
            // Id is left at zero; only the Guid identity of the action is copied into Uid.
            this.Name = action.Name;
            this.Uid = action.Id;
            this.TypeId = action.TypeId;
        }
    }
}
