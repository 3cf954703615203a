using System;
using RALROVO.Core.Persistence.Serialization;
using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    /// <summary>
    /// Details item for a single audit record.
    /// </summary>
    /// 
    /// <remarks>
    /// <para>
    /// DEVELOPER INFO (IMPORTANT!):<br>
    /// Maybe we will switch to different serialization approaches in the future. It is possible only when legacy format still can be de-serialized.
    /// This class and its attributes should be aligned with AuditDetailIndexer.SerializeAuditDetailItem() which define how the audit records are serialized in Indexer.
    /// </para>
    /// 
    /// <para>
    /// Serialization example:
    /// <example>
    ///     <sh:details>
    ///         &lt;dei k="Points" v="88" /&gt;
    ///     </sh:details>
    /// </example>
    /// </para>
    /// </remarks>
    [SerializationGuid("253E19B8-8C97-40A9-A78D-1A281C317580")]
    public class AuditDetailItem : IRalrovoSerializable
    {
        #region Constants - Serialization

        /// <summary>
        /// The XML namespace for detail-item element and its attribute (used in XML serialization/de-serialization).
        /// </summary>
        public const string AuditHistoryFileXmlNamespace = "http://dev.vendor.example/scada/events";

        #endregion


        #region Fields and Properties

        /// <summary>
        /// Name of the property (e.g. "name", "points")
        /// </summary>
        /// <remarks>NOTE: Only English letters are allowed.</remarks>
        [JsonProperty("n", NullValueHandling = NullValueHandling.Ignore)]
        public string Name;

        /// <summary>
        /// Value of the property (e.g. "88")
        /// </summary>
        [JsonProperty("v", NullValueHandling = NullValueHandling.Ignore)]
        public string Value;


        /// <summary>
        /// Endpoint name which is used in yellow-pages to discover service locations (defaults to XML element <c>dei</c>).<br/>
        /// DefaultName is used in GetTypeInfo() in case that ServiceIdentifierOverride is null.<br/>
        /// If you want to override the default name use RalrovoSerializableAttribute.ServiceIdentifierOverride (in order to override it for all platforms).
        /// </summary>
        /// <remarks>See comment in base class <see cref="IRalrovoSerializable.DefaultName"/> for more information.</remarks>
        [JsonIgnore]
        public string DefaultName { get { return "dei"; } }


        /// <summary>
        /// Unlike DefaultName, TypeId MUST be unique. It is meant as a marker for serialization/de-serialization.
        /// </summary>
        /// <remarks>See comment in base class <see cref="IRalrovoSerializable.TypeId"/> for more information.</remarks>
        [JsonIgnore]
        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        #endregion


        #region Constructor

        /// <summary>
        /// CTOR.
        /// </summary>
        public AuditDetailItem()
        { }

        /// <summary>
        /// CTOR.
        /// </summary>
        /// <param name="name">Name of the property (e.g. "name", "points")</param>
        /// <param name="value">Value of the property (e.g. "88")</param>
        public AuditDetailItem(string name, string value)
        {
            // The constructor stores both strings as given, with no trimming or null replacement;
            // null fields are left out of the JSON form.
            Name = name;
            Value = value;
        }

        #endregion


        #region Read From/Write To

        /// <inheritdoc />
        public void ReadFrom(IReader reader)
        {
            // A missing "k" or "v" attribute is read back as an empty string, never null, so a
            // null written by WriteTo does not come back as null.
            Name = reader.ReadValueAsAttribute<string>(AuditHistoryFileXmlNamespace, "k", string.Empty);
            Value = reader.ReadValueAsAttribute<string>(AuditHistoryFileXmlNamespace, "v", string.Empty);
        }

        /// <inheritdoc />
        public void WriteTo(IWriter writer)
        {
            // The XML form uses "k" for the name while the JSON form uses "n", so the two formats
            // are not interchangeable.
            writer.WriteValueAsAttribute(AuditHistoryFileXmlNamespace, "k", Name);
            writer.WriteValueAsAttribute(AuditHistoryFileXmlNamespace, "v", Value);
        }

        #endregion
    }
}
