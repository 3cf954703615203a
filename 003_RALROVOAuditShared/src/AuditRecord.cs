/*
 * Represents one audit entry and controls how it is serialized, compared and hashed. Source type
 * and id are stored only when they differ from the static defaults. Records from the default
 * source therefore carry no "st"/"si" keys, and their getters return the defaults. Timestamps are
 * cropped to whole milliseconds on every set. All public factories funnel into one private builder
 * that turns blank strings into null and an empty project id into no project. Fingerprints feed
 * the same fields in a fixed order into a FingerprintGenerator, which backs the identity hash, the
 * reduction hash and GetHashCode.
 */
using RALROVO.Core.Persistence.Fingerprint;
using Newtonsoft.Json;
using System;

namespace RALROVO.Audit.Shared
{
    public class AuditRecord : IEquatable<AuditRecord>
    {
        /// <summary>
        /// Selects which form ComputeFingerprint returns: the base64 hash string or the int hash
        /// code.
        /// </summary>
        private enum FingerprintResultType { String_Base64Hash, Int_HashCode }
        /// <summary>
        /// Null whenever the value equals DefaultSourceType; the public getter then falls back to
        /// the default.
        /// </summary>
        private string m_SourceType;
        private string m_SourceId;
        [JsonIgnore]
        private string m_FormattingStr;
        // NOTE: Cropped to millisecond precision before sharing to external code
        private DateTime m_Timestamp_DontUseDirectly;
        /// <summary>
        /// Cropped like the timestamp when set; null means no last timestamp.
        /// </summary>
        private DateTime? m_LastTimestamp_DontUseDirectly;

        /// <summary>
        /// Shared by all records. Changing it changes what SourceType returns for every record
        /// holding a null m_SourceType, and which values the setters treat as the default.
        /// </summary>
        [JsonIgnore]
        public static string DefaultSourceType { get; set; }
        [JsonIgnore]
        public static string DefaultSourceId { get; set; }
        [JsonIgnore]
        public string SourceType
        {
            get { return m_SourceType ?? DefaultSourceType; }
            // Storing the default as null keeps it out of the JSON. E.g. with DefaultSourceType
            // "A", setting "A" stores null and the getter still returns "A"; setting "B" stores
            // "B".
            set { m_SourceType = (value == DefaultSourceType ? null : value); }
        }
        [JsonIgnore]
        public string SourceId
        {
            get { return m_SourceId ?? DefaultSourceId; }
            set { m_SourceId = (value == DefaultSourceId ? null : value); }
        }

        /// <summary>
        /// JSON goes through this private property, so only an explicit source type is written. On
        /// deserialization, an incoming value equal to the current default is dropped back to null.
        /// </summary>
        [JsonProperty("st", NullValueHandling = NullValueHandling.Ignore)]
        private string SourceType_Transfer
        {
            get { return m_SourceType; }
            set { m_SourceType = (value == DefaultSourceType ? null : value); }
        }
        [JsonProperty("si", NullValueHandling = NullValueHandling.Ignore)]
        private string SourceId_Transfer
        {
            get { return m_SourceId; }
            set { m_SourceId = (value == DefaultSourceId ? null : value); }
        }

