/*
 * Bundles what a token authentication returns into one serializable value: the user, the user's
 * groups, a revision Guid and any token metadata items.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

namespace RALROVO.JalmeDor.Domain.Shared
{
  [DataContract]
  public struct AuthenticateTokenResult
  {
    [DataMember]
    public UserInfo User;

    [DataMember]
    public List<GroupInfo> Groups;

    [DataMember]
    public Guid RevisionHash;

    [DataMember]
    public List<TokenMetadataItem> TokenMetadata;
  }
}
