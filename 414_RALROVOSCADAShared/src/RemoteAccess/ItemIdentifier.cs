using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// An item named in a message by its id and its name, e.g. the user who acknowledged,
    /// masked, shelved or blocked an alarm.
    /// </summary>
    [DataContract(Name = "itemIdentifier")]
    public class ItemIdentifier
    {
        [DataMember(Name = "id")]
        public Guid Id;

        [DataMember(Name = "name")]
        public string Name;

        public static ItemIdentifier BuildItemIdentifierMsg(Guid id, string name)
        {
            return new ItemIdentifier { Id = id, Name = name };
        }
    }
}
