using System;
using RALROVO.Core.Persistence.Fingerprint;
using RALROVO.Core.Persistence.Serialization;
using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    /// <summary>
    /// An audit record.
    /// </summary>
    /// 
    /// <remarks>
    /// Source is not Et/Cat but domain, user, project and channel.
    /// Priority of Et normally does not exist; that it is why it is used only for category (register etc.).
    /// </remarks>
    public class AuditRecord : IEquatable<AuditRecord>
    {
        #region Enums

        /// <summary>
        /// This selects what ComputeFingerprint returns: a string hash, or an int for GetHashCode.
        /// </summary>
        private enum FingerprintResultType
        {
            String_Base64Hash,
            Int_HashCode
        }

        #endregion


        #region Fields

        /// <summary>
        /// Real storage of this class's <see cref="SourceType"/> field.
        /// </summary>
        /// <remarks>DON'T USE m_SourceType directly. Use SourceType property or SourceType_Transfer property (for serialization/de-serialization).</remarks>
        private string m_SourceType;

        /// <summary>
        /// Real storage of this class's <see cref="SourceId"/> field.
        /// </summary>
        /// <remarks>DON'T USE m_SourceId directly. Use SourceId property or SourceId_Transfer property (for serialization/de-serialization).</remarks>
        private string m_SourceId;

        /// <summary>
        /// Formatting string for the message.<br/>
        /// Real storage of this class's <see cref="FormattingStr"/> field.
        /// </summary>
        /// <remarks>DON'T USE m_FormattingStr directly. Use FormattingStr property.</remarks>
        [JsonIgnore]
        private string m_FormattingStr;

        /// <summary>
        /// MAYBE USUALLY PRETTY FAST (SOMETIMES SOME ms).
        /// Real storage of this class's <see cref="Timestamp"/> field.<br/>
        /// UPDATED ALWAYS WHEN THE RECORD IS SENT METHOD Add IN API.
        /// </summary>
        /// <remarks>DON'T USE m_Timestamp_DontUseDirectly directly. Use Timestamp property or Timestamp_Transfer property (for serialization/de-serialization).</remarks>
        private DateTime m_Timestamp_DontUseDirectly;

        /// <summary>
        /// Real storage of this class's <see cref="LastTimestamp"/> field. How to use:<br/>
        /// 1) Use nullable value taken by <see cref="AuditClient.GetLatestRecord"/> method.<br/>
        /// 2) Compute count of records after this timestamp, for example, by GetCount() is AuditClient.<br/>
        /// 3) Set Timestamp and LastTimestamp to this field and use method AuditClient.Add()<br/>
        /// </summary>
        /// <remarks>DON'T USE m_LastTimestamp_DontUseDirectly directly. Use LastTimestamp property.</remarks>
        private DateTime? m_LastTimestamp_DontUseDirectly;

        #endregion




        #region Properties

        /// <summary>
        /// Default source type. Used as source type when SourceType value is set to it.<br/>
        /// Set this property from application code once.
        /// </summary>
        [JsonIgnore]
        public static string DefaultSourceType { get; set; }

        /// <summary>
        /// Default source id. Used as source id when SourceId value is set to it.<br/>
        /// Set this property from application code once.
        /// </summary>
        [JsonIgnore]
        public static string DefaultSourceId { get; set; }




        /// <summary>
        /// Source type of this audit record.<br/>
        /// If the source type should be the default ones, you can set directly to this property e.g. from application setting:<br/>
        /// --- SourceType = "Application";<br/>
        /// If you not know the default source type value (startup etc.), you should use <see cref="DefaultSourceType"/> static property:<br/>
        /// --- SourceType = AuditRecord.DefaultSourceType;
        /// </summary>
        [JsonIgnore]
        public string SourceType
        {
            get
            {
                // A null stored value falls back to the current static default, so changing
                // DefaultSourceType later changes what existing records report.
                return m_SourceType ?? DefaultSourceType;
            }
            set
            {
                // A value equal to the default is stored as null, so it is left out of the JSON
                // and resolves to whatever default the reader has.
                m_SourceType = (value == DefaultSourceType) ? null : value;
            }
        }

        /// <summary>
        /// Source id of this audit record.<br/>
        /// If the source type should be the default ones, you can set directly to this property e.g. from application setting:<br/>
        /// --- SourceId = "Indexer";<br/>
        /// If you not know the default source type value (startup etc.), you should use <see cref="DefaultSourceId"/> static property:<br/>
        /// --- AuditRecord.DefaultSourceId = "Application";<br/>
        /// </summary>
        [JsonIgnore]
        public string SourceId
        {
            get
            {
                return m_SourceId ?? DefaultSourceId;
            }
            set
            {
                m_SourceId = (value == DefaultSourceId) ? null : value;
            }
        }



        /// <summary>
        /// Transfers the source type; null when it equals <see cref="DefaultSourceType"/>.
        /// </summary>
        /// <remarks>Value of this field used for serialization or de-serialization (depending on who uses it).</remarks>
        [JsonProperty("st", NullValueHandling = NullValueHandling.Ignore)]
        private string SourceType_Transfer
        {
            get
            {
                // This returns the raw stored value, so the default is never written out and
                // records that use it stay short.
                return m_SourceType;
            }
            set
            {
                // On read a value equal to the local default collapses to null, in the same way as
                // the public setter.
                m_SourceType = (value == DefaultSourceType) ? null : value;
            }
        }

        /// <summary>
        /// Transfers the source id; null when it equals <see cref="DefaultSourceId"/>.
        /// </summary>
        /// <remarks>Value of this field used for serialization or de-serialization (depending on who uses it).</remarks>
        [JsonProperty("si", NullValueHandling = NullValueHandling.Ignore)]
        private string SourceId_Transfer
        {
            get
            {
                return m_SourceId;
            }
            set
            {
                m_SourceId = (value == DefaultSourceId) ? null : value;
            }
        }




        /// <summary>
        /// Id of the project.
        /// </summary>
        [JsonProperty("p", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ProjectId { get; set; }

        /// <summary>
        /// Id of the datapoint.
        /// </summary>
        [JsonIgnore]
        public Guid? DatapointId { get; set; }

        /// <summary>
        /// Id of the domain.
        /// </summary>
        [JsonProperty("do", NullValueHandling = NullValueHandling.Ignore)]
        public string Domain { get; set; }

        /// <summary>
        /// Id of the user.
        /// </summary>
        [JsonProperty("u", NullValueHandling = NullValueHandling.Ignore)]
        public string User { get; set; }


        /// <summary>
        /// Category of the audit record.
        /// </summary>
        [JsonProperty("c", NullValueHandling = NullValueHandling.Ignore)]
        public string Category { get; set; }



        /// <summary>
        /// Formatting string used to create message displayed from logs.<br/>
        /// NEVER RETURNS NULL, instead, returns empty string.<br/>
        /// Real storage field name: <see cref="m_FormattingStr"/>
        /// </summary>
        [JsonProperty("fs", NullValueHandling = NullValueHandling.Ignore)]
        public string FormattingStr
        {
            get { return m_FormattingStr ?? string.Empty; }
            // Null becomes an empty string and other values are trimmed, so " a " and "a"
            // fingerprint the same.
            set { m_FormattingStr = value == null ? string.Empty : value.Trim(); }
        }


        /// <summary>
        /// Object containing all formatting parameters.
        /// </summary>
        [JsonProperty("fp", NullValueHandling = NullValueHandling.Ignore)]
        public AuditParameters Parameters { get; set; }


        /// <summary>
        /// Number of events that are combined into this record.
        /// </summary>
        /// <remarks>
        /// This property is not currently supported by ES.
        /// </remarks>
        [JsonProperty("ct", NullValueHandling = NullValueHandling.Ignore)]
        public int? Count { get; set; }



        /// <summary>
        /// Timestamp (UTC) of this audit record when the event occurred (when this object was created).<br/>
        /// MAYBE USUALLY PRETTY FAST (SOMETIMES SOME ms).<br/>
        /// UPDATED ALWAYS WHEN THE RECORD IS SENT TO METHOD Add IN API.<br/>
        /// Real storage field name: <see cref="m_Timestamp_DontUseDirectly"/>
        /// </summary>
        [JsonProperty("t")]
        public DateTime Timestamp
        {
            get { return m_Timestamp_DontUseDirectly; }
            // The value is cut down to whole milliseconds on every set, so a JSON round trip and
            // Equals agree.
            set { m_Timestamp_DontUseDirectly = CropDateTime(value); }
        }

        /// <summary>
        /// How to use:<br/>
        /// 1) Use nullable value taken by <see cref="AuditClient.GetLatestRecord"/> method.<br/>
        /// 2) Compute count of records after this timestamp, for example, by GetCount() is AuditClient.<br/>
        /// 3) Set Timestamp and LastTimestamp to this field and use method AuditClient.Add()<br/>
        /// May be null.<br/>
        /// Real storage field name: <see cref="m_LastTimestamp_DontUseDirectly"/>
        /// </summary>
        [JsonProperty("lt", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastTimestamp
        {
            get { return m_LastTimestamp_DontUseDirectly; }
            // Null is kept as null; other values are cut to milliseconds just like Timestamp.
            set { m_LastTimestamp_DontUseDirectly = value == null ? (DateTime?)null : CropDateTime(value.Value); }
        }




        /// <summary>
        /// Details of this audit record. Are stored always sorted by alphabet.
        /// </summary>
        [JsonProperty("de", NullValueHandling = NullValueHandling.Ignore)]
        public AuditDetails Details { get; set; }

        #endregion




        #region Constructors

        /// <summary>
        /// CTOR. Does nothing.
        /// </summary>
        public AuditRecord() { }

        #endregion




        #region Static factory methods

        /// <summary>
        /// Creates new instance of AuditRecord without parameters (<see cref="AuditParameters"/>) values.<br/>
        /// Other values are copied or updated to valid value. That mean empty strings are replaced by null values.<br/>
        /// Null values are recognized (fingerprints) different from empty strings.
        /// </summary>
        private static AuditRecord Create_FromAuditParameters(string sourceType, string sourceId, Guid? projectId, DateTime time, string domain, string user, string category, string formattingStr, AuditParameters parameters)
        {
            // Blank strings become null and an empty Guid becomes null, so equal inputs give equal
            // fingerprints. Null source values then resolve to the static defaults.
            return new AuditRecord
            {
                SourceType = string.IsNullOrWhiteSpace(sourceType) ? null : sourceType,
                SourceId = string.IsNullOrWhiteSpace(sourceId) ? null : sourceId,
                Timestamp = time,
                ProjectId = projectId == Guid.Empty ? null : projectId,
                Domain = string.IsNullOrWhiteSpace(domain) ? null : domain,
                User = string.IsNullOrWhiteSpace(user) ? null : user,
                Category = string.IsNullOrWhiteSpace(category) ? null : category,
                FormattingStr = formattingStr,
                Parameters = parameters,
                Count = null,
                LastTimestamp = null,
                Details = null
            };
        }


        /// <summary>
        /// Creates new instance of AuditRecord that uses typed parameters <see cref="AuditParameters"/>.<br/>
        /// <see cref="AuditParameters"/> are computed from values of parameter <paramref name="parameters"/>.
        /// </summary>
        public static AuditRecord Create_FromTypedParameters(string sourceType, string sourceId, Guid? projectId, DateTime time, string domain, string user, string category, string formattingStr, object[] parameters)
        {
            return Create_FromAuditParameters(sourceType, sourceId, projectId, time, domain, user, category, formattingStr, AuditParameters.Create_FromTypedParameters(parameters));
        }



        /// <summary>
        /// Creates new instance of AuditRecord that uses persistent parameters <see cref="AuditParameters"/> in serialized Event System
        /// format (serialized using Access EM format).<br/>
        /// </summary>
        public static AuditRecord Create_FromSerializedEventSystemParameters(string sourceType, string sourceId, Guid? projectId, DateTime time, string domain, string user, string category, string formattingStr, string parameters)
        {
            return Create_FromAuditParameters(sourceType, sourceId, projectId, time, domain, user, category, formattingStr, AuditParameters.Create_FromSerializedEventSystemParameters(parameters));
        }

        /// <summary>
        /// Creates new instance of AuditRecord that uses persistent parameters <see cref="AuditParameters"/>.<br/>
        /// </summary>
        public static AuditRecord Create_FromPersistentParameters(string sourceType, string sourceId, Guid? projectId, DateTime time, string domain, string user, string category, string formattingStr, PersistentParam[] parameters)
        {
            return Create_FromAuditParameters(sourceType, sourceId, projectId, time, domain, user, category, formattingStr, AuditParameters.Create_FromPersistentParameters(parameters));
        }

        /// <summary>
        /// Creates new instance of AuditRecord that uses serialized persistent parameters <see cref="AuditParameters"/> and serialized details.<br/>
        /// </summary>
        public static AuditRecord Create_FromSerializedPersistentParameters(string sourceType, string sourceId, Guid? projectId, DateTime time, string domain, string user, string category, string details, string formattingStr, string parameters)
        {
            // This path also builds Details from JSON, and only when the text is not blank; a
            // blank text leaves Details null.
            return new AuditRecord
            {
                SourceType = string.IsNullOrWhiteSpace(sourceType) ? null : sourceType,
                SourceId = string.IsNullOrWhiteSpace(sourceId) ? null : sourceId,
                Timestamp = time,
                ProjectId = projectId == Guid.Empty ? null : projectId,
                Domain = string.IsNullOrWhiteSpace(domain) ? null : domain,
                User = string.IsNullOrWhiteSpace(user) ? null : user,
                Category = string.IsNullOrWhiteSpace(category) ? null : category,
                FormattingStr = formattingStr,
                Parameters = AuditParameters.Create_FromSerializedPersistentParameters(parameters),
                Count = null,
                LastTimestamp = null,
                Details = string.IsNullOrWhiteSpace(details) ? null : AuditDetails.Create_FromSerializedDetails(details)
            };
        }

        #endregion




        #region Fingerprint helpers

        private DateTime CropDateTime(DateTime dt)
        {
            // 10000 ticks make one millisecond, so 637000000012345678 ticks become
            // 637000000012340000. Integer division truncates, and Kind is kept.
            return new DateTime(dt.Ticks / 10000 * 10000, dt.Kind);
        }

        private object ComputeFingerprint(FingerprintResultType resultType, bool forReduction)
        {
            using (var fp = new FingerprintGenerator())
            {
                // The reduction hash leaves out the timestamp, so the same event repeated at
                // different times hashes the same.
                if (!forReduction)
                {
                    fp.AddData((DateTime?)Timestamp);
                }

                // The order of fields is part of the hash, so reordering them changes every stored
                // identity hash.
                fp.AddData(SourceType);
                fp.AddData(SourceId);
                fp.AddData(ProjectId);
                fp.AddData(Domain);
                fp.AddData(User);
                fp.AddData(Category);
                fp.AddData(FormattingStr);
                fp.AddData(Parameters?.SerializedPersistentParameters);

                // Null details add a null marker, while an empty list adds a count of 0, so the
                // two hash differently even though AuditDetails.Equals treats them as equal.
                if (Details == null)
                {
                    fp.AddNull();
                }
                else
                {
                    Details?.AddFingerprint(fp);
                }

                // The result is only read after Finish, inside the using block, before the
                // generator is disposed.
                fp.Finish();

                switch (resultType)
                {
                    case FingerprintResultType.String_Base64Hash:
                        return fp.ResultAsBase64Hash;

                    case FingerprintResultType.Int_HashCode:
                        return fp.ResultAsHashCode;

                    default:
                        throw new ArgumentOutOfRangeException($"Unsupported {nameof(FingerprintResultType)} '{resultType}'");
                }
            }
        }

        #endregion




        #region Public compare methods

        /// <summary>
        /// Returns Base64 hash of this audit record which is fully unique.<br/>
        /// USE THIS FOR IDENTITY CHECK ONLY (WHEN YOU WANT FOR EXAMPLE REMOVE DUPLICATES).<br/>
        /// To compute more significant string use <see cref="GetReductionHash"/>.
        /// </summary>
        public string GetIdentityHash()
        {
            return (string)ComputeFingerprint(FingerprintResultType.String_Base64Hash, false);
        }

        /// <summary>
        /// Returns Base64 hash of this audit record without its timestamp.<br/>
        /// If you want to remove duplicates use <see cref="GetIdentityHash"/>.
        /// </summary>
        public string GetReductionHash()
        {
            return (string)ComputeFingerprint(FingerprintResultType.String_Base64Hash, true);
        }




        /// <summary>
        /// Be careful - this method is not guaranteed to return fully unique hash codes, same hash code doesn't mean same audit records.<br/>
        /// To compare if two audit records represent same event please invoke <see cref="Equals(AuditRecord)"/> method.<br/>
        /// Invokes <see cref="ComputeFingerprint(FingerprintResultType,bool)"/> internally.
        /// </summary>
        public override int GetHashCode()
        {
            // This hashes the same fields as Equals. Because Equals treats null and empty details
            // as equal but the hash does not, the Equals/GetHashCode contract holds only for
            // records whose Details are not empty lists.
            return (int)ComputeFingerprint(FingerprintResultType.Int_HashCode, false);
        }


        /// <summary>
        /// Checks if two audit record represent same audit event.
        /// </summary>
        public override bool Equals(object other)
        {
            return Equals(other as AuditRecord);
        }

        /// <summary>
        /// Checks if two audit record represent same audit event.<br/>
        /// Implementation of <see cref="IEquatable{AuditRecord}"/> method.
        /// </summary>
        public bool Equals(AuditRecord other)
        {
            if (other == null) { return false; }

            // Source values are compared after the default is resolved, and parameters are
            // compared through their persistent serialized form only.
            return (Timestamp.Equals(other.Timestamp)
                && ProjectId.Equals(other.ProjectId)
                && string.Equals(SourceType, other.SourceType)
                && string.Equals(SourceId, other.SourceId)
                && string.Equals(Domain, other.Domain)
                && string.Equals(User, other.User)
                && string.Equals(Category, other.Category)
                && string.Equals(FormattingStr, other.FormattingStr)
                && string.Equals(Parameters?.SerializedPersistentParameters, other.Parameters?.SerializedPersistentParameters)
                && AuditDetails.Equals(Details, other.Details));
        }

        #endregion




        #region Other methods

        /// <summary>
        /// Builds message identical to text that in SH2 would be stored in ES legacy ADM log table.<br/>
        /// Compute full verbose text that is displayed in ADM events.<br/>
        /// Good for log messages (when using structured logging - you can send this AuditEvent object as log event argument).
        /// </summary>
        /// <remarks>
        /// Method <see cref="string.Format(string,object[])"/> used to format message from format string and parameters is used here because it's currently done
        /// same way for messages created by ES.
        /// </remarks>
        public void BuildMessageForLog(out string message, out object[] args)
        {
            // main part with the category must be here!
            message = $"AUDIT - New message (Category: '{{0}}'";
            // Argument 0 is always the category; each optional part that follows takes the next
            // index, so the placeholders stay in step with argList.
            var argList = new System.Collections.Generic.List<string>();
            argList.Add(Category);

            var textIndex = 0;
            if (!string.IsNullOrEmpty(FormattingStr))
            {
                textIndex++;
                message += $", Text: '{{{textIndex}}}'";

                // Without typed parameters the raw formatting string is logged, so any
                // placeholders show up unfilled.
                if (Parameters?.TypedParameters == null)
                {
                    argList.Add(FormattingStr);
                }
                else
                {
                    // string.Format throws FormatException when the formatting string refers to
                    // more parameters than are given.
                    argList.Add(string.Format(FormattingStr, Parameters.TypedParameters));
                }
            }

            if (!string.IsNullOrEmpty(User))
            {
                textIndex++;
                message += $", User: '{{{textIndex}}}'";
                argList.Add(User);
            }

            if (!string.IsNullOrEmpty(Domain))
            {
                textIndex++;
                message += $", Domain: '{{{textIndex}}}'";
                argList.Add(Domain);
            }

            if (ProjectId.HasValue)
            {
                textIndex++;
                message += $", ProjectId: '{{{textIndex}}}'";
                argList.Add(ProjectId.Value.ToString());
            }

            // An empty details list still adds "Details: []".
            if (Details != null)
            {
                textIndex++;
                message += $", Details: [{{{textIndex}}}]";
                argList.Add(Details.BuildMessageForLog());
            }

            message += ")";

            // args must be converted to array
            args = argList.ToArray();
        }

        #endregion
    }
}
