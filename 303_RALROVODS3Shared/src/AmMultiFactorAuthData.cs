/*
 * Carries a single string, TOTPSecretKey, and converts it to and from JSON under the name
 * "totpSecretKey". It uses the same Read, Write and Reduce pattern as the other types in this
 * namespace. Read ignores every other property, and Reduce returns NoValue when the key holds
 * nothing.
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

public static class AmMultiFactorAuthData_Def
{
    public const string Name = "AmMultiFactorAuthData";
    public const int TOTPSecretKey_Index = 0;
    public const string TOTPSecretKey_JsonName = "totpSecretKey";
    /// <summary>
    /// With a single property, the table has the one entry, index 0.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>() { { TOTPSecretKey_JsonName, 0 } });
}

public partial class AmMultiFactorAuthData
{
    public virtual NullableStruct<string> TOTPSecretKey { get; set; }
}

public partial class AmMultiFactorAuthData : IStjSerializable, IReducible<AmMultiFactorAuthData>
{
    #region IStjSerializable

    public virtual string GetAlias() => "AmMultiFactorAuthData";

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmMultiFactorAuthData_Def.Properties;

    public virtual void Read(
    ref Utf8JsonReader reader,
    StjReadContext context)
    {
        // Null except while the "totpSecretKey" value is being parsed.
        string currentPropName = null;
        try
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
            }

            // Leaves StartObject; "{}" reaches EndObject at once and the key is left as it was.
            reader.Read();
            while (reader.TokenType == JsonTokenType.PropertyName)
            {
                currentPropName = reader.GetString();
                reader.Read();

                // Only "totpSecretKey" in exactly this case is recognised; "TotpSecretKey" is
                // skipped, and a repeated key keeps the last value.
                switch (currentPropName)
                {
                    case "totpSecretKey": // index 0;
                        // Read with the nullable string reader, so a JSON null goes through this
                        // branch as well.
                        this.TOTPSecretKey = context.DeserializeScalarStringNullable(ref reader);
                        break;
                    default:
                        // Everything else is consumed and ignored.
                        reader.Skip();
                        break;
                }

                currentPropName = null;
                // Moves on to the next property name or to EndObject, where the loop stops.
                reader.Read();
            }
        }
        catch (Exception exc)
        {
            // Hands on the exception with this type's name and the current property, or null.
            context.RethrowException(exc, nameof(AmMultiFactorAuthData), currentPropName);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        writer.WriteStartObject();
        // The only property written; the context decides whether it appears in the output.
        context.SerializeProperty(writer, AmMultiFactorAuthData_Def.TOTPSecretKey_JsonName, AmMultiFactorAuthData_Def.TOTPSecretKey_Index, this.TOTPSecretKey, (v) => StjScalarRW.Write(writer, context, v));
        writer.WriteEndObject();
    }
    #endregion

    #region IReducible
    public virtual bool HasAnySubValue =>
    this.TOTPSecretKey.HasAnySubValue;

    /// <summary>
    /// Returns a new instance holding the reduced key, or NoValue when the key reports no
    /// sub-value.
    /// </summary>
    public virtual NullableStruct<AmMultiFactorAuthData> Reduce()
    {
        if (this.HasAnySubValue)
        {
            return new AmMultiFactorAuthData()
            {
                TOTPSecretKey = this.TOTPSecretKey.Reduce()
            };
        }
        return NullableStruct<AmMultiFactorAuthData>.NoValue;
    }

    #endregion
}
