/*
 * Holds the WCF message contracts for the alarm-events SOAP operations, one request class and one
 * response class per operation, each serialized as a wrapped body. The wrapper element takes its
 * name and namespace from the MessageContract attribute. Each public field becomes a child
 * element, named after the field and written in its Order position. Requests carry
 * ServerCredentials plus query inputs: a data token, a server timestamp with offset and count, or
 * a history definition with offset and count. Responses return AlarmRecord arrays with the values
 * a caller needs for its next request.
 */
namespace RALROVO.AlarmServer.ServerAccess.V2
{
    using RALROVO.AlarmServer.Shared;
    using RALROVO.AlarmServer.Shared.Data;
    using RALROVO.Core.Access.Client;
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.ServiceModel;

    /// <summary>
    /// Wrapped request for GetChangedStates, paged by an opaque string token rather than by offset;
    /// field names, Order values and namespaces make up the wire format, so changing any of them
    /// changes the XML.
    /// </summary>
    [DebuggerStepThrough, GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(WrapperName="GetChangedStates", WrapperNamespace="http://contracts.example/alarm-events1.0", IsWrapped=true)]
    public class GetChangedStatesRequest
    {
        /// <summary>
        /// Order=0 makes credentials the first child of the wrapper element, ahead of
        /// additionalParams and dataIdToken.
        /// </summary>
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=0)]
        public ServerCredentials credentials;
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=1)]
        public AdditionalParameter[] additionalParams;
        /// <summary>
        /// The response also has a string dataIdToken field, so a value read from one response can
        /// be placed in the next request unchanged.
        /// </summary>
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=2)]
        public string dataIdToken;

        /// <summary>
        /// Leaves all three fields null, so a caller can build an empty message and then set only
        /// the fields it needs.
        /// </summary>
        public GetChangedStatesRequest()
        {
        }

        /// <summary>
        /// Copies each argument into its field with no null check; the additionalParams array is
        /// stored by reference, so later edits to the caller's array show up in the message.
        /// </summary>
        public GetChangedStatesRequest(ServerCredentials credentials, AdditionalParameter[] additionalParams, string dataIdToken)
        {
            this.credentials = credentials;
            this.additionalParams = additionalParams;
            this.dataIdToken = dataIdToken;
        }
    }

    /// <summary>
    /// Response to GetChangedStates, carrying a page of records, a token and a continuation flag.
    /// </summary>
    [DebuggerStepThrough, GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(WrapperName="GetChangedStatesResponse", WrapperNamespace="http://contracts.example/alarm-events1.0", IsWrapped=true)]
    public class GetChangedStatesResponse
    {
        /// <summary>
        /// The element is named GetChangedStatesResult after this field, not after the record type.
        /// </summary>
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=0)]
        public AlarmRecord[] GetChangedStatesResult;
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=1)]
        public string dataIdToken;
        /// <summary>
        /// A bool field defaults to false, so an instance built with the empty constructor reports
        /// no further data unless notFinishedYet is set.
        /// </summary>
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=2)]
        public bool notFinishedYet;

        public GetChangedStatesResponse()
        {
        }

        /// <summary>
        /// Stores the array reference and both values as given; a null record array is accepted and
        /// kept as null.
        /// </summary>
        public GetChangedStatesResponse(AlarmRecord[] GetChangedStatesResult, string dataIdToken, bool notFinishedYet)
        {
            this.GetChangedStatesResult = GetChangedStatesResult;
            this.dataIdToken = dataIdToken;
            this.notFinishedYet = notFinishedYet;
        }
    }

    /// <summary>
    /// Wrapped request for GetChangedStatesSince, which pages by server timestamp, offset and count
    /// instead of a token.
    /// </summary>
    [DebuggerStepThrough, GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(WrapperName="GetChangedStatesSince", WrapperNamespace="http://contracts.example/alarm-events1.0", IsWrapped=true)]
    public class GetChangedStatesSinceRequest
    {
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=0)]
        public ServerCredentials credentials;
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=1)]
        public AdditionalParameter[] additionalParams;
        /// <summary>
        /// DateTime is a value type, so an instance built with the empty constructor sends
        /// DateTime.MinValue rather than omitting the element.
        /// </summary>
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=2)]
        public DateTime serverTimeStamp;
        /// <summary>
        /// With the empty constructor, offset and count both default to 0 and are sent as 0.
        /// </summary>
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=3)]
        public int offset;
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=4)]
        public int count;

        public GetChangedStatesSinceRequest()
        {
        }

        /// <summary>
        /// For example, (creds, null, ts, 0, 100) sets offset to 0, count to 100 and leaves
        /// additionalParams null.
        /// </summary>
        public GetChangedStatesSinceRequest(ServerCredentials credentials, AdditionalParameter[] additionalParams, DateTime serverTimeStamp, int offset, int count)
        {
            this.credentials = credentials;
            this.additionalParams = additionalParams;
            this.serverTimeStamp = serverTimeStamp;
            this.offset = offset;
            this.count = count;
        }
    }

    /// <summary>
    /// Response to GetChangedStatesSince, returning records together with a timestamp and an offset
    /// for the caller's next request.
    /// </summary>
    [DebuggerStepThrough, GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(WrapperName="GetChangedStatesSinceResponse", WrapperNamespace="http://contracts.example/alarm-events1.0", IsWrapped=true)]
    public class GetChangedStatesSinceResponse
    {
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=0)]
        public AlarmRecord[] GetChangedStatesSinceResult;
        /// <summary>
        /// Has the same name and type as the request's serverTimeStamp, so a caller can feed it
        /// straight into the next request.
        /// </summary>
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=1)]
        public DateTime serverTimeStamp;
        /// <summary>
        /// An int, like the request's offset field, so a response's nextOffset of 100 can become
        /// offset 100 in the next request.
        /// </summary>
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=2)]
        public int nextOffset;

        public GetChangedStatesSinceResponse()
        {
        }

        public GetChangedStatesSinceResponse(AlarmRecord[] GetChangedStatesSinceResult, DateTime serverTimeStamp, int nextOffset)
        {
            this.GetChangedStatesSinceResult = GetChangedStatesSinceResult;
            this.serverTimeStamp = serverTimeStamp;
            this.nextOffset = nextOffset;
        }
    }

    /// <summary>
    /// Request for GetCommandsSince, with the same five body members in the same order as
    /// GetChangedStatesSinceRequest; only the wrapper name differs.
    /// </summary>
    [DebuggerStepThrough, GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(WrapperName="GetCommandsSince", WrapperNamespace="http://contracts.example/alarm-events1.0", IsWrapped=true)]
    public class GetCommandsSinceRequest
    {
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=0)]
        public ServerCredentials credentials;
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=1)]
        public AdditionalParameter[] additionalParams;
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=2)]
        public DateTime serverTimeStamp;
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=3)]
        public int offset;
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=4)]
        public int count;

        public GetCommandsSinceRequest()
        {
        }

        /// <summary>
        /// Assigns all five fields from its arguments without checking offset or count, so negative
        /// values pass through to the message.
        /// </summary>
        public GetCommandsSinceRequest(ServerCredentials credentials, AdditionalParameter[] additionalParams, DateTime serverTimeStamp, int offset, int count)
        {
            this.credentials = credentials;
            this.additionalParams = additionalParams;
            this.serverTimeStamp = serverTimeStamp;
            this.offset = offset;
            this.count = count;
        }
    }

    /// <summary>
    /// Response for GetCommandsSince; its records are typed as AlarmRecord, the same element type
    /// the state queries return.
    /// </summary>
    [DebuggerStepThrough, GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(WrapperName="GetCommandsSinceResponse", WrapperNamespace="http://contracts.example/alarm-events1.0", IsWrapped=true)]
    public class GetCommandsSinceResponse
    {
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=0)]
        public AlarmRecord[] GetCommandsSinceResult;
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=1)]
        public DateTime serverTimeStamp;
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=2)]
        public int nextOffset;

        public GetCommandsSinceResponse()
        {
        }

        /// <summary>
        /// Stores the array reference, timestamp and next offset as given.
        /// </summary>
        public GetCommandsSinceResponse(AlarmRecord[] GetCommandsSinceResult, DateTime serverTimeStamp, int nextOffset)
        {
            this.GetCommandsSinceResult = GetCommandsSinceResult;
            this.serverTimeStamp = serverTimeStamp;
            this.nextOffset = nextOffset;
        }
    }

    /// <summary>
    /// Request for GetHistoryOnPath, which replaces additionalParams and the timestamp with a
    /// TreeHistoryDefinition and keeps offset and count paging.
    /// </summary>
    [DebuggerStepThrough, GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(WrapperName="GetHistoryOnPath", WrapperNamespace="http://contracts.example/alarm-events1.0", IsWrapped=true)]
    public class GetHistoryOnPathRequest
    {
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=0)]
        public ServerCredentials credentials;
        /// <summary>
        /// Order=1 places the definition element between credentials and offset.
        /// </summary>
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=1)]
        public TreeHistoryDefinition definition;
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=2)]
        public int offset;
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=3)]
        public int count;

        public GetHistoryOnPathRequest()
        {
        }

        /// <summary>
        /// Copies credentials, definition, offset and count into their fields; the definition
        /// object is stored by reference.
        /// </summary>
        public GetHistoryOnPathRequest(ServerCredentials credentials, TreeHistoryDefinition definition, int offset, int count)
        {
            this.credentials = credentials;
            this.definition = definition;
            this.offset = offset;
            this.count = count;
        }
    }

    /// <summary>
    /// Response for GetHistoryOnPath, which has no timestamp field, so offset is the only paging
    /// value returned.
    /// </summary>
    [DebuggerStepThrough, GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(WrapperName="GetHistoryOnPathResponse", WrapperNamespace="http://contracts.example/alarm-events1.0", IsWrapped=true)]
    public class GetHistoryOnPathResponse
    {
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=0)]
        public AlarmRecord[] GetHistoryOnPathResult;
        /// <summary>
        /// An int in the same form as the request's offset, for use in a follow-up
        /// GetHistoryOnPathRequest.
        /// </summary>
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=1)]
        public int nextOffset;

        public GetHistoryOnPathResponse()
        {
        }

        /// <summary>
        /// Stores the record array by reference along with the next offset.
        /// </summary>
        public GetHistoryOnPathResponse(AlarmRecord[] GetHistoryOnPathResult, int nextOffset)
        {
            this.GetHistoryOnPathResult = GetHistoryOnPathResult;
            this.nextOffset = nextOffset;
        }
    }

    /// <summary>
    /// Request for GetHistoryOfAlarmPoint, laid out like GetHistoryOnPathRequest except that its
    /// definition is an AlarmPointHistoryDefinition.
    /// </summary>
    [DebuggerStepThrough, GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(WrapperName="GetHistoryOfAlarmPoint", WrapperNamespace="http://contracts.example/alarm-events1.0", IsWrapped=true)]
    public class GetHistoryOfAlarmPointRequest
    {
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=0)]
        public ServerCredentials credentials;
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=1)]
        public AlarmPointHistoryDefinition definition;
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=2)]
        public int offset;
        [MessageBodyMember(Namespace="http://contracts.example/alarm-events1.0", Order=3)]
        public int count;

        public GetHistoryOfAlarmPointRequest()
        {
        }

        /// <summary>
        /// Copies all four arguments into their fields with no validation; an offset of 0 and count
        /// of 50, for example, are written to the message exactly as given.
        /// </summary>
        public GetHistoryOfAlarmPointRequest(ServerCredentials credentials, AlarmPointHistoryDefinition definition, int offset, int count)
        {
            this.credentials = credentials;
            this.definition = definition;
            this.offset = offset;
            this.count = count;
        }
    }
}
