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
    /// JSON member-name constants for <see cref="AmEffectivePermissionsForDomain"/>.
    /// </summary>
    public static class AmEffectivePermissionsForDomain_Def
    {
        /// <summary>Entity logical name.</summary>
        public const string Name = "AmEffectivePermissionsForDomain";

        /// <summary>Positional index for <see cref="AmEffectivePermissionsForDomain.DomainGuid"/>.</summary>
        public const int DomainGuid_Index = 0;
        /// <summary>JSON property name for <see cref="AmEffectivePermissionsForDomain.DomainGuid"/>.</summary>
        public const string DomainGuid_JsonName = "domainGuid";

        /// <summary>Positional index for <see cref="AmEffectivePermissionsForDomain.AllowedEffectivePermissions"/>.</summary>
        public const int AllowedEffectivePermissions_Index = 1;
        /// <summary>JSON property name for <see cref="AmEffectivePermissionsForDomain.AllowedEffectivePermissions"/>.</summary>
        public const string AllowedEffectivePermissions_JsonName = "allowedEffectivePermissions";

        /// <summary>
        /// The set of valid JSON properties, and their positions in the corresponding
        /// Properties array, for this entity.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            {DomainGuid_JsonName, DomainGuid_Index},
            {AllowedEffectivePermissions_JsonName, AllowedEffectivePermissions_Index},
        });
    }

    /// <summary>
    /// This object contains the effective permissions of the logged in user for a specified domain.
    /// </summary>
    public class AmEffectivePermissionsForDomain : Service.Shared.SerializationStj.IStjSerializable
    {
        /// <summary>
        /// The domain for which this object lists the effective permissions of the logged in user.
        /// </summary>
        public virtual NullableStruct<Guid> DomainGuid { get; set; }
        /// <summary>
        /// Value containing all permissions granted to the logged in user for the domain specified with the Domain Guid property of this
        /// object.
        /// </summary>
        public virtual NullableStruct<List<AmEffectivePermission>> AllowedEffectivePermissions { get; set; }

        /// <summary>
        /// Fetches the logical alias.
        /// </summary>
        /// <returns>The alias for this entity.</returns>
        public virtual string GetAlias()
        {
            // The alias is the Name constant, which is also the entity name reported by
            // RethrowException in Read.
            return AmEffectivePermissionsForDomain_Def.Name;
        }

        /// <summary>
        /// Retrieves the static definition dictionary for this class.
        /// </summary>
        /// <returns>The logical fields for this entity.</returns>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmEffectivePermissionsForDomain_Def.Properties;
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
            // This tracks the member being parsed so errors can name it. It is null between
            // members.
            string jsonName = null;
            try {
                // The reader must be positioned on the opening brace. A JSON null or an array is
                // rejected here.
                if (reader.TokenType != JsonTokenType.StartObject) {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }
                // Advance to the first member name inside the object.
                reader.Read();
                // Parsing stops at the first token that is not a member name, normally the closing
                // brace. The reader stays there for the caller.
                while (reader.TokenType == JsonTokenType.PropertyName) {
                    jsonName = reader.GetString();
                    reader.Read();
                    // Member names are matched case-sensitively against the _Def constants. Any
                    // other spelling is skipped.
                    switch (jsonName) {
                        case AmEffectivePermissionsForDomain_Def.DomainGuid_JsonName: {
                                this.DomainGuid = context.DeserializeScalarGuid(ref reader);
                                break;
                            }
                        // Each list element is read as an AmEffectivePermission enum value. How an
                        // unrecognised value is handled is left to ReadEnum and the context.
                        case AmEffectivePermissionsForDomain_Def.AllowedEffectivePermissions_JsonName: {
                                this.AllowedEffectivePermissions = context.DeserializeListOfScalars<AmEffectivePermission>(ref reader, StjScalarRW.ReadEnum<AmEffectivePermission>);
                                break;
                            }
                        // Unknown members, whether scalars, objects or arrays, are skipped whole,
                        // so newer server fields do not break older clients.
                        default: {
                                reader.Skip();
                                break;
                            }
                    }
                    // This is reset before advancing so that a later failure is not attributed to
                    // a member that was already completed.
                    jsonName = null;
                    // This steps past the value's last token to reach the next member name or the
                    // closing brace.
                    reader.Read();
                }
            } catch (Exception ex) {
                // The entity and member names travel with the original exception, so a failure
                // reads as for example AmEffectivePermissionsForDomain plus
                // allowedEffectivePermissions.
                context.RethrowException(ex, AmEffectivePermissionsForDomain_Def.Name, jsonName);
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
            // The output order follows these calls, DomainGuid and then
            // AllowedEffectivePermissions, matching indices 0 and 1.
            writer.WriteStartObject();
            context.SerializeProperty(writer, AmEffectivePermissionsForDomain_Def.DomainGuid_JsonName,
                AmEffectivePermissionsForDomain_Def.DomainGuid_Index, this.DomainGuid, v => StjScalarRW.Write(writer, context, v));
            // Enum elements are written with WriteEnum, the counterpart of ReadEnum in Read.
            // Changing one without the other breaks round-tripping.
            context.SerializeListOfScalarsProperty(writer, AmEffectivePermissionsForDomain_Def.AllowedEffectivePermissions_JsonName,
                AmEffectivePermissionsForDomain_Def.AllowedEffectivePermissions_Index, this.AllowedEffectivePermissions, v => StjScalarRW.WriteEnum(writer, context, v));
            writer.WriteEndObject();
        }
    }
}
