/*
 * Response shapes an API method can have, from a scalar to a sequence.
 */
using System;

using RALROVO.Core2.Rest.RemoteData;
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.Service.Shared.Rest.V3.Obsolete
{
  public enum ApiMethodResponseKind
  {
    Scalar,
    Object,
    AbstractObject,
    Collection,
    Sequence
  }
}
