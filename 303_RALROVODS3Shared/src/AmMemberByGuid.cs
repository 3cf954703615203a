/*
 * Identifies a member by type, its own GUID and its domain's GUID, and converts that
 * three-property object to and from JSON. Read walks the properties after checking for StartObject
 * and skips names it does not know. Write emits type, guid and domainGuid in the index order
 * defined in AmMemberByGuid_Def. Reduce returns NoValue when none of the three holds anything.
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
/// The indexes 0 to 2 appear four times: in the _Index constants, in Properties, in Read's case
/// comments and, through the constants, in Write; a change must reach all of them.
/// </summary>
public static class AmMemberByGuid_Def
{
    public const string Name = "AmMemberByGuid";
    public const int Type_Index = 0;
    public const string Type_JsonName = "type";
    public const int Guid_Index = 1;
    public const string Guid_JsonName = "guid";
    public const int DomainGuid_Index = 2;
    public const string DomainGuid_JsonName = "domainGuid";
    public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>() { { Type_JsonName, 0 }, { Guid_JsonName, 1 }, { DomainGuid_JsonName, 2 } });
}

public partial class AmMemberByGuid
{
    /// <summary>
    /// Typed with AmExtendedMemberType, the same enum the name-based and extended identification
    /// types use.
    /// </summary>
    public virtual NullableStruct<AmExtendedMemberType> Type { get; set; }

    public virtual NullableStruct<System.Guid> Guid { get; set; }

    public virtual NullableStruct<System.Guid> DomainGuid { get; set; }
}

public partial class AmMemberByGuid : IStjSerializable, IReducible<AmMemberByGuid>
{
    #region IStjSerializable

    public virtual string GetAlias() => "AmMemberByGuid";

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmMemberByGuid_Def.Properties;

    public virtual void Read(
    ref Utf8JsonReader reader,
    StjReadContext context)
    {
        // Null except while a property's value is being parsed, so error reports name only that
        // property.
        string currentPropName = null;
        try
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
            }

            // From StartObject to the first property name, or to EndObject when the object is
            // empty.
            reader.Read();
            while (reader.TokenType == JsonTokenType.PropertyName)
            {
                currentPropName = reader.GetString();
                reader.Read();

                // Exact, case-sensitive labels; "domainguid" would not match "domainGuid" and its
                // value would be skipped. A duplicate name overwrites the earlier value.
                switch (currentPropName)
                {
                    case "type": // index 0;
                        this.Type = context.DeserializeScalarEnum<AmExtendedMemberType>(ref reader);
                        break;
                    case "guid": // index 1;
                        this.Guid = context.DeserializeScalarGuid(ref reader);
                        break;
                    case "domainGuid": // index 2;
                        this.DomainGuid = context.DeserializeScalarGuid(ref reader);
                        break;
                    default:
                        // Consumes an unknown value of any shape so parsing continues at the next
                        // property.
                        reader.Skip();
                        break;
                }

                currentPropName = null;
                // Advances past the value just handled; the loop stops on EndObject and leaves the
                // reader on it.
                reader.Read();
            }
        }
        catch (Exception exc)
        {
            // Failures carry the type name and the current property, null if the error arose
            // between properties.
            context.RethrowException(exc, nameof(AmMemberByGuid), currentPropName);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        writer.WriteStartObject();
        // Writes in index order, the enum through WriteEnum and both GUIDs through Write, each
        // call tagged with its JSON name and index.
        context.SerializeProperty(writer, AmMemberByGuid_Def.Type_JsonName, AmMemberByGuid_Def.Type_Index, this.Type, (v) => StjScalarRW.WriteEnum(writer, context, v));
        context.SerializeProperty(writer, AmMemberByGuid_Def.Guid_JsonName, AmMemberByGuid_Def.Guid_Index, this.Guid, (v) => StjScalarRW.Write(writer, context, v));
        context.SerializeProperty(writer, AmMemberByGuid_Def.DomainGuid_JsonName, AmMemberByGuid_Def.DomainGuid_Index, this.DomainGuid, (v) => StjScalarRW.Write(writer, context, v));
        writer.WriteEndObject();
    }
    #endregion

    #region IReducible
    /// <summary>
    /// True if at least one of the three properties reports a sub-value.
    /// </summary>
    public virtual bool HasAnySubValue =>
    this.Type.HasAnySubValue ||
    this.Guid.HasAnySubValue ||
    this.DomainGuid.HasAnySubValue;

    /// <summary>
    /// Produces a new instance from the three reduced properties, or NoValue when HasAnySubValue is
    /// false.
    /// </summary>
    public virtual NullableStruct<AmMemberByGuid> Reduce()
    {
        if (this.HasAnySubValue)
        {
            return new AmMemberByGuid()
            {
                Type = this.Type.Reduce(),
                Guid = this.Guid.Reduce(),
                DomainGuid = this.DomainGuid.Reduce()
            };
        }
        return NullableStruct<AmMemberByGuid>.NoValue;
    }

    #endregion
}
