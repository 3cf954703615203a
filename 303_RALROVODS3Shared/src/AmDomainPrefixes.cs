using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// JSON member-name constants for <see cref="AmDomainPrefixes"/>.
    /// </summary>
    public static class AmDomainPrefixes_Def
    {
        /// <summary>Entity logical name.</summary>
        public const string Name = "AmDomainPrefixes";

        /// <summary>Positional index for <see cref="AmDomainPrefixes.DomainGuid"/>.</summary>
        public const int DomainGuid_Index = 0;
        /// <summary>JSON property name for <see cref="AmDomainPrefixes.DomainGuid"/>.</summary>
        public const string DomainGuid_JsonName = "domainGuid";

        /// <summary>Positional index for <see cref="AmDomainPrefixes.Prefixes"/>.</summary>
        public const int Prefixes_Index = 1;
        /// <summary>JSON property name for <see cref="AmDomainPrefixes.Prefixes"/>.</summary>
        public const string Prefixes_JsonName = "prefixes";

        /// <summary>
        /// The set of valid JSON properties, and their positions in the corresponding
        /// Properties array, for this entity.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            {DomainGuid_JsonName, DomainGuid_Index},
            {Prefixes_JsonName, Prefixes_Index},
        });
    }

    /// <summary>
    /// Container for a domain and the email address prefixes in that domain.
    /// </summary>
    public class AmDomainPrefixes : Service.Shared.SerializationStj.IStjSerializable
    {
        /// <summary>
        /// Value for the Guid of the Domain for which this object holds the email
        ///             address prefix candidates.
        /// </summary>
        public virtual NullableStruct<Guid> DomainGuid { get; set; }
        /// <summary>
        /// Value containing the email address prefix candidates for the given domain.
        /// </summary>
        public virtual NullableStruct<List<string>> Prefixes { get; set; }

        /// <summary>
        /// Fetches the logical alias.
        /// </summary>
        /// <returns>The alias for this entity.</returns>
        public virtual string GetAlias()
        {
            // The alias is the Name constant from the _Def class, and the read path passes that
            // same constant to RethrowException, so renaming it changes both the alias and error
            // reports.
            return AmDomainPrefixes_Def.Name;
        }

        /// <summary>
        /// Retrieves the static definition dictionary for this class.
        /// </summary>
        /// <returns>The logical fields for this entity.</returns>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            // This returns the shared static dictionary rather than a copy. Every instance sees
            // the same name-to-index map.
            return AmDomainPrefixes_Def.Properties;
        }

        /// <summary>
        /// Parse a JSON object and use it to set the values of the public properties
        /// in this object. JSON names that are not properties of this entity are skipped.
        /// </summary>
        /// <param name="reader">The already-initialised reader providing the data.</param>
        /// <param name="context">The read context, configured with any required converters
        /// and a wire-behavior preset for this call.</param>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            // This holds the member currently being parsed so that RethrowException can name it.
            // It is null while no member is in progress.
            string jsonName = null;
            try {
                // The caller must leave the reader on the object's opening brace. Any other token,
                // including Null, fails here instead of producing an empty entity.
                if (reader.TokenType != JsonTokenType.StartObject) {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }
                // Advance to the first member name inside the object.
                reader.Read();
                // The loop ends on the first token that is not a member name, which for
                // well-formed input is the closing brace. The reader is left on that token for the
                // caller.
                while (reader.TokenType == JsonTokenType.PropertyName) {
                    // The switch below compares names ordinally and case-sensitively, so
                    // "DomainGuid" falls through to the default branch and is skipped.
                    jsonName = reader.GetString();
                    reader.Read();
                    switch (jsonName) {
                        // If a name appears twice, the later value overwrites the earlier one. A
                        // member that is absent leaves the property at whatever value it already
                        // had.
                        case AmDomainPrefixes_Def.DomainGuid_JsonName: {
                                this.DomainGuid = context.DeserializeScalarGuid(ref reader);
                                break;
                            }
                        case AmDomainPrefixes_Def.Prefixes_JsonName: {
                                this.Prefixes = context.DeserializeListOfScalars<string>(ref reader, StjScalarRW.ReadStringNullable);
                                break;
                            }
                        default: {
                                // Skip consumes a whole nested object or array, so unknown members
                                // of any shape are passed over without failing the read.
                                reader.Skip();
                                break;
                            }
                    }
                    // This is cleared before advancing so that a failure on the next token is not
                    // blamed on a member that was already read.
                    jsonName = null;
                    // This moves off the last token of the value just read, onto the next member
                    // name or the closing brace.
                    reader.Read();
                }
            } catch (Exception ex) {
                // Every failure, including the StartObject check above, is passed to the context
                // together with the entity name and the member name, if any.
                context.RethrowException(ex, AmDomainPrefixes_Def.Name, jsonName);
            }
        }

        /// <summary>
        /// Serialise the public properties of this entity, in declaration order, as a
        /// JSON object to the <see cref="Utf8JsonWriter"/>.
        /// </summary>
        /// <param name="writer">The already-initialised writer receiving the data.</param>
        /// <param name="context">The write context, configured with a wire-behavior
        /// preset for this call.</param>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            // Members are written in the order of the calls below, which matches the _Def index
            // order of 0 and then 1.
            writer.WriteStartObject();
            // The index is passed next to the JSON name, so a name and its _Index constant must
            // stay paired in the _Def class.
            context.SerializeProperty(writer, AmDomainPrefixes_Def.DomainGuid_JsonName,
                AmDomainPrefixes_Def.DomainGuid_Index, this.DomainGuid, v => StjScalarRW.Write(writer, context, v));
            context.SerializeListOfScalarsProperty(writer, AmDomainPrefixes_Def.Prefixes_JsonName,
                AmDomainPrefixes_Def.Prefixes_Index, this.Prefixes, v => StjScalarRW.Write(writer, context, v));
            writer.WriteEndObject();
        }
    }
}
