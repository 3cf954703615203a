/*
 * Declares a request shape carrying credentials, project ids, an offset, a count and a server
 * state string, plus a generic copy.
 */
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence;
using System;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public interface IOffsetAndCountRequest
    {
        ServerCredentials Credentials { get; }

        Guid[] ProjectIds { get; set; }

        int Offset { get; set; }

        string ServerState { get; set; }

        int Count { get; set; }

        /// <summary>
        /// Callers pick the implementing type to copy into, and only implementers of this interface
        /// qualify.
        /// </summary>
        T Copy<T>() where T : IOffsetAndCountRequest;
    }
}
