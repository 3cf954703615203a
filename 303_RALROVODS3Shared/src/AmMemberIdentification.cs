/*
 * Identifies a member by AmMemberType, GUID, name and an optional nested native domain, and
 * converts it to and from JSON. Its JSON names and indexes match the extended identification type;
 * only the enum behind "type" differs. Read dispatches on property names, Write emits them in _Def
 * index order, and Reduce yields NoValue for an instance whose properties hold nothing.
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
/// The indexes written into Properties repeat the _Index constants and must be kept equal to them.
/// </summary>
public static class AmMemberIdentification_Def
{
    public const string Name = "AmMemberIdentification";
    public const int Type_Index = 0;
    public const string Type_JsonName = "type";
    public const int Guid_Index = 1;
    public const string Guid_JsonName = "guid";
    public const int Name_Index = 2;
    public const string Name_JsonName = "name";
    public const int NativeDomain_Index = 3;
    public const string NativeDomain_JsonName = "nativeDomain";
    public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>() { { Type_JsonName, 0 }, { Guid_JsonName, 1 }, { Name_JsonName, 2 }, { NativeDomain_JsonName, 3 } });
}

public partial class AmMemberIdentification
{
    /// <summary>
    /// Read parses "type" as AmMemberType, not AmExtendedMemberType, so an extended-only type value
    /// cannot be read into this class.
    /// </summary>
    public virtual NullableStruct<AmMemberType> Type { get; set; }

    public virtual NullableStruct<System.Guid> Guid { get; set; }

    public virtual NullableStruct<string> Name { get; set; }

    public virtual NullableStruct<AmDomainBase> NativeDomain { get; set; }
}

public partial class AmMemberIdentification : IStjSerializable, IReducible<AmMemberIdentification>
{
    #region IStjSerializable

    public virtual string GetAlias() => "AmMemberIdentification";

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmMemberIdentification_Def.Properties;

    public virtual void Read(
    ref Utf8JsonReader reader,
    StjReadContext context)
    {
        // Records the property being parsed, null otherwise, for the error handler below.
        string currentPropName = null;
        try
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
            }

            // Advances to the first property name; an empty object goes straight to EndObject.
            reader.Read();
            while (reader.TokenType == JsonTokenType.PropertyName)
            {
                currentPropName = reader.GetString();
                reader.Read();

                // Exact, case-sensitive labels; a duplicate name overwrites the earlier value, and
                // unmatched names are skipped.
                switch (currentPropName)
                {
                    case "type": // index 0;
                        this.Type = context.DeserializeScalarEnum<AmMemberType>(ref reader);
                        break;
                    case "guid": // index 1;
                        this.Guid = context.DeserializeScalarGuid(ref reader);
                        break;
                    case "name": // index 2;
                        this.Name = context.DeserializeScalarStringNullable(ref reader);
                        break;
                    case "nativeDomain": // index 3;
                        // The domain object is delegated to the context, which consumes its
                        // tokens.
                        this.NativeDomain = context.DeserializeObject<AmDomainBase>(ref reader);
                        break;
                    default:
                        // Consumes an unrecognised value whatever its shape.
                        reader.Skip();
                        break;
                }

                currentPropName = null;
                // Advances to the next property or to EndObject, ending the loop with the reader
                // on EndObject.
                reader.Read();
            }
        }
        catch (Exception exc)
        {
            // Passes on the exception with this type's name and the current property, or null.
            context.RethrowException(exc, nameof(AmMemberIdentification), currentPropName);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        writer.WriteStartObject();
        // Properties are written in index order 0 to 3: the enum through WriteEnum, the GUID and
        // name through Write, and the domain object through SerializeObjectProperty.
        context.SerializeProperty(writer, AmMemberIdentification_Def.Type_JsonName, AmMemberIdentification_Def.Type_Index, this.Type, (v) => StjScalarRW.WriteEnum(writer, context, v));
        context.SerializeProperty(writer, AmMemberIdentification_Def.Guid_JsonName, AmMemberIdentification_Def.Guid_Index, this.Guid, (v) => StjScalarRW.Write(writer, context, v));
        context.SerializeProperty(writer, AmMemberIdentification_Def.Name_JsonName, AmMemberIdentification_Def.Name_Index, this.Name, (v) => StjScalarRW.Write(writer, context, v));
        context.SerializeObjectProperty(writer, AmMemberIdentification_Def.NativeDomain_JsonName, AmMemberIdentification_Def.NativeDomain_Index, this.NativeDomain);
        writer.WriteEndObject();
    }
    #endregion

    #region IReducible
    /// <summary>
    /// True if any of the four properties reports a sub-value.
    /// </summary>
    public virtual bool HasAnySubValue =>
    this.Type.HasAnySubValue ||
    this.Guid.HasAnySubValue ||
    this.Name.HasAnySubValue ||
    this.NativeDomain.HasAnySubValue;

    /// <summary>
    /// Returns a new instance of the reduced properties, the nested domain included, or NoValue
    /// when none has a sub-value.
    /// </summary>
    public virtual NullableStruct<AmMemberIdentification> Reduce()
    {
        if (this.HasAnySubValue)
        {
            return new AmMemberIdentification()
            {
                Type = this.Type.Reduce(),
                Guid = this.Guid.Reduce(),
                Name = this.Name.Reduce(),
                NativeDomain = this.NativeDomain.Reduce()
            };
        }
        return NullableStruct<AmMemberIdentification>.NoValue;
    }

    #endregion
}
