/*
 * Recognises one action type identifier and builds print actions for it by XML-deserializing a
 * PrintActionImpl from a file, which runs that class's ReadXml. Any other identifier makes Create
 * return null.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Mivolix.Action;
using Mivolix.Action.Print;

namespace Mivolix.Action.Print {
    public class ActionFactory : IActionFactory {
        /// <summary>
        /// Equals the value PrintActionImpl.TypeId returns, so IsSupportedType, Create and
        /// GetSupportedTypeId all agree with the action itself.
        /// </summary>
        private readonly Guid printActionGuid = new Guid("{4BC1135B-AFE0-483f-8B86-1F5DA1314D55}");

        #region IActionFactory Members

        public virtual bool IsSupportedType(Guid typeId) {
            return typeId == printActionGuid;
        }

        public virtual IAction Create(Guid typeId, string fileName) {
            if ( typeId != printActionGuid) {
                return null;
            }
            // The serializer hands parsing to PrintActionImpl.ReadXml because the type implements
            // IXmlSerializable. A missing file or malformed XML throws out of Create.
            XmlSerializer serializer = new XmlSerializer(typeof(PrintActionImpl));
            using (StreamReader reader = new StreamReader(fileName)) {
                return (PrintActionImpl)serializer.Deserialize(reader);
            }
        }

        public Guid[] GetSupportedTypeId() {
            return new Guid[] { printActionGuid };
        }

        #endregion
    }
}
