/*
 * Serializable user record with id, name and password, exchanged by the user operations of the
 * administration service; ToString gives "Name [Id]".
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.Db.Server.Engine.Administration.Users
{
    [DataContract]
    public struct UserInfo
    {
        [DataMember] 
        public String Id;
        [DataMember]
        public String Name;
        [DataMember]
        public String Password;

        public UserInfo(String id, String name, String password)
        {
            Id       = id;
            Name     = name;
            Password = password;
        }

        public override string ToString()
        {
            return String.Format("{0} [{1}]", Name, Id);
        }
    }
}
