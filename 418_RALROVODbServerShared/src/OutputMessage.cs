/*
 * Base reply type carrying two integers, a return code and message, serialized as "rc" and "rmsg".
 */
using System.Runtime.Serialization;

namespace RALROVO.Db.Server.Shared
{
    [DataContract]
    public abstract class OutputMessage
    {
        [DataMember(Name = "rc")] public int ReturnCode;
        [DataMember(Name = "rmsg")] public int ReturnMessage;
    }
}