        [JsonProperty("p", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ProjectId
        {
            get;
            set;
        }
        [JsonProperty("do", NullValueHandling = NullValueHandling.Ignore)]
        public string Domain { get; set; }
        [JsonProperty("u", NullValueHandling = NullValueHandling.Ignore)]
        public string User { get; set; }
        [JsonProperty("c", NullValueHandling = NullValueHandling.Ignore)]
        public string Category { get; set; }

        // Formatting string, trimmed
        [JsonProperty("fs", NullValueHandling = NullValueHandling.Ignore)]
        public string FormattingStr
        {
            // Never returns null, because the getter maps a null field to empty. As a result "fs"
            // is written as "" rather than omitted when unset. The setter trims, and turns null
            // into empty.
            get { return m_FormattingStr ?? string.Empty; }
            set { m_FormattingStr = (value == null ? string.Empty : value.Trim()); }
        }

        // Formatting string parameters
        [JsonProperty("fp", NullValueHandling = NullValueHandling.Ignore)]
        public AuditParameters Parameters
        {
            get;
            set;
        }

        [JsonProperty("ct", NullValueHandling = NullValueHandling.Ignore)]
        public int? Count { get; set; }
        /// <summary>
        /// Always serialized. Because the setter crops to the millisecond, a value read back can
        /// differ from the one assigned by up to 9,999 ticks.
        /// </summary>
        [JsonProperty("t")]
        public DateTime Timestamp
        {
            get { return m_Timestamp_DontUseDirectly; }
            set { m_Timestamp_DontUseDirectly = CropDateTime(value); }
        }
        [JsonProperty("lt", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastTimestamp
        {
            get { return m_LastTimestamp_DontUseDirectly; }
            // Null stays null; a value is cropped the same way as Timestamp.
            set { m_LastTimestamp_DontUseDirectly = value == null ? new DateTime?() : CropDateTime(value.Value); }
        }
        [JsonProperty("de", NullValueHandling = NullValueHandling.Ignore)]
        public AuditDetails Details { get; set; }

        #region Constructors
        public AuditRecord() { }
        #endregion

        #region Create_*()
        /// <summary>
        /// Shared builder behind every public factory. Whitespace-only strings become null,
        /// Guid.Empty becomes no project, and Count, LastTimestamp and Details start cleared.
        /// Setting the source through the SourceType/SourceId setters means a value equal to the
        /// default is stored as null.
        /// </summary>
        private static AuditRecord Create_FromAuditParameters(
            string sourceType, string sourceId, Guid? projectId, DateTime time, string domain, string user, string category, string formattingStr, AuditParameters parameters)
        {
            AuditRecord result = new AuditRecord()
            {
                // Set nullable fields
                SourceType = string.IsNullOrWhiteSpace(sourceType) ? null : sourceType,
                SourceId = string.IsNullOrWhiteSpace(sourceId) ? null : sourceId,
                Timestamp = time,
            };

            // Set nullable fields directly because no conversion necessary
            result.ProjectId = (projectId == null || projectId == Guid.Empty ? new Guid?() : projectId.Value);
            result.Domain = (string.IsNullOrWhiteSpace(domain) ? null : domain);
            result.User = (string.IsNullOrWhiteSpace(user) ? null : user);
            result.Category = (string.IsNullOrWhiteSpace(category) ? null : category);

            // Patch formatting string and parameters
            result.FormattingStr = formattingStr;
            // Stored as given, including null; fingerprinting and equality then see a null
            // serialized form.
            result.Parameters = parameters;

            // Clear count and timestamp
            result.Count = null;
            result.LastTimestamp = null;

            // Clear details
            result.Details = null;
            return result;
        }

        /// <summary>
        /// The public factories differ only in how the parameters arrive: each converts them with
        /// the matching AuditParameters factory, then builds the record the same way.
        /// </summary>
        public static AuditRecord Create_FromTypedParameters(
            string sourceType, string sourceId, Guid? projectId, DateTime time, string domain, string user, string category, string formattingStr, object[] parameters)
        {
            return Create_FromAuditParameters(sourceType, sourceId, projectId, time, domain, user, category, formattingStr, AuditParameters.Create_FromTypedParameters(parameters));
        }

        public static AuditRecord Create_FromSerializedEventSystemParameters(
            string sourceType, string sourceId, Guid? projectId, DateTime time, string domain, string user, string category, string formattingStr, string parameters)
        {
            return Create_FromAuditParameters(sourceType, sourceId, projectId, time, domain, user, category, formattingStr, AuditParameters.Create_FromSerializedEventSystemParameters(parameters));
        }

        public static AuditRecord Create_FromPersistentParameters(
            string sourceType, string sourceId, Guid? projectId, DateTime time, string domain, string user, string category, string formattingStr, PersistentParam[] parameters)
        {
            return Create_FromAuditParameters(sourceType, sourceId, projectId, time, domain, user, category, formattingStr, AuditParameters.Create_FromPersistentParameters(parameters));
        }

        /// <summary>
        /// The only factory that also takes serialized details. Blank details leave Details null;
        /// anything else is parsed as JSON. In this signature, details comes before formattingStr.
        /// </summary>
        public static AuditRecord Create_FromSerializedPersistentParameters(
            string sourceType, string sourceId, Guid? projectId, DateTime time, string domain, string user, string category, string details, string formattingStr, string parameters)
        {
            AuditRecord result = Create_FromAuditParameters(sourceType, sourceId, projectId, time, domain, user, category, formattingStr, AuditParameters.Create_FromSerializedPersistentParameters(parameters));
            result.Details = (string.IsNullOrWhiteSpace(details) ? null : AuditDetails.Create_FromSerializedDetails(details));
            return result;
        }
        #endregion

        #region Member methods
        /// <summary>
        /// Integer division drops the sub-millisecond ticks while Kind is kept. E.g.
        /// 637000000000012345 ticks / 10000 = 63700000000001, and times 10000 gives
        /// 637000000000010000, removing 2345 ticks.
        /// </summary>
        private DateTime CropDateTime(DateTime dt)
        {
            // Remove sub-millisecond fractions
            return new DateTime((dt.Ticks / TimeSpan.TicksPerMillisecond) * TimeSpan.TicksPerMillisecond, dt.Kind);
        }

        /// <summary>
        /// Fields are fed to the generator in a fixed order, then Finish runs and the requested
        /// result is read. Reordering or adding fields changes every hash. With forReduction the
        /// timestamp is left out, so records differing only in time share a reduction hash. Source
        /// type and id go through the getters, so a null stored value hashes as the current
        /// default.
        /// </summary>
        private object ComputeFingerprint(FingerprintResultType resultType, bool forReduction)
        {
            using (var fp = new FingerprintGenerator())
            {
                if (!forReduction)
                    fp.AddData(Timestamp);
                fp.AddData(SourceType);
                fp.AddData(SourceId);
                fp.AddData(ProjectId);
                fp.AddData(Domain);
                fp.AddData(User);
                fp.AddData(Category);
                fp.AddData(FormattingStr);
                // Parameters are hashed by their serialized persistent form; a null Parameters
                // adds a null value.
                fp.AddData(Parameters?.SerializedPersistentParameters);
                // A null Details adds an explicit null marker, while a present list adds its count
                // and then its items.
                if (Details == null)
                    fp.AddNull();
                else
                    Details.AddFingerprint(fp);
                // Results are read after Finish, inside the using block, before the generator is
                // disposed.
                fp.Finish();

                switch (resultType)
                {
                    case FingerprintResultType.String_Base64Hash:
                        return fp.ResultAsBase64Hash;
                    case FingerprintResultType.Int_HashCode:
                        return fp.ResultAsHashCode;
                    default:
                        throw new ArgumentOutOfRangeException(string.Format("Unsupported FingerprintResultType '{0}'", resultType));
                }
            }
        }

        /// <summary>
        /// Covers every fingerprinted field including Timestamp, so it changes whenever any of them
        /// does.
        /// </summary>
        public string GetIdentityHash()
        {
            return (string)ComputeFingerprint(FingerprintResultType.String_Base64Hash, false);
        }
        /// <summary>
        /// Leaves Timestamp out, so repeated entries that differ only in time produce the same
        /// string.
        /// </summary>
        public string GetReductionHash()
        {
            return (string)ComputeFingerprint(FingerprintResultType.String_Base64Hash, true);
        }

        /// <summary>
        /// Recomputed on every call from the full fingerprint, which draws on the same fields that
        /// Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)ComputeFingerprint(FingerprintResultType.Int_HashCode, false);
        }

        /// <summary>
        /// Compares timestamps at their cropped millisecond value and source type and id through
        /// their default-aware getters. Other strings are compared ordinally, parameters by
        /// serialized persistent form, and details through AuditDetails.Equals, where null and
        /// empty are equal.
        /// </summary>
        public bool Equals(AuditRecord other)
        {
            if (other != null)
            {
                return (Timestamp.Equals(other.Timestamp) &&
                    ProjectId.Equals(other.ProjectId) &&
                    string.Equals(SourceType, other.SourceType) &&
                    string.Equals(SourceId, other.SourceId) &&
                    string.Equals(Domain, other.Domain) &&
                    string.Equals(User, other.User) &&
                    string.Equals(Category, other.Category) &&
                    string.Equals(FormattingStr, other.FormattingStr) &&
                    string.Equals(Parameters?.SerializedPersistentParameters, other.Parameters?.SerializedPersistentParameters) &&
                    AuditDetails.Equals(Details, other.Details));
            }

            return false;
        }

        /// <summary>
        /// Anything that is not an AuditRecord, including null, compares unequal.
        /// </summary>
        public override bool Equals(object other)
        {
            return Equals(other as AuditRecord);
        }
        #endregion
    }
}
