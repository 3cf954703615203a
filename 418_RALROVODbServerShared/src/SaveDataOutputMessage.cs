/*
 * Reply to a save request, adding nothing beyond the inherited return fields.
 */
using System.Runtime.Serialization;

namespace RALROVO.Db.Server.Shared
{
    [DataContract]
    public class SaveDataOutputMessage : OutputMessage
    {
    }
}
