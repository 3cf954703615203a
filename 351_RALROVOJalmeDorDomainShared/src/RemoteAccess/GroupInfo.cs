/*
 * Describes a group and its member users, carried both as a data contract and, through
 * IRalrovoSerializable, as XML attributes. Equality and hashing use only Id. The XML form holds
 * only the id, name and description. Members travels only in the data contract, so ReadFrom leaves
 * Members as it was; on a group built with the parameterless constructor, it stays null.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using System.Runtime.Serialization;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract]
  [SerializationGuid ("C9E7BD60-7173-44a0-BE4D-A8B7906FEFCE")]
  public class GroupInfo 
    : AuthenticationEntityInfo
    , IRalrovoSerializable
  {
    /// <summary>
    /// Same namespace string UserInfo uses, so group and user attributes share one XML namespace.
    /// </summary>
    public const string XML_NAMESPACE = "http://dev.jalmedor.example/DomainServer";
    public const string XML_NODE_group = "group";
    public const string XML_ATTRIBUTE_groupId = "groupId";
    public const string XML_ATTRIBUTE_name = "name";
    public const string XML_ATTRIBUTE_description = "description";

    public IList<UserInfo> m_Members;

    [DataMember]
    public IList<UserInfo> Members
    {
      get { return m_Members; }
      set { m_Members = value; }
    }

    /// <summary>
    /// Only Id decides equality, in step with GetHashCode. Two groups with different names but the
    /// same Id are equal, and so are two groups both left at Guid.Empty.
    /// </summary>
    public override bool Equals (object obj)
    {
      return obj is GroupInfo && ((GroupInfo)obj).Id == Id;
    }

    public override int GetHashCode ()
    {
      return Id.GetHashCode ();
    }

    /// <summary>
    /// Members is not set here, so it stays null until assigned.
    /// </summary>
    public GroupInfo() : base(default(Guid), "", "")
    {
    }

    public GroupInfo(Guid id, string name, string description, IList<UserInfo> members)
      : base(id, name, description)
    {
      Members = members;
    }

    #region IRalrovoSerializable Members

    public string DefaultName
    {
      get { return XML_NODE_group; }
    }

    /// <summary>
    /// A missing attribute gives Guid.Empty for the Id and an empty string for the name or
    /// description.
    /// </summary>
    public void ReadFrom (IReader reader)
    {
      Id = reader.ReadValueAsAttribute<Guid> (XML_NAMESPACE, XML_ATTRIBUTE_groupId, Guid.Empty);
      Name = reader.ReadValueAsAttribute<string> (XML_NAMESPACE, XML_ATTRIBUTE_name, "");
      Description = reader.ReadValueAsAttribute<string> (XML_NAMESPACE, XML_ATTRIBUTE_description, "");
    }

    public Guid TypeId
    {
      // Read from the SerializationGuid attribute of the runtime type.
      get { return SerializationGuidAttribute.GetTypeGuid (GetType ()); }
    }

    /// <summary>
    /// Writes the same three attributes ReadFrom reads, under the same names and namespace.
    /// </summary>
    public void WriteTo (IWriter writer)
    {
      writer.WriteValueAsAttribute<Guid> (XML_NAMESPACE, XML_ATTRIBUTE_groupId, Id);
      writer.WriteValueAsAttribute (XML_NAMESPACE, XML_ATTRIBUTE_name, Name);
      writer.WriteValueAsAttribute (XML_NAMESPACE, XML_ATTRIBUTE_description, Description);
    }
    #endregion
  }
}
