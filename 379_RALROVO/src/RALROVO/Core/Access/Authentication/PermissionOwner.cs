/*
 * Describes who a permission belongs to: an owner type, a name, an optional domain and two GUIDs.
 * These are serialized as attributes through the project's IReader and IWriter. Instances compare
 * by all five fields, and ToStringIdentification renders a "type/name" or "type/domain\name" key.
 * ReadFrom and WriteTo use the same attribute names, and reading turns an empty domain into null
 * so it matches an owner built without one.
 */
using System;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Storage;
using RALROVO.Core.Access.Authentication;
using System.Globalization;

namespace RALROVO.Core.Access.Authentication
{
  [SerializationGuid("DB1C4781-7211-43c4-A001-679CC7FF262E")]
  public class PermissionOwner : IRalrovoSerializable
  {
    private const String XmlNamespace = "http://dev.jalmedor.example/permissions";

    public string Name
    {
      get { return m_Name; }
    }

    public PermissionOwnerType Type
    {
      get { return m_Type; }
    }

    public string Domain
    {
      get { return m_Domain; }
    }

    public Guid UserId
    {
      get { return m_UserId; }
    }

    public Guid DomainId
    {
      get { return m_DomainId; }
    }
    
    /// <summary>
    /// The parameterless constructor lets the serializer create an instance before ReadFrom fills
    /// it.
    /// </summary>
    public PermissionOwner()
    {}

    /// <summary>
    /// Domain stays null and both GUIDs stay empty, so the identification takes the form
    /// "type/name".
    /// </summary>
    public PermissionOwner(PermissionOwnerType type, String name)
      : this(type, name, null, Guid.Empty, Guid.Empty)
    {
    }

    public PermissionOwner(PermissionOwnerType type, String name, String domain, Guid userId, Guid domainId)
    {
      m_Type = type;
      m_Name = name;
      m_Domain = domain;
      m_UserId = userId;
      m_DomainId = domainId;      
    }

    public String ToStringIdentification()
    {
      // Example: type User, name "n1" and domain "d1" give "User/d1\n1"; with no domain the result
      // is "User/n1".
      if (String.IsNullOrEmpty(m_Domain))
        return String.Format(CultureInfo.InvariantCulture, "{0}/{1}", m_Type, m_Name);
      else
        return String.Format(CultureInfo.InvariantCulture, "{0}/{1}\\{2}", m_Type, m_Domain, m_Name);
    }

    public override bool Equals(object obj)
    {
      PermissionOwner owner = obj as PermissionOwner;
      if (owner == null) return false;
      return m_Name == owner.m_Name && m_Type == owner.m_Type && m_Domain == owner.m_Domain && m_UserId == owner.m_UserId && m_DomainId == owner.m_DomainId;
    }

    public override int GetHashCode()
    {
      // The hash uses only name and type, which are a subset of the fields Equals compares, so
      // equal owners still hash alike.
      if (m_Name == null) return 0;
      return m_Name.GetHashCode() + (int)m_Type;
    }

    public override string ToString()
    {
      return String.Format("Owner: {0}", ToStringIdentification());
    }

    private String m_Name;
    private PermissionOwnerType m_Type;
    private String m_Domain;
    private Guid m_UserId;
    private Guid m_DomainId;

    #region IRalrovoSerializable Members

    public Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
    }

    public string DefaultName
    {
      get { return "permissionOwner"; }
    }

    public void ReadFrom(IReader reader)
    {
      // Missing attributes fall back to the User type, an empty name and empty GUIDs.
      m_Type = reader.ReadValueAsAttribute<PermissionOwnerType>(XmlNamespace, "type", PermissionOwnerType.User);
      m_Name = reader.ReadValueAsAttribute<String>(XmlNamespace, "name", String.Empty);
      m_Domain = reader.ReadValueAsAttribute<String>(XmlNamespace, "domain", null);
      // Treats an empty domain as absent, so Equals matches an owner that was built without a
      // domain.
      if (String.IsNullOrEmpty(m_Domain))
        m_Domain = null;
      m_UserId = reader.ReadValueAsAttribute<Guid>(XmlNamespace, "userId", Guid.Empty);
      m_DomainId = reader.ReadValueAsAttribute<Guid>(XmlNamespace, "domainId", Guid.Empty);
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute<PermissionOwnerType>(XmlNamespace, "type", m_Type);
      // A null name or an empty domain writes no attribute, so reading back yields an empty name
      // and a null domain.
      if (m_Name != null)
        writer.WriteValueAsAttribute<String>(XmlNamespace, "name", m_Name, String.Empty);
      if (!String.IsNullOrEmpty(m_Domain))
        writer.WriteValueAsAttribute<String>(XmlNamespace, "domain", m_Domain, null);
      writer.WriteValueAsAttribute<Guid>(XmlNamespace, "userId", m_UserId, Guid.Empty);
      writer.WriteValueAsAttribute<Guid>(XmlNamespace, "domainId", m_DomainId, Guid.Empty);
    }

    #endregion
  }
}
