/*
 * Recreates saved note-export actions from XML files. Only the one type GUID this factory knows
 * leads to deserializing the file into an EvernoteActionImpl.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Mivolix.Action.Evernote
{
public class ActionFactory : IActionFactory
{
    public static readonly Guid evernoteActionGuid = new Guid("{F8F56EBC-FE66-4C52-925B-CB2F9115BCF6}");

    public virtual bool IsSupportedType(Guid typeId)
    {
        return typeId == evernoteActionGuid;
    }

    public virtual IAction Create(Guid typeId, string fileName)
    {
        if (!IsSupportedType(typeId))
        {
            // Any other type id yields null rather than an exception.
            return null;
        }

        // XmlSerializer calls the class's own ReadXml, so the file must have the layout that
        // EvernoteActionImpl.Save writes.
        XmlSerializer serializer = new XmlSerializer(typeof(EvernoteConnector.EvernoteActionImpl));
        using (StreamReader inStream = new StreamReader(fileName))
        {
            return (EvernoteConnector.EvernoteActionImpl)serializer.Deserialize(inStream);
        }
    }

    public Guid[] GetSupportedTypeId()
    {
        return new Guid[] { evernoteActionGuid };
    }
}
}
