/*
 * Plain data record for one API method: name, relative URI, HTTP method, response kind, input and
 * output types, and a set of output keys; it has no behavior.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using RALROVO.Core2.Rest.RemoteData;
using RALROVO.Core2.Rest.Utils;
using RALROVO.Core2.Rest.Validation;

using RALROVO.Service.Shared.General.Obsolete;
using RALROVO.Service.Shared.Rest.V3.Obsolete;

namespace RALROVO.Service.Shared.Rest.V3.Obsolete
{
  public class ApiMethodProcessInfo
  {
    public string Name;
    public string RelativeUri;
    public string HttpMethod;
    public ApiMethodResponseKind ResponseKind;
    public Type InputDataType;
    public Type OutputDataType;
    public HashSet<string> OutputKey;
  }
}
