/*
 * Serializable variable record used by the administration messages, whose data and delete
 * operations read only its Id. The constructor stores the caller's Keys array itself, not a copy.
 */
using RALROVO.Db.Server.Shared;
using System;
using System.Runtime.Serialization;

namespace RALROVO.Db.Server.Engine.Administration.Variables
{
    [DataContract]
    public struct VariableInfo
    {
        [DataMember]    
        public String Id;
        [DataMember]
        public KeyValuePair[] Keys;
        [DataMember]
        public String UserName;

        public VariableInfo(String id, KeyValuePair[] keys, String userName)
        {
            Id = id;
            Keys = keys;
            UserName = userName;
        }

        public override string ToString()
        {
            return String.Format("{0}", Id);
        }
    }
}
