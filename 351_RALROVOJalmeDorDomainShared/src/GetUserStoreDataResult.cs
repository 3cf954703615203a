/*
 * Serializable result of a user store read, holding the key-value pairs that were returned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using RALROVO.Core.Persistence.Remote;

namespace RALROVO.JalmeDor.Domain.Shared
{
  [DataContract]
  public struct GetUserStoreDataResult
  {
    [DataMember]
    public IEnumerable<SimpleKeyValuePair> Data;
  }
}
