/*
 * Serializable permission record used by the permission messages of the administration service. It
 * carries an id, user name, rule, data owner, key sets, and nullable quota, save interval and
 * expiry values.
 */
using RALROVO.Db.Server.Shared;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALROVO.Db.Server.Engine.Administration.Permissions
{
    [DataContract]
    public struct PermissionInfo
    {
        [DataMember] 
        public String                         Id;
        [DataMember] 
        public String                         UserName;
        [DataMember] 
        public String                         Rule;
        [DataMember] 
        public String                         DataOwner;
        [DataMember]
        public List<KeyValuePair[]>           Keys;
        [DataMember]
        public Int32?                         Quota;
        [DataMember]
        public TimeSpan?                      MinSaveInterval;
        [DataMember]
        public DateTime?                      UtcExpiration;

        public PermissionInfo(String                  id,
                              String                  userName,
                              String                  rule,
                              String                  dataOwner,
                              IList<KeyValuePair[]>   keyList,
                              Int32?                  quota,
                              TimeSpan?               minSaveInterval,
                              DateTime?               utcExpiration)
        {            
            Id              = id;
            UserName        = userName;
            Rule            = rule;
            DataOwner       = dataOwner;
            // Always a new list, so Keys is empty rather than null when keyList is null. AddRange
            // copies only the array references, so the arrays are still shared with the caller. A
            // default(PermissionInfo) skips this constructor and has Keys null.
            Keys            = new List<KeyValuePair[]>();
            if (keyList != null)
            {
                Keys.AddRange(keyList);
            }
            Quota           = quota;
            MinSaveInterval = minSaveInterval;
            UtcExpiration   = utcExpiration;
        }

        public override string ToString()
        {
            // Only Id appears in the text form.
            return String.Format("{0}", Id);
        }
    }
}
