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
    /// JSON member-name constants for <see cref="AmGroupBase"/>.
    /// </summary>
    public static class AmGroupBase_Def
    {
        /// <summary>Entity logical name.</summary>
        public const string Name = "AmGroupBase";

        /// <summary>Positional index for <see cref="AmGroupBase.Guid"/>.</summary>
        public const int Guid_Index = 0;
        /// <summary>JSON property name for <see cref="AmGroupBase.Guid"/>.</summary>
        public const string Guid_JsonName = "guid";

        /// <summary>Positional index for <see cref="AmGroupBase.Name"/>.</summary>
        public const int Name_Index = 1;
        /// <summary>JSON property name for <see cref="AmGroupBase.Name"/>.</summary>
        public const string Name_JsonName = "name";

        /// <summary>Positional index for <see cref="AmGroupBase.NativeDomain"/>.</summary>
        public const int NativeDomain_Index = 2;
        /// <summary>JSON property name for <see cref="AmGroupBase.NativeDomain"/>.</summary>
        public const string NativeDomain_JsonName = "nativeDomain";

        /// <summary>Positional index for <see cref="AmGroupBase.RelationType"/>.</summary>
        public const int RelationType_Index = 3;
        /// <summary>JSON property name for <see cref="AmGroupBase.RelationType"/>.</summary>
        public const string RelationType_JsonName = "relationType";

        /// <summary>
        /// The set of valid JSON properties, and their positions in the corresponding
        /// Properties array, for this entity.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            {Guid_JsonName, Guid_Index},
            {Name_JsonName, Name_Index},
            {NativeDomain_JsonName, NativeDomain_Index},
            {RelationType_JsonName, RelationType_Index},
        });
    }

    /// <summary>
    /// Basic group information.
    /// </summary>
    public class AmGroupBase : Service.Shared.SerializationStj.IStjSerializable
    {
        /// <summary>
        /// Value containing the guid of the group.
        /// </summary>
        public virtual NullableStruct<Guid> Guid { get; set; }
        /// <summary>
        /// Value that names the group.
        /// </summary>
        public virtual NullableStruct<string> Name { get; set; }
        /// <summary>
        /// The AmDomainBase object that represents the domain the group exists in.
        /// </summary>
        public virtual NullableStruct<AmDomainBase> NativeDomain { get; set; }
        /// <summary>
        /// Value that indicates how this group (child of a parent group) is related to the
        ///             supplied group ID (parent of a child group).
        /// </summary>
        public virtual NullableStruct<AmRelationType> RelationType { get; set; }

        /// <summary>
        /// Fetches the logical alias.
        /// </summary>
        /// <returns>The alias for this entity.</returns>
        public virtual string GetAlias()
        {
            // This is the entity name that RethrowException receives from Read. Both use
            // AmGroupBase_Def.Name.
            return AmGroupBase_Def.Name;
        }

        /// <summary>
        /// Retrieves the static definition dictionary for this class.
        /// </summary>
        /// <returns>The logical fields for this entity.</returns>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            // This returns the shared static map of four member names to indices 0 to 3.
            return AmGroupBase_Def.Properties;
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
            // This holds the member being parsed so errors can name it. It is null between
            // members.
            string jsonName = null;
            try {
                // The reader must be on the opening brace. A JSON null in place of the object
                // fails here.
                if (reader.TokenType != JsonTokenType.StartObject) {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }
                // Advance to the first member name inside the object.
                reader.Read();
                // The loop ends at the first token that is not a member name, normally the closing
                // brace, and leaves the reader on it.
                while (reader.TokenType == JsonTokenType.PropertyName) {
                    jsonName = reader.GetString();
                    reader.Read();
                    // Names are matched case-sensitively. They are the same four names as the
                    // first members of AmGroup, so an AmGroup payload can be read as an
                    // AmGroupBase with the remaining members skipped.
                    switch (jsonName) {
                        // A repeated member overwrites the earlier value. A missing member leaves
                        // the property unchanged.
                        case AmGroupBase_Def.Guid_JsonName: {
                                this.Guid = context.DeserializeScalarGuid(ref reader);
                                break;
                            }
                        case AmGroupBase_Def.Name_JsonName: {
                                this.Name = context.DeserializeScalarStringNullable(ref reader);
                                break;
                            }
                        case AmGroupBase_Def.NativeDomain_JsonName: {
                                this.NativeDomain = context.DeserializeObject<AmDomainBase>(ref reader);
                                break;
                            }
                        case AmGroupBase_Def.RelationType_JsonName: {
                                this.RelationType = context.DeserializeScalarEnum<AmRelationType>(ref reader);
                                break;
                            }
                        default: {
                                // Unknown members are skipped whole, whatever their shape.
                                reader.Skip();
                                break;
                            }
                    }
                    // This is cleared before advancing so a later failure is not attributed to
                    // this member.
                    jsonName = null;
                    // This steps from the value's last token to the next member name or the
                    // closing brace.
                    reader.Read();
                }
            } catch (Exception ex) {
                // The original exception is handed to the context together with "AmGroupBase" and
                // the member name or null.
                context.RethrowException(ex, AmGroupBase_Def.Name, jsonName);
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
            // Members are written in index order 0 to 3 by the calls below, and each name must
            // stay paired with its _Index constant.
            writer.WriteStartObject();
            context.SerializeProperty(writer, AmGroupBase_Def.Guid_JsonName,
                AmGroupBase_Def.Guid_Index, this.Guid, v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, AmGroupBase_Def.Name_JsonName,
                AmGroupBase_Def.Name_Index, this.Name, v => StjScalarRW.Write(writer, context, v));
            context.SerializeObjectProperty(writer, AmGroupBase_Def.NativeDomain_JsonName,
                AmGroupBase_Def.NativeDomain_Index, this.NativeDomain);
            // RelationType is written with WriteEnum to match DeserializeScalarEnum in Read.
            context.SerializeProperty(writer, AmGroupBase_Def.RelationType_JsonName,
                AmGroupBase_Def.RelationType_Index, this.RelationType, v => StjScalarRW.WriteEnum(writer, context, v));
            writer.WriteEndObject();
        }
    }
}
