/*
 * Base for users and groups: an id, a name and a description, plus fixed ids for built-in users
 * and groups and the XML namespace used for authentication data. UserInfo and GroupInfo derive
 * from it, add their own fields, compare by Id, and rely on the setters when deserializing.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.JalmeDor.Domain.Shared
{
    [DataContract]
    public class AuthenticationEntityInfo
    {
        // Default user definitions
        public static readonly Guid AdministratorUserId                 = new Guid("00000000-1111-0000-0000-000000000001");
        public static readonly Guid AnonymousUserId                     = new Guid("00000000-1111-0000-0000-000000000002");

        // Predefined group definitions
        public static readonly Guid AdministratorsGroupId               = new Guid("00000000-2222-0000-0000-000000000001");
        public static readonly Guid DomainViewersGroupId                = new Guid("00000000-2222-0000-0000-000000000002");
        public static readonly Guid DomainAdministratorsGroupId         = new Guid("00000000-2222-0000-0000-000000000003");
        public static readonly Guid AlarmServerAdministratorsGroupId    = new Guid("00000000-2222-0000-0000-000000000004");
        public static readonly Guid ScadaServerAdministratorsGroupId    = new Guid("00000000-2222-0000-0000-000000000005");
        public static readonly Guid AlarmServerImpersonatorsGroupId     = new Guid("00000000-2222-0000-0000-000000000006");

        public const string AuthenticationInfoFileXmlNamespace = "http://dev.example/authentication";

        private Guid m_Id;
        [DataMember]
        public Guid Id { get { return m_Id; } set { m_Id = value; } }
        
        private string m_Name;
        [DataMember]
        public string Name { get { return m_Name; } set { m_Name = value; } }
        
        private string m_Description;
        [DataMember]
        public string Description { get { return m_Description; } set { m_Description = value; } }

        /// <summary>
        /// There is no parameterless constructor, so each subclass must pass id, name and
        /// description up; UserInfo and GroupInfo pass Guid.Empty and empty strings from their own
        /// default constructors.
        /// </summary>
        public AuthenticationEntityInfo(Guid id, string name, string description)
        {
            m_Id = id;
            m_Name = name;
            m_Description = description;
        }

        public override string ToString()
        {
            // Shows the name followed by the id in brackets; a null name prints as empty text.
            return string.Format("{0} [{1}]", m_Name, m_Id);
        }
    }
}
