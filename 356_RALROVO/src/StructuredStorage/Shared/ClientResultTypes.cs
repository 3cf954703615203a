/*
 * Shared types for the structured storage client: where a result came from, who handles errors,
 * and a status snapshot. Neither enum here has a string converter attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RALROVO.StructuredStorage.Shared
{
    #region Common

    public enum StructuredStorageResultSource
    {
        Client,
        Server,
        Comm
    }

    public enum SSErrorHandling
    {
        ThrowByFacade,
        HandledByClient
    }

    #endregion // Common

    #region StructuredStorageClient

    /// <summary>
    /// A mutable struct, so by default IsConnected and IsReady are false and the message strings
    /// are null.
    /// </summary>
    public struct StructuredStorageCheckResult
    {
        public bool IsConnected;
        public bool IsReady;
        public string ErrorMessageShort;
        public string ErrorMessageFull;
        public Core.Rest.RemoteData.PingOutput PingOutput;
    }

    #endregion // StructuredStorageClient
}
