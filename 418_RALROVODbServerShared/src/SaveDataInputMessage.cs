/*
 * Save request carrying a list of value records, serialized as "r", alongside inherited
 * credentials.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALROVO.Db.Server.Shared
{
    [DataContract]
    public class SaveDataInputMessage : InputMessage
    {
        [DataMember(Name = "r")] public List<ValueRecord> Records;
    }
}
