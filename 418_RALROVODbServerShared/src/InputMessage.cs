/*
 * Base request type: every derived message carries credentials, serialized as "c".
 */
using System.Runtime.Serialization;

namespace RALROVO.Db.Server.Shared
{
    [DataContract]
    public abstract class InputMessage
    {
        [DataMember(Name ="c")] public Creds Credentials;
    }
}
