/*
 * Describes a member by type, GUID, name and an optional native domain, and reads and writes that
 * shape as JSON with System.Text.Json's low-level reader and writer. The _Def class fixes the JSON
 * names and their indexes, and Write and GetDefinition take them from there, while Read matches
 * the same names as literals. NativeDomain is a nested AmDomainBase object, so Read and Write hand
 * it to the context's object routines instead of scalar ones. Reduce turns an instance whose
 * properties hold nothing into NoValue.
 */
using System;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
using System.Text.Json;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace RALROVO.DS3.Shared;

/// <summary>
/// Name and the index constants must stay in step with the literal alias in GetAlias, the case
/// labels in Read and the numbers in Properties, because none of them is derived from the others.
/// </summary>
public static class AmExtendedMemberIdentification_Def
{
    public const string Name = "AmExtendedMemberIdentification";
    public const int Type_Index = 0;
    public const string Type_JsonName = "type";
    public const int Guid_Index = 1;
    public const string Guid_JsonName = "guid";
    public const int Name_Index = 2;
    public const string Name_JsonName = "name";
    public const int NativeDomain_Index = 3;
    public const string NativeDomain_JsonName = "nativeDomain";
    /// <summary>
    /// Maps each JSON name to its index, with the numbers written out again rather than taken from
    /// the _Index constants; renumbering a constant without this table leaves GetDefinition
    /// disagreeing with Write.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>() { { Type_JsonName, 0 }, { Guid_JsonName, 1 }, { Name_JsonName, 2 }, { NativeDomain_JsonName, 3 } });
}

public partial class AmExtendedMemberIdentification
{
    public virtual NullableStruct<AmExtendedMemberType> Type { get; set; }

    public virtual NullableStruct<System.Guid> Guid { get; set; }

    public virtual NullableStruct<string> Name { get; set; }

    /// <summary>
    /// Unlike the scalar properties, this holds a whole AmDomainBase object, read and written
    /// through the context's object methods.
    /// </summary>
    public virtual NullableStruct<AmDomainBase> NativeDomain { get; set; }
}

public partial class AmExtendedMemberIdentification : IStjSerializable, IReducible<AmExtendedMemberIdentification>
{
    #region IStjSerializable

    public virtual string GetAlias() => "AmExtendedMemberIdentification";

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmExtendedMemberIdentification_Def.Properties;

    public virtual void Read(
    ref Utf8JsonReader reader,
    StjReadContext context)
    {
        // Kept current so RethrowException can say which property, if any, was being parsed when a
        // failure occurred.
        string currentPropName = null;
        try
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
            }

            // Leaves StartObject; an empty object "{}" goes straight to EndObject and leaves all
            // four properties as they were.
            reader.Read();
            while (reader.TokenType == JsonTokenType.PropertyName)
            {
                currentPropName = reader.GetString();
                reader.Read();

                // Case-sensitive exact matching: "Guid" or "GUID" would be skipped as unknown. A
                // repeated name is assigned again, so the last occurrence wins.
                switch (currentPropName)
                {
                    case "type": // index 0;
                        this.Type = context.DeserializeScalarEnum<AmExtendedMemberType>(ref reader);
                        break;
                    case "guid": // index 1;
                        this.Guid = context.DeserializeScalarGuid(ref reader);
                        break;
                    case "name": // index 2;
                        this.Name = context.DeserializeScalarStringNullable(ref reader);
                        break;
                    case "nativeDomain": // index 3;
                        // The nested domain object is parsed by the context as an AmDomainBase,
                        // with its tokens consumed so the trailing Read continues with this
                        // object's next property.
                        this.NativeDomain = context.DeserializeObject<AmDomainBase>(ref reader);
                        break;
                    default:
                        // Unrecognised properties are consumed whole and ignored rather than
                        // failing the read.
                        reader.Skip();
                        break;
                }

                currentPropName = null;
                // Steps to the next property name or to this object's EndObject; stopping on
                // EndObject is what lets an enclosing reader carry on after this object.
                reader.Read();
            }
        }
        catch (Exception exc)
        {
            // Wraps up any failure with this type's name and the property in progress, null when
            // it happened outside a value.
            context.RethrowException(exc, nameof(AmExtendedMemberIdentification), currentPropName);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        writer.WriteStartObject();
        // Emits type, guid, name and nativeDomain in that index order; Type goes through WriteEnum
        // and the other scalars through Write, and each call receives the index along with the
        // JSON name.
        context.SerializeProperty(writer, AmExtendedMemberIdentification_Def.Type_JsonName, AmExtendedMemberIdentification_Def.Type_Index, this.Type, (v) => StjScalarRW.WriteEnum(writer, context, v));
        context.SerializeProperty(writer, AmExtendedMemberIdentification_Def.Guid_JsonName, AmExtendedMemberIdentification_Def.Guid_Index, this.Guid, (v) => StjScalarRW.Write(writer, context, v));
        context.SerializeProperty(writer, AmExtendedMemberIdentification_Def.Name_JsonName, AmExtendedMemberIdentification_Def.Name_Index, this.Name, (v) => StjScalarRW.Write(writer, context, v));
        // The nested domain has no scalar writer lambda; the context serializes the object itself.
        context.SerializeObjectProperty(writer, AmExtendedMemberIdentification_Def.NativeDomain_JsonName, AmExtendedMemberIdentification_Def.NativeDomain_Index, this.NativeDomain);
        writer.WriteEndObject();
    }
    #endregion

    #region IReducible
    /// <summary>
    /// Short-circuits on the first of the four properties that reports a sub-value, NativeDomain
    /// included.
    /// </summary>
    public virtual bool HasAnySubValue =>
    this.Type.HasAnySubValue ||
    this.Guid.HasAnySubValue ||
    this.Name.HasAnySubValue ||
    this.NativeDomain.HasAnySubValue;

    /// <summary>
    /// Returns a new instance built from each property's Reduce, NativeDomain's nested object
    /// included, or NoValue when HasAnySubValue is false.
    /// </summary>
    public virtual NullableStruct<AmExtendedMemberIdentification> Reduce()
    {
        if (this.HasAnySubValue)
        {
            return new AmExtendedMemberIdentification()
            {
                Type = this.Type.Reduce(),
                Guid = this.Guid.Reduce(),
                Name = this.Name.Reduce(),
                NativeDomain = this.NativeDomain.Reduce()
            };
        }
        return NullableStruct<AmExtendedMemberIdentification>.NoValue;
    }

    #endregion
}
