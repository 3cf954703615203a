/*
 * Describes a user group: the inherited id, name and description plus an optional member list.
 * Equality and hashing use only Id, so two instances with the same Id count as the same group
 * whatever their names or members. ReadFrom and WriteTo persist only id, name and description as
 * attributes; Members travels only through the data contract.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
    #region GroupInfo

    /// <summary>
    /// All relevant information on a user group
    /// </summary>
    [DataContract]
    [SerializationGuid("C9E7BD60-7173-44a0-BE4D-A8B7906FEFCE")]
    public class GroupInfo : AuthenticationEntityInfo, IRalrovoSerializable
    {
        /// <summary>
        /// Backing store of Members; it stays null after the default constructor until something
        /// assigns it.
        /// </summary>
        public IList<UserInfo> m_Members;
        [DataMember]
        /// <summary>Zero or more members of this group</summary>
        /// <remarks>This value is optional by most operations</remarks>
        public IList<UserInfo> Members { get { return m_Members; } set { m_Members = value; } }
                        
        public override bool Equals(object obj)
        {
            return obj is GroupInfo && ((GroupInfo)obj).Id == Id;
        }
        /// <summary>
        /// Matches Equals by using only Id; since Id is settable, changing it while the instance is
        /// a set member or dictionary key hides it from lookups.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
        
        /// <summary>Default constructor required for serialization</summary>
        public GroupInfo()
            : base(Guid.Empty, string.Empty, string.Empty)        
        { 
        }
        /// <summary>
        /// The list is stored as given, not copied, so later changes to it show through Members.
        /// </summary>
        public GroupInfo(Guid id, string name, string description, IList<UserInfo> members)
            : base(id, name, description)
        {
            Members = members;
        }

        #region IRalrovoSerializable Members

        /// <summary>
        /// Same namespace string as UserInfo.XML_NAMESPACE, so users and groups share one XML
        /// namespace.
        /// </summary>
        public const string XML_NAMESPACE = "http://dev.example/DomainServer";
        public const string XML_NODE_group = "group";
        public const string XML_ATTRIBUTE_groupId = "groupId";
        public const string XML_ATTRIBUTE_name = "name";
        public const string XML_ATTRIBUTE_description = "description";
                
        public string DefaultName { get { return XML_NODE_group; } }

        /// <summary>
        /// A missing groupId reads as Guid.Empty and missing name or description as empty strings;
        /// Members is left as it was.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            Id = reader.ReadValueAsAttribute<Guid>(XML_NAMESPACE, XML_ATTRIBUTE_groupId, Guid.Empty);
            Name = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_name, string.Empty);
            Description = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_description, string.Empty);
        }
        
        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        /// <summary>
        /// Writes the same three attributes ReadFrom reads; no member list is written.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<Guid>(XML_NAMESPACE, XML_ATTRIBUTE_groupId, Id);
            writer.WriteValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_name, Name);
            writer.WriteValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_description, Description);
        }

        #endregion
    }

    #endregion

}
