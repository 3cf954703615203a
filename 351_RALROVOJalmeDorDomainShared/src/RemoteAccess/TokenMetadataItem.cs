/*
 * Holds one metadata entry attached to a token, scoped to an application. It is serialized both as
 * a data contract with short member names and as XML through IRalrovoSerializable. In the XML
 * form, app and id are attributes and the value is a child element, all under the authentication
 * info namespace from AuthenticationEntityInfo.
 */
using System;
using System.Globalization;
using RALROVO.Core.Persistence.Serialization;
using System.Runtime.Serialization;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name = "tmi")]
  [SerializationGuid ("CA067541-05CC-4F3C-A2D5-8CEE8E32AAAE")]
  public struct TokenMetadataItem
    : IRalrovoSerializable
  {
    [DataMember (Name="app")]
    public string Application;

    [DataMember (Name="id")]
    public string Id;

    [DataMember (Name="v")]
    public string Value;

    #region IRalrovoSerializable Members

    /// <summary>
    /// Kept out of the data contract, so only the three fields travel on the wire.
    /// </summary>
    [IgnoreDataMember]
    public string DefaultName
    {
      get { return "tmi"; }
    }

    [IgnoreDataMember]
    public Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid (GetType ()); }
    }

    /// <summary>
    /// A missing attribute or element gives an empty string. The attributes are read before the
    /// element, matching the order WriteTo uses.
    /// </summary>
    public void ReadFrom (IReader reader)
    {
      Application = reader.ReadValueAsAttribute (Domain.Shared.AuthenticationEntityInfo.AuthenticationInfoFileXmlNamespace, "app", string.Empty);
      Id =  reader.ReadValueAsAttribute (Domain.Shared.AuthenticationEntityInfo.AuthenticationInfoFileXmlNamespace, "id", string.Empty);
      Value = reader.ReadValueAsElement (Domain.Shared.AuthenticationEntityInfo.AuthenticationInfoFileXmlNamespace, "v", string.Empty);
    }


    /// <summary>
    /// The value goes into an element, not an attribute, so ReadFrom must read it with
    /// ReadValueAsElement.
    /// </summary>
    public void WriteTo (IWriter writer)
    {
      writer.WriteValueAsAttribute (Domain.Shared.AuthenticationEntityInfo.AuthenticationInfoFileXmlNamespace, "app", Application);
      writer.WriteValueAsAttribute (Domain.Shared.AuthenticationEntityInfo.AuthenticationInfoFileXmlNamespace, "id", Id);
      writer.WriteValueAsElement (Domain.Shared.AuthenticationEntityInfo.AuthenticationInfoFileXmlNamespace, "v", Value);
    }

    #endregion

    /// <summary>
    /// Formats with the invariant culture; for example, app viewer, id theme and value dark give
    /// app:viewer, id:theme, value:dark.
    /// </summary>
    public override string ToString ()
    {
      return string.Format (CultureInfo.InvariantCulture, "app:{0}, id:{1}, value:{2}", Application, Id, Value);
    }
  }
}
