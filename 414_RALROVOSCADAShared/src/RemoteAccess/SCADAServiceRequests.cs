/*
 * Defines the request and result messages used for remote access: history reads and writes, alarm
 * and event queries, charts, online changes, project state, the user store, statistics,
 * diagnostics and authentication. Most types are plain data contracts whose wire names come from
 * their DataMember attributes. The rest implement IRalrovoSerializable, take their TypeId from a
 * SerializationGuid attribute through GetType(), and need ReadFrom to consume attributes, elements
 * and lists in the same order and under the same names that WriteTo emits them. SetHistoryRequest
 * and ReplaceHistoryRequest carry their value list only when the serialization parameters hold a
 * history delegate. OffsetAndCountRequestPerProjectV2 and GetHistoryRequestV2 always call their
 * base first, then add their own checks and fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using RALROVO.Audit.Shared;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Ntp;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DomainWrapper.Client;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.StatServer.Shared;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Data contract for a history query on a single data point, bounded by From and To and paged
    /// by Offset and Count. Serializers see only the members marked DataMember, under the names
    /// given there, so renaming a field keeps the wire format but changing a Name string does not.
    /// </summary>
    [DataContract(Name = "getHistPStepRequest")]
    public class GetHistPStepRequest : RequestWithDataPointId
    {
        [DataMember(Name = "providerId")]
        public Guid ProviderId;

        [DataMember(Name = "forceUrl")]
        public String ForceUrl;

        [DataMember(Name = "historyState")]
        public String HistoryState;

        [DataMember(Name = "from")]
        public DateTime From;

        [DataMember(Name = "to")]
        public DateTime To;

        [DataMember(Name = "offset")]
        public Int32 Offset;

        [DataMember(Name = "count")]
        public Int32 Count;
    }

    /// <summary>
    /// Queries several data points at once, given in DpIds, against a single ReferenceTime.
    /// DataSpec travels as a raw Int32, and this class does not check it.
    /// </summary>
    [DataContract(Name = "getHistorySpecificRequest")]
    public class GetHistorySpecificRequest : RequestWithProjectId
    {
        [DataMember(Name = "dpIds")]
        public Guid[] DpIds;

        [DataMember(Name = "providerId")]
        public Guid ProviderId;

        [DataMember(Name = "forceUrl")]
        public String ForceUrl;

        [DataMember(Name = "historyState")]
        public String HistoryState;

        [DataMember(Name = "refTime")]
        public DateTime ReferenceTime;

        [DataMember(Name = "dataSpec")]
        public Int32 DataSpec;

        [DataMember(Name = "offset")]
        public Int32 Offset;

        [DataMember(Name = "count")]
        public Int32 Count;
    }

    /// <summary>
    /// Same shape as the specific history request, but the reference time and data spec are
    /// replaced by an AggregationRequestParameters object, which is serialized as a nested data
    /// contract.
    /// </summary>
    [DataContract(Name = "getHistoryTransformedRequest")]
    public class GetHistoryTransformedRequest : RequestWithProjectId
    {
        [DataMember(Name = "dpIds")]
        public Guid[] DpIds;

        [DataMember(Name = "providerId")]
        public Guid ProviderId;

        [DataMember(Name = "forceUrl")]
        public String ForceUrl;

        [DataMember(Name = "historyState")]
        public String HistoryState;

        [DataMember(Name = "parameters")]
        public AggregationRequestParameters Parameters;

        [DataMember(Name = "offset")]
        public Int32 Offset;

        [DataMember(Name = "count")]
        public Int32 Count;
    }

    /// <summary>
    /// Hand-serialized message carrying credentials, project, data point and provider ids plus a
    /// list of history items. TypeId is looked up from the SerializationGuid attribute on the
    /// runtime type, so a subclass would report its own attribute.
    /// </summary>
    [SerializationGuid("BFE4997B-1F7A-4FA1-99F6-5F4C77811F45")]
    public class SetHistoryRequest : IRalrovoSerializable
    {
        /// <summary>
        /// ReadFrom and WriteTo both use this namespace for every field except the credentials
        /// object, which keeps the two sides in step.
        /// </summary>
        public const String SetHistoryRequestDefinitionsXmlNamespace = "http://dev.jalmedor.eu/scada/history";

        #region Datové ?leny

        private ServerCredentials m_Credentials;
        private Guid m_ProjectId;
        private Guid m_DataPointId;
        private Guid m_ProviderId;
        /// <summary>
        /// Null until it is set through History or filled by ReadFrom.
        /// </summary>
        private List<ValuePropertyHistoryItem> m_History;

        #endregion

        #region Vlastnosti

        public Guid ProjectId
        {
            get { return m_ProjectId; }
            set
            {
                m_ProjectId = value;
            }
        }

        public Guid DataPointId
        {
            get { return m_DataPointId; }
            set
            {
                m_DataPointId = value;
            }
        }

        public Guid ProviderId
        {
            get { return m_ProviderId; }
            set
            {
                m_ProviderId = value;
            }
        }

        public ServerCredentials Credentials
        {
            get { return m_Credentials; }
            set
            {
                m_Credentials = value;
            }
        }

        public List<ValuePropertyHistoryItem> History
        {
            get { return m_History; }
            set
            {
                m_History = value;
            }
        }
        #endregion

        #region IRalrovoSerializationDefinition

        public String DefaultName => "setHistoryRequest";

        public Guid TypeId { get => SerializationGuidAttribute.GetTypeGuid(GetType()); }

        /// <summary>
        /// Reads in the order WriteTo writes: credentials, projId, dpId, providerId, then the value
        /// list. A missing id attribute falls back to Guid.Empty instead of failing.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            m_Credentials = reader.ReadObject<ServerCredentials>("http://dev.jalmedor.eu/auth", "cred");
            m_ProjectId = reader.ReadValueAsAttribute<Guid>(SetHistoryRequestDefinitionsXmlNamespace, "projId", Guid.Empty);
            m_DataPointId = reader.ReadValueAsAttribute<Guid>(SetHistoryRequestDefinitionsXmlNamespace, "dpId", Guid.Empty);
            m_ProviderId = reader.ReadValueAsAttribute<Guid>(SetHistoryRequestDefinitionsXmlNamespace, "providerId", Guid.Empty);

            // The delegate acts only as a switch and is never invoked here. Without an entry under
            // this key, the value list is skipped and m_History keeps its previous value, which is
            // null on a fresh instance.
            Func<IReader, Object> valReader = reader.SerializationParameters.GetData<Func<IReader, Object>>("histValReader", null);
            if (valReader != null)
                m_History = reader.ReadListOfObjects<ValuePropertyHistoryItem>(SetHistoryRequestDefinitionsXmlNamespace, "vals", "hv").ToList();
        }

        /// <summary>
        /// The explicit cast sends the credentials through the IRalrovoSerializable form of
        /// WriteObject. The attributes follow in the order ReadFrom expects them.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://dev.jalmedor.eu/auth", "cred", (IRalrovoSerializable)m_Credentials);
            writer.WriteValueAsAttribute<Guid>(SetHistoryRequestDefinitionsXmlNamespace, "projId", m_ProjectId);
            writer.WriteValueAsAttribute<Guid>(SetHistoryRequestDefinitionsXmlNamespace, "dpId", m_DataPointId);
            writer.WriteValueAsAttribute<Guid>(SetHistoryRequestDefinitionsXmlNamespace, "providerId", m_ProviderId);

            // The list is written only when the writer's parameters hold this entry. History
            // therefore travels only if both the writing and the reading side carry their
            // delegate.
            Action<IWriter, Object> valWriter = writer.SerializationParameters.GetData<Action<IWriter, Object>>("histValWriter", null);
            if (valWriter != null)
                writer.WriteListOfObjects(SetHistoryRequestDefinitionsXmlNamespace, "vals", "hv", m_History);
        }
        #endregion
    }

    /// <summary>
    /// Same layout as SetHistoryRequest, plus a From and To range that is written after the ids and
    /// before the value list.
    /// </summary>
    [SerializationGuid("3DC6C747-C31E-45F2-9EB2-4A97CD8E5363")]
    public class ReplaceHistoryRequest : IRalrovoSerializable
    {
        public const String ReplaceHistoryRequestDefinitionsXmlNamespace = "http://dev.jalmedor.eu/scada/history";

        #region Datové ?leny

        private ServerCredentials m_Credentials;
        private Guid m_ProjectId;
        private Guid m_DataPointId;
        private Guid m_ProviderId;
        private List<ValuePropertyHistoryItem> m_History;
        private DateTime m_From;
        private DateTime m_To;

        #endregion

        #region Vlastnosti

        public Guid ProjectId
        {
            get { return m_ProjectId; }
            set
            {
                m_ProjectId = value;
            }
        }

        public Guid DataPointId
        {
            get { return m_DataPointId; }
            set
            {
                m_DataPointId = value;
            }
        }

        public Guid ProviderId
        {
            get { return m_ProviderId; }
            set
            {
                m_ProviderId = value;
            }
        }

        public DateTime From
        {
            get { return m_From; }
            set
            {
                m_From = value;
            }
        }
        public DateTime To
        {
            get { return m_To; }
            set
            {
                m_To = value;
            }
        }


        public ServerCredentials Credentials
        {
            get { return m_Credentials; }
            set
            {
                m_Credentials = value;
            }
        }

        public List<ValuePropertyHistoryItem> History
        {
            get { return m_History; }
            set
            {
                m_History = value;
            }
        }
        #endregion

        #region IRalrovoSerializationDefinition

        public String DefaultName => "replaceHistoryRequest";

        public Guid TypeId { get => SerializationGuidAttribute.GetTypeGuid(GetType()); }

        public void ReadFrom(IReader reader)
        {
            m_Credentials = reader.ReadObject<ServerCredentials>("http://dev.jalmedor.eu/auth", "cred");
            m_ProjectId = reader.ReadValueAsAttribute<Guid>(ReplaceHistoryRequestDefinitionsXmlNamespace, "projId", Guid.Empty);
            m_DataPointId = reader.ReadValueAsAttribute<Guid>(ReplaceHistoryRequestDefinitionsXmlNamespace, "dpId", Guid.Empty);
            m_ProviderId = reader.ReadValueAsAttribute<Guid>(ReplaceHistoryRequestDefinitionsXmlNamespace, "providerId", Guid.Empty);
            // Missing range attributes fall back to DateTime.MinValue, so a message without them
            // reads as From == To == MinValue.
            m_From = reader.ReadValueAsAttribute<DateTime>(ReplaceHistoryRequestDefinitionsXmlNamespace, "from", DateTime.MinValue);
            m_To = reader.ReadValueAsAttribute<DateTime>(ReplaceHistoryRequestDefinitionsXmlNamespace, "to", DateTime.MinValue);

            // As in SetHistoryRequest, the list is read only when the reader's parameters hold
            // this delegate; otherwise m_History stays as it was.
            Func<IReader, Object> valReader = reader.SerializationParameters.GetData<Func<IReader, Object>>("histValReader", null);
            if (valReader != null)
                m_History = reader.ReadListOfObjects<ValuePropertyHistoryItem>(ReplaceHistoryRequestDefinitionsXmlNamespace, "vals", "hv").ToList();
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://dev.jalmedor.eu/auth", "cred", (IRalrovoSerializable)m_Credentials);
            writer.WriteValueAsAttribute<Guid>(ReplaceHistoryRequestDefinitionsXmlNamespace, "projId", m_ProjectId);
            writer.WriteValueAsAttribute<Guid>(ReplaceHistoryRequestDefinitionsXmlNamespace, "dpId", m_DataPointId);
            writer.WriteValueAsAttribute<Guid>(ReplaceHistoryRequestDefinitionsXmlNamespace, "providerId", m_ProviderId);
            // The range goes between the ids and the list, which is exactly where ReadFrom reads
            // it.
            writer.WriteValueAsAttribute<DateTime>(ReplaceHistoryRequestDefinitionsXmlNamespace, "from", m_From);
            writer.WriteValueAsAttribute<DateTime>(ReplaceHistoryRequestDefinitionsXmlNamespace, "to", m_To);

            Action<IWriter, Object> valWriter = writer.SerializationParameters.GetData<Action<IWriter, Object>>("histValWriter", null);
            if (valWriter != null)
                writer.WriteListOfObjects(ReplaceHistoryRequestDefinitionsXmlNamespace, "vals", "hv", m_History);
        }
        #endregion
    }
    
    [DataContract(Name = "getChartRequest")]
    public class GetChartRequest : RequestWithProjectId
    {
        [DataMember(Name = "chartId")]
        public Guid ChartId;
    }

    /// <summary>
    /// ProviderId is nullable here, unlike in the other history requests, so it can be left out of
    /// the message entirely.
    /// </summary>
    [DataContract(Name = "getAlarmHistoryRequest")]
    public class GetAlarmHistoryRequest : RequestWithProjectId
    {
        [DataMember(Name = "providerId")]
        public Guid? ProviderId;

        [DataMember(Name = "path")]
        public String Path;

        [DataMember(Name = "dpIds")]
        public Guid[] DpIds;

        [DataMember(Name = "from")]
        public DateTime From;

        [DataMember(Name = "to")]
        public DateTime To;

        [DataMember(Name = "offset")]
        public Int32 Offset;

        [DataMember(Name = "count")]
        public Int32 Count;
    }

    /// <summary>
    /// Paging comes from the OffsetAndCountRequest base. Categories, Domains and Users travel under
    /// the short wire names cs, do and us, and DetailsAll and DetailsAny carry two separate arrays
    /// of AuditDetailItemFilter.
    /// </summary>
    [DataContract(Name = "getEventHistoryRequest")]
    public class GetEventHistoryRequest : OffsetAndCountRequest
    {
        [DataMember(Name = "from")]
        public DateTime From;

        [DataMember(Name = "to")]
        public DateTime To;

        [DataMember(Name = "includeSystemEvents")]
        public Boolean IncludeSystemEvents;

        [DataMember(Name = "estimateRemainingCount")]
        public Boolean EstimateRemainingCount;

        [DataMember(Name = "cs")]
        public String[] Categories;

        [DataMember(Name = "do")]
        public String[] Domains;

        [DataMember(Name = "us")]
        public String[] Users;

        [DataMember(Name = "detailsAll")]
        public AuditDetailItemFilter[] DetailsAll;

        [DataMember(Name = "detailsAny")]
        public AuditDetailItemFilter[] DetailsAny;
    }

    [DataContract(Name = "blockSettings")]
    public class BlockSettings
    {
        [DataMember(Name = "blocks")]
        public BlockConfiguration Blocks;
    }

    /// <summary>
    /// Pairs one data point id with its block settings. SetOnlineChangesRequest sends an array of
    /// these in a single call.
    /// </summary>
    [DataContract(Name = "onlineChangeRequest")]
    public class OnlineChangeRequest
    {
        [DataMember(Name = "dpId")]
        public Guid DpId;

        [DataMember(Name = "blockSettings")]
        public BlockSettings BlockSettings;
    }

    [DataContract(Name = "setOnlineChangesRequest")]
    public class SetOnlineChangesRequest : RequestWithProjectId
    {
        [DataMember(Name = "requests")]
        public OnlineChangeRequest[] Requests;
    }

    /// <summary>
    /// Adds no fields to the paging base; it only supplies a SerializationGuid and its own
    /// DefaultName.
    /// </summary>
    [SerializationGuid("84DD3B58-65A1-4654-BB75-7F639B5B7C37")]
    [DataContract(Name = "getProjectStats")]
    public class GetProjectStatsRequest : OffsetAndCountRequest
    {
        public override String DefaultName => "getProjectStatsReq";
    }

    /// <summary>
    /// Value-type result with a code and a message. It can be sent either as a data contract or
    /// through IRalrovoSerializable.
    /// </summary>
    [SerializationGuid("5ABC9086-A81D-4351-A096-61E6536E5613")]
    [DataContract(Name = "errorResult")]
    public struct ErrorResult : IRalrovoSerializable
    {
        public const String ErrorResultXmlNamespace = "http://dev.jalmedor.eu/scada/error-reporting";

        /// <summary>
        /// Only two codes exist, so any failure, whether built from an exception or from a text, is
        /// reported as Exception.
        /// </summary>
        public enum ErrorCode
        {
            Ok = 0,
            Exception = 1
        }

        /// <summary>
        /// Shared success value with the message "OK". By contrast, default(ErrorResult) also has
        /// Code Ok, but its Message is null.
        /// </summary>
        public static readonly ErrorResult Ok = new ErrorResult() { Code = ErrorCode.Ok, Message = "OK" };

        [DataMember(Name = "errorCode")]
        public ErrorCode Code;

        [DataMember(Name = "errorMessage")]
        public String Message;

        /// <summary>
        /// Keeps only the exception's Message, so the exception type and stack trace are lost. A
        /// null exc throws NullReferenceException when Message is read.
        /// </summary>
        public ErrorResult(Exception exc)
        {
            Code = ErrorCode.Exception;
            Message = exc.Message;
        }

        public ErrorResult(String message)
        {
            Code = ErrorCode.Exception;
            Message = message;
        }

        #region IDataDefinition

        public String DefaultName => "errorResult";

        public Guid TypeId { get => SerializationGuidAttribute.GetTypeGuid(GetType()); }

        /// <summary>
        /// A missing code reads as Ok and a missing message as an empty string, so an empty element
        /// deserializes as a success.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            Code = reader.ReadValueAsAttribute<ErrorCode>(ErrorResultXmlNamespace, "code", ErrorCode.Ok);
            Message = reader.ReadValueAsAttribute<String>(ErrorResultXmlNamespace, "message", String.Empty);
        }

        /// <summary>
        /// Writes the code and the message as attributes under the same names ReadFrom reads.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<ErrorCode>(ErrorResultXmlNamespace, "code", Code);
            writer.WriteValueAsAttribute<String>(ErrorResultXmlNamespace, "message", Message);
        }
        #endregion
    }

    [DataContract(Name = "setProjectStateRequest")]
    public class SetProjectStateRequest : RequestWithProjectIdAndDeletingDatax
    {
        [DataMember(Name = "cmd")]
        public ProjectStateCommand Command;
    }

    [DataContract(Name = "setProjectPriorityRefreshRequest")]
    public class SetProjectPriorityRefresh : RequestWithProjectId
    {
        [DataMember(Name = "dpIds")]
        public Guid[] DpIds;
    }

    /// <summary>
    /// Marked obsolete but still serializable. A pair of strings, with the key stored as an
    /// attribute and the value as an element.
    /// </summary>
    [Obsolete("Pouzit misto toho RALROVO.Core...SimpleKeyValuePair. Domluvit s Karlem N. deserializaci.")]
    [SerializationGuid("DBD7CDD4-5D6A-4232-94A6-E030A3BB4419")]
    [DataContract(Name = "userStoreKvp")]
    public struct UserStoreKvp : IRalrovoSerializable
    {
        [DataMember(Name = "key")]
        public String Key;

        [DataMember(Name = "value")]
        public String Value;

        public UserStoreKvp(String key, String value)
        {
            Key = key;
            Value = value;
        }

        #region IRalrovoSerializableDefinition

        public String DefaultName => "usKvp";

        public Guid TypeId { get => SerializationGuidAttribute.GetTypeGuid(GetType()); }

        /// <summary>
        /// Missing parts fall back to an empty string, never to null.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            Key = reader.ReadValueAsAttribute<String>("http://dev.jalmedor.eu/scada/user-store", "key", "");
            Value = reader.ReadValueAsElement<String>("http://dev.jalmedor.eu/scada/user-store", "value", "");
        }

        /// <summary>
        /// Null parts are skipped when writing. Because ReadFrom falls back to an empty string, a
        /// pair with a null Value comes back from a round trip with Value "" rather than null.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            if (Key != null)
            {
                writer.WriteValueAsAttribute<String>("http://dev.jalmedor.eu/scada/user-store", "key", Key);
            }
            if (Value != null)
            {
                writer.WriteValueAsElement<String>("http://dev.jalmedor.eu/scada/user-store", "value", Value);
            }
        }
        #endregion

        #region Predefinovací metody

        /// <summary>
        /// Vrátí jednorádkový text popisující klíč a jeho hodnotu.
        /// </summary>
        /// <returns>Jednorádkový text popisující klíč a jeho hodnotu</returns>
        public override String ToString()
        {
            // For Key "a" and Value "b" this returns "a:b". A null part renders as empty, so a
            // null Key with Value "b" gives ":b".
            return $"{Key}:{Value}";
        }

        #endregion
    }

    [DataContract(Name = "userStoreGetRecordsRequest")]
    public class UserStoreGetRecords : RequestBase
    {
        [DataMember(Name = "keys")]
        public String[] Keys;

        [DataMember(Name = "values")]
        public String[] Values;
    }

    [DataContract(Name = "userStoreSetRecordsRequest")]
    public class UserStoreSetRecords : RequestBase
    {
        /// <summary>
        /// Each record is a UserStoreKvp, so the same key can appear more than once in the array;
        /// this class does not check for duplicates.
        /// </summary>
        [DataMember(Name = "records")]
        public UserStoreKvp[] Records;
    }

    /// <summary>
    /// Result of saving a chart: the id of the chart that was created or updated, plus a set of
    /// file names.
    /// </summary>
    [SerializationGuid("AC3673DA-05F5-47C0-B6BF-E67AD68C637F")]
    [DataContract(Name = "setChartResult")]
    public class SetChartResult : IRalrovoSerializable
    {
        /// <summary>
        /// A HashSet, so adding the same name twice keeps one entry. The set can only be filled
        /// through Add or ReadFrom.
        /// </summary>
        private HashSet<String> m_ExistFiles;
        public Guid CreatedOrUpdatedChartId;

        /// <summary>
        /// Starts with an empty id and an empty set, so Add works right after construction.
        /// </summary>
        public SetChartResult()
        {
            CreatedOrUpdatedChartId = Guid.Empty;
            m_ExistFiles = new HashSet<String>();
        }

        public void Add(String item)
        {
            m_ExistFiles.Add(item);
        }

        public String DefaultName => "setChartResult";

        /// <summary>
        /// The id falls back to Guid.Empty when missing. A list that reads as null leaves the
        /// existing set in place, while a non-null list replaces it, dropping any names added
        /// earlier and merging duplicates.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            CreatedOrUpdatedChartId = reader.ReadValueAsAttribute<Guid>("http://dev.jalmedor.eu/scada/charts", "id", Guid.Empty);

            var files = reader.ReadListOfValues<String>("http://dev.jalmedor.eu/scada/charts", "existFiles", "f");
            if (files != null)
                m_ExistFiles = new HashSet<String>(files);
        }

        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        /// <summary>
        /// Guid.Empty is passed as the id's default, the same value ReadFrom falls back to, so an
        /// empty id reads back as empty. The file names go after the id in the order ReadFrom reads
        /// them.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<Guid>("http://dev.jalmedor.eu/scada/charts", "id", CreatedOrUpdatedChartId, Guid.Empty);

            if (m_ExistFiles != null)
                writer.WriteListOfValues<String>("http://dev.jalmedor.eu/scada/charts", "existFiles", "f", m_ExistFiles);
        }
    }

    [DataContract(Name = "removeChartRequest")]
    public class RemoveChartRequest : RequestWithProjectId
    {
        [DataMember(Name = "chartId")]
        public Guid ChartId;
    }

    [DataContract(Name = "removeAllChartsRequest")]
    public class RemoveAllChartsRequest : RequestWithProjectId
    {
    }

    /// <summary>
    /// Removing charts of a project; the server (292) answers its chart removals under its name.
    /// </summary>
    public class RemoveChartsFromListRequest : RequestWithProjectId
    {
        public const string Name = "removeChartsFromListResult";
    }

    [DataContract(Name = "setStatisticRecordsRequest")]
    public class SetStatisticRecordsRequest : RequestBase
    {
        [DataMember(Name = "data")]
        public StatisticRecord[] Data;
    }

    /// <summary>
    /// One statistic entry: a string id, a Value with its Weight, the MessageOperation to apply,
    /// and an optional array of context entries.
    /// </summary>
    [DataContract(Name = "statisticRecord")]
    public class StatisticRecord
    {
        [DataMember(Name = "id")]
        public String Id;

        [DataMember(Name = "value")]
        public Double Value;

        [DataMember(Name = "weight")]
        public Double Weight;

        [DataMember(Name = "operation")]
        public MessageOperation Operation;

        [DataMember(Name = "context")]
        public StatisticContext[] Context;
    }

    /// <summary>
    /// A key/value context entry; IsKey marks the entries flagged as keys.
    /// </summary>
    [DataContract(Name = "statisticContext")]
    public struct StatisticContext
    {
        [DataMember(Name = "key")]
        public String Key;

        [DataMember(Name = "value")]
        public String Value;

        [DataMember(Name = "isKey")]
        public Boolean IsKey;

        /// <summary>
        /// For Key "site", Value "A" and IsKey true this returns "key=site;value=A;isKey=True",
        /// since Boolean formats as True or False.
        /// </summary>
        public override String ToString()
        {
            return $"key={Key};value={Value};isKey={IsKey}";
        }
    }

    /// <summary>
    /// Both level limits are nullable, so each can be left out independently of ProblemsOnly.
    /// </summary>
    [DataContract(Name = "getDiagnosticsDataRequest")]
    public class GetDiagnosticsDataRequest : RequestWithProjectId
    {
        [DataMember(Name = "problemsOnly")]
        public Boolean ProblemsOnly;

        [DataMember(Name = "maxLevel")]
        public Int32? MaxLevel;

        [DataMember(Name = "maxLevelFromDatapoints")]
        public Int32? MaxLevelFromDatapoints;
    }

    /// <summary>
    /// AuthInfoType is nullable, so the request can be sent without choosing a type.
    /// </summary>
    [DataContract(Name = "getAuthInfoRequestV2")]
    public class GetAuthInfoRequestV2 : RequestBase
    {
        [DataMember(Name = "authInfoType")]
        public DomainWrapperClient.AuthInfoType? AuthInfoType;
    }

    [DataContract(Name = "getDomainAuthPolicyRequestV2")]
    public class GetDomainAuthPolicyRequestV2 : RequestBase
    {
        [DataMember(Name = "authInfoType")]
        public DomainWrapperClient.AuthInfoType? AuthInfoType;

        [DataMember(Name = "domainName")]
        public String DomainName;
    }

    /// <summary>
    /// Abstract base for per-project paged requests. It adds project, offset, count and an optional
    /// server state on top of RequestBase in validation, reading and writing.
    /// </summary>
    [DataContract(Name = "offsetAndCountRequestPerProjectV2")]
    public abstract class OffsetAndCountRequestPerProjectV2 : RequestBase
    {
        [DataMember(Name = "projId")]
        public Guid ProjectId;

        [DataMember(Name = "offset")]
        public Int32 Offset;

        [DataMember(Name = "count")]
        public Int32 Count;

        [DataMember(Name = "serverState")]
        public String ServerState;

        public override String DefaultName => "ofsAndCountReqPerProj";

        /// <summary>
        /// Runs the base checks first and then adds one message per broken rule without stopping.
        /// For example, ProjectId empty, Count 0 and Offset -1 add three messages after whatever
        /// the base reports.
        /// </summary>
        public override void SimpleValidate(String path, SimpleValidator validator)
        {
            base.SimpleValidate(path, validator);
            if (ProjectId == Guid.Empty)
                validator.Add("ProjectId cannot be empty.");
            if (Count <= 0)
                validator.Add("Count must be greater than zero.");
            if (Offset < 0)
                validator.Add("Offset cannot be negative.");
        }

        /// <summary>
        /// Reads after the base fields. Defaults are projId Guid.Empty, offset 0, count 0 and
        /// serverState null, so a message without count reads Count 0, which SimpleValidate then
        /// rejects.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            ProjectId = reader.ReadValueAsAttribute<Guid>(RequestXmlNamespace, "projId", Guid.Empty);
            Offset = reader.ReadValueAsAttribute<Int32>(RequestXmlNamespace, "offset", 0);
            Count = reader.ReadValueAsAttribute<Int32>(RequestXmlNamespace, "count", 0);
            ServerState = reader.ReadValueAsAttribute<String>(RequestXmlNamespace, "serverState", null);
        }

        /// <summary>
        /// Offset and count are passed with 0 as their default, matching ReadFrom's fallback.
        /// ServerState is written only when non-null, and ReadFrom's null fallback restores null on
        /// the other side.
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute<Guid>(RequestXmlNamespace, "projId", ProjectId);
            writer.WriteValueAsAttribute<Int32>(RequestXmlNamespace, "offset", Offset, 0);
            writer.WriteValueAsAttribute<Int32>(RequestXmlNamespace, "count", Count, 0);
            if (ServerState != null)
                writer.WriteValueAsAttribute<String>(RequestXmlNamespace, "serverState", ServerState);
        }
    }

    /// <summary>
    /// Pairs a provider id with a data point id. GetHistoryRequestV2 sends a list of these in place
    /// of separate id arrays.
    /// </summary>
    [DataContract(Name = "getHistoryRequestTupleV2")]
    public class HistoryTuple
    {
        [DataMember(Name = "providerId")]
        public Guid ProviderId { get; set; }

        [DataMember(Name = "dpId")]
        public Guid DpId { get; set; }
    }

    [DataContract(Name = "getHistoryRequestV2")]
    public class GetHistoryRequestV2 : OffsetAndCountRequestPerProjectV2
    {
        [DataMember(Name = "providerDps")]
        public IList<HistoryTuple> ProvidersDps;
        [DataMember(Name = "historyState")]
        public String HistoryState;
        [DataMember(Name = "from")]
        public DateTime From;
        [DataMember(Name = "to")]
        public DateTime To;
        /// <summary>
        /// Travels under the wire name dpOffset and is validated against the size of ProvidersDps.
        /// </summary>
        [DataMember(Name = "dpOffset")]
        public Int32 VariableOffset;

        /// <summary>
        /// Adds history rules to the per-project checks, so a request can collect errors from both
        /// levels in one pass.
        /// </summary>
        public override void SimpleValidate(String path, SimpleValidator validator)
        {
            base.SimpleValidate(path, validator);
            // A null list and an empty list are both reported with the same message.
            if (ProvidersDps == null || ProvidersDps.Count == 0)
                validator.Add("ProvidersDps cannot be empty.");
            // The null-conditional comparison skips this check when the list is null or empty, so
            // an empty list yields only the message above. With 3 tuples, VariableOffset 0 to 2
            // passes and 3 is reported; negative values are not checked here.
            if (ProvidersDps?.Count > 0 && VariableOffset >= ProvidersDps.Count)
                validator.Add("VariableOffset cannot be greater than ProvidersDps.Count.");
            // Equal dates pass, so From == To is an accepted range.
            if (From > To)
                validator.Add("Date 'From' cannot be greater than date 'To'.");
        }

        /// <summary>
        /// Writes the per-project base fields first, then the tuple list under
        /// providersDps/providerDp when the list is non-null.
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            if (ProvidersDps != null)
                writer.WriteListOfValues<HistoryTuple>(RequestXmlNamespace, "providersDps", "providerDp", ProvidersDps);
        }
    }
}
