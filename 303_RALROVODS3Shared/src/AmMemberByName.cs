/*
 * Identifies a member by type, its name and its domain's name, and converts that object to and
 * from JSON using Utf8JsonReader and Utf8JsonWriter. Read dispatches on each property name and
 * ignores names it does not recognise. Write outputs the properties in the index order defined by
 * AmMemberByName_Def, which GetDefinition also exposes. Reduce collapses an instance with nothing
 * set into NoValue.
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
/// The literal indexes in Properties repeat the _Index constants; both must be changed together,
/// along with Read's case labels.
/// </summary>
public static class AmMemberByName_Def
{
    public const string Name = "AmMemberByName";
    public const int Type_Index = 0;
    public const string Type_JsonName = "type";
    public const int Name_Index = 1;
    public const string Name_JsonName = "name";
    public const int DomainName_Index = 2;
    public const string DomainName_JsonName = "domainName";
    public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>() { { Type_JsonName, 0 }, { Name_JsonName, 1 }, { DomainName_JsonName, 2 } });
}

public partial class AmMemberByName
{
    /// <summary>
    /// Shares AmExtendedMemberType with the GUID-based lookup, so both lookups accept the same set
    /// of type values.
    /// </summary>
    public virtual NullableStruct<AmExtendedMemberType> Type { get; set; }

    public virtual NullableStruct<string> Name { get; set; }

    public virtual NullableStruct<string> DomainName { get; set; }
}

public partial class AmMemberByName : IStjSerializable, IReducible<AmMemberByName>
{
    #region IStjSerializable

    public virtual string GetAlias() => "AmMemberByName";

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmMemberByName_Def.Properties;

    public virtual void Read(
    ref Utf8JsonReader reader,
    StjReadContext context)
    {
        // Tells the error handler which property's value was being read; reset to null after each
        // one.
        string currentPropName = null;
        try
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
            }

            // Moves onto the first property name; for "{}" the reader reaches EndObject and the
            // loop body is never entered.
            reader.Read();
            while (reader.TokenType == JsonTokenType.PropertyName)
            {
                currentPropName = reader.GetString();
                reader.Read();

                // Labels are case-sensitive, so "Name" is skipped as unknown; if "name" appears
                // twice, the second value replaces the first.
                switch (currentPropName)
                {
                    case "type": // index 0;
                        this.Type = context.DeserializeScalarEnum<AmExtendedMemberType>(ref reader);
                        break;
                    case "name": // index 1;
                        // Name and DomainName both use the nullable string reader, so a JSON null
                        // is read without falling to an error branch here.
                        this.Name = context.DeserializeScalarStringNullable(ref reader);
                        break;
                    case "domainName": // index 2;
                        this.DomainName = context.DeserializeScalarStringNullable(ref reader);
                        break;
                    default:
                        // Unknown properties are skipped entirely, including nested structures.
                        reader.Skip();
                        break;
                }

                currentPropName = null;
                // Advances to the next property name or to EndObject, where the loop exits with
                // the reader left for the caller.
                reader.Read();
            }
        }
        catch (Exception exc)
        {
            // The exception is passed on with this type's name and the property being parsed, or
            // null.
            context.RethrowException(exc, nameof(AmMemberByName), currentPropName);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        writer.WriteStartObject();
        // Emits type, name and domainName in index order, the enum through WriteEnum and the two
        // strings through Write.
        context.SerializeProperty(writer, AmMemberByName_Def.Type_JsonName, AmMemberByName_Def.Type_Index, this.Type, (v) => StjScalarRW.WriteEnum(writer, context, v));
        context.SerializeProperty(writer, AmMemberByName_Def.Name_JsonName, AmMemberByName_Def.Name_Index, this.Name, (v) => StjScalarRW.Write(writer, context, v));
        context.SerializeProperty(writer, AmMemberByName_Def.DomainName_JsonName, AmMemberByName_Def.DomainName_Index, this.DomainName, (v) => StjScalarRW.Write(writer, context, v));
        writer.WriteEndObject();
    }
    #endregion

    #region IReducible
    /// <summary>
    /// True when type, name or domainName reports a sub-value.
    /// </summary>
    public virtual bool HasAnySubValue =>
    this.Type.HasAnySubValue ||
    this.Name.HasAnySubValue ||
    this.DomainName.HasAnySubValue;

    /// <summary>
    /// Returns a new instance of the three reduced properties, or NoValue if none has a sub-value.
    /// </summary>
    public virtual NullableStruct<AmMemberByName> Reduce()
    {
        if (this.HasAnySubValue)
        {
            return new AmMemberByName()
            {
                Type = this.Type.Reduce(),
                Name = this.Name.Reduce(),
                DomainName = this.DomainName.Reduce()
            };
        }
        return NullableStruct<AmMemberByName>.NoValue;
    }

    #endregion
}
