/*
 * Wraps a single Guid under the member name Id for relation lists.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name="idParams")]
  public struct IdParams
  {
    [DataMember (Name="Id")]
    public Guid Id;
  }
}
