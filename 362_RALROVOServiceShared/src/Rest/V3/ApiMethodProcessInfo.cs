/*
 * Plain data holder describing one API method: its name, relative URI, HTTP method, response kind
 * and input and output types.
 */
using System;
using System.Collections.Generic;


namespace RALROVO.Service.Shared.Rest.V3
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
