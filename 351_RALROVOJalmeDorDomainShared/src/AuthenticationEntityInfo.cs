/*
 * Base record for users and groups, holding an Id, a name and a description as data-contract
 * properties. UserInfo and GroupInfo derive from it and add their own fields and Id-based
 * equality. The class also holds fixed Guids for built-in accounts and groups, and the XML
 * namespace used for authentication info.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.JalmeDor.Domain.Shared
{
  [DataContract]
  public class AuthenticationEntityInfo
  {
    /// <summary>
    /// TokenMetadataItem reads and writes its XML attributes and element under this namespace.
    /// </summary>
    public const string AuthenticationInfoFileXmlNamespace = "http://dev.jalmedor.example/authentication";

    #region common identifiers
    
    /// <summary>
    /// Fixed identifiers present on both client and server, so code can compare an entity's Id
    /// against them instead of matching on its name.
    /// </summary>
    public static readonly Guid AdministratorUserId             = new Guid("00000000-1111-0000-0000-000000000001"); /* Administrator */
    public static readonly Guid AnonymousUserId                 = new Guid("00000000-1111-0000-0000-000000000002"); /* Anonymous */
    public static readonly Guid AdministratorsGroupId           = new Guid("00000000-2222-0000-0000-000000000001"); /* Administrators */
    public static readonly Guid DomainViewersGroupId            = new Guid("00000000-2222-0000-0000-000000000002"); /* DomainViewers */
    public static readonly Guid DomainAdministratorsGroupId     = new Guid("00000000-2222-0000-0000-000000000003"); /* DomainAdministrators */
    public static readonly Guid AlarmServerAdministratorsGroupId= new Guid("00000000-2222-0000-0000-000000000004"); /* AlarmServerAdministrators */
    public static readonly Guid ScadaServerAdministratorsGroupId= new Guid("00000000-2222-0000-0000-000000000005"); /* ScadaServerAdministrators */
    public static readonly Guid AlarmServerImpersonatorsGroupId = new Guid("00000000-2222-0000-0000-000000000006"); /* AlarmServerImpersonators */

    #endregion

    #region private members
    
    private Guid m_Id;
    private string m_Name;
    private string m_Description;
    
    #endregion

    #region public properties

    [DataMember] 
    public Guid Id
    {
      get { return m_Id;  }
      set { m_Id = value; }
    }

    [DataMember]
    public string Name
    {
      get { return m_Name;  }
      set { m_Name = value; }
    }

    [DataMember]
    public string Description
    {
      get { return m_Description;  }
      set { m_Description = value; }
    }

    #endregion

    /// <summary>
    /// Stores the three values as given, with no checks, so a null name or description stays null.
    /// </summary>
    public AuthenticationEntityInfo(Guid id, string name, string description)
    {
      m_Id = id;
      m_Name = name;
      m_Description = description;
    }

    /// <summary>
    /// Shows the name followed by the Id in square brackets; for example, a user named ops appears
    /// as ops and then its Guid in brackets.
    /// </summary>
    public override string ToString ()
    {
      return string.Format ("{0} [{1}]", m_Name, m_Id);
    }
  }
}
