/*
 * Holds an entity's type, GUID and name together with its domain's GUID and name, each in a
 * NullableStruct, and converts them to and from JSON by hand with Utf8JsonReader and
 * Utf8JsonWriter. Read walks the object's properties and dispatches on their JSON names. Write
 * emits them in the index order set by AmEntityIdentification_Def. HasAnySubValue and Reduce
 * collapse an instance whose properties hold nothing into NoValue. Read must be entered with the
 * reader on the object's StartObject token.
 */
using System;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
using System.Text.Json;
using System.Linq;
using System.Collections.ObjectModel;

namespace RALROVO.DS3.Shared;

public partial class AmEntityIdentification
{
    /// <summary>
    /// Read assigns a property only when its JSON name appears, so a property missing from the
    /// input keeps whatever it held before Read was called.
    /// </summary>
    public virtual NullableStruct<AmEntityType> EntityType { get; set; }

    public virtual NullableStruct<System.Guid> EntityGuid { get; set; }

    public virtual NullableStruct<string> EntityName { get; set; }

    public virtual NullableStruct<System.Guid> DomainGuid { get; set; }

    public virtual NullableStruct<string> DomainName { get; set; }
}

public partial class AmEntityIdentification : IStjSerializable, IReducible<AmEntityIdentification>
{
    #region IStjSerializable

    public virtual string GetAlias() => "AmEntityIdentification";

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmEntityIdentification_Def.Properties;

    public virtual void Read(
    ref Utf8JsonReader reader,
    StjReadContext context)
    {
        // Names the property whose value is being read so a failure can be reported against it; it
        // is null before the first name and between properties.
        string currentPropName = null;
        try
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
            }

            // Moves from StartObject to the first PropertyName, or straight to EndObject for an
            // empty object, in which case the loop never runs and nothing is assigned.
            reader.Read();
            while (reader.TokenType == JsonTokenType.PropertyName)
            {
                currentPropName = reader.GetString();
                reader.Read();

                // Names match by exact, case-sensitive comparison, so "EntityType" falls to the
                // default branch and is ignored; if a name occurs twice, the later value
                // overwrites the earlier one.
                switch (currentPropName)
                {
                    case "entityType": // index 0;
                        this.EntityType = context.DeserializeScalarEnum<AmEntityType>(ref reader);
                        break;
                    case "entityGuid": // index 1;
                        this.EntityGuid = context.DeserializeScalarGuid(ref reader);
                        break;
                    case "entityName": // index 2;
                        this.EntityName = context.DeserializeScalarStringNullable(ref reader);
                        break;
                    case "domainGuid": // index 3;
                        this.DomainGuid = context.DeserializeScalarGuid(ref reader);
                        break;
                    case "domainName": // index 4;
                        this.DomainName = context.DeserializeScalarStringNullable(ref reader);
                        break;
                    default:
                        // Skip consumes the whole unknown value, nested objects and arrays
                        // included, so the trailing Read lands on the next property name rather
                        // than inside the skipped value.
                        reader.Skip();
                        break;
                }

                // Cleared before advancing so an error raised by the following Read is not blamed
                // on the property just finished.
                currentPropName = null;
                // Each branch leaves the reader on its value's last token; this moves to the next
                // PropertyName or, after the last one, to EndObject, which ends the loop and
                // leaves the reader there for the caller.
                reader.Read();
            }
        }
        catch (Exception exc)
        {
            // Every exception, the StartObject check's included, goes to the context with the type
            // name and the current property name, which is null when no value was being read.
            context.RethrowException(exc, nameof(AmEntityIdentification), currentPropName);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        writer.WriteStartObject();
        // Properties go out in index order 0 to 4; each call passes the JSON name, its index, the
        // wrapped value and a lambda that writes a bare value, and whether anything is emitted is
        // left to the context. EntityType needs WriteEnum, while the GUID and string properties
        // share the Write overloads.
        context.SerializeProperty(writer, AmEntityIdentification_Def.EntityType_JsonName, AmEntityIdentification_Def.EntityType_Index, this.EntityType, (v) => StjScalarRW.WriteEnum(writer, context, v));
        context.SerializeProperty(writer, AmEntityIdentification_Def.EntityGuid_JsonName, AmEntityIdentification_Def.EntityGuid_Index, this.EntityGuid, (v) => StjScalarRW.Write(writer, context, v));
        context.SerializeProperty(writer, AmEntityIdentification_Def.EntityName_JsonName, AmEntityIdentification_Def.EntityName_Index, this.EntityName, (v) => StjScalarRW.Write(writer, context, v));
        context.SerializeProperty(writer, AmEntityIdentification_Def.DomainGuid_JsonName, AmEntityIdentification_Def.DomainGuid_Index, this.DomainGuid, (v) => StjScalarRW.Write(writer, context, v));
        context.SerializeProperty(writer, AmEntityIdentification_Def.DomainName_JsonName, AmEntityIdentification_Def.DomainName_Index, this.DomainName, (v) => StjScalarRW.Write(writer, context, v));
        writer.WriteEndObject();
    }
    #endregion

    #region IReducible
    /// <summary>
    /// True as soon as one of the five properties reports a sub-value.
    /// </summary>
    public virtual bool HasAnySubValue =>
    this.EntityType.HasAnySubValue ||
    this.EntityGuid.HasAnySubValue ||
    this.EntityName.HasAnySubValue ||
    this.DomainGuid.HasAnySubValue ||
    this.DomainName.HasAnySubValue;

    /// <summary>
    /// Builds a fresh instance from each property's own Reduce without assigning to this one; when
    /// none of the five reports a sub-value, the result is NoValue instead of an empty object.
    /// </summary>
    public virtual NullableStruct<AmEntityIdentification> Reduce()
    {
        if (this.HasAnySubValue)
        {
            return new AmEntityIdentification()
            {
                EntityType = this.EntityType.Reduce(),
                EntityGuid = this.EntityGuid.Reduce(),
                EntityName = this.EntityName.Reduce(),
                DomainGuid = this.DomainGuid.Reduce(),
                DomainName = this.DomainName.Reduce()
            };
        }
        return NullableStruct<AmEntityIdentification>.NoValue;
    }

    #endregion
}
