/*
 * Declares an empty base for inner request types and an abstract variant whose subclasses list
 * Guid IDs from their data and build a request from project IDs.
 */
using RALROVO.Core.Rest.Validation;
using System;
using System.Collections.Generic;

namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// Base class for all Inner API requests.
    /// </summary>
    public class BaseRequestV3
    {
    }

    public abstract class ProjectIdsIncludedRequest: BaseRequestV3
    {
        public abstract List<Guid> GetIdsFromData();
        public abstract ProjectIdsIncludedRequest GetFilteredRequestByProject<T>(List<Guid> projectIds) where T: BaseRequestV3, new();
    }
}
