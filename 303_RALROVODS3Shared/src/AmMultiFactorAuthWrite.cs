/*
 * Models a request to change multi-factor authentication: a nested AmMultiFactorAuthData object
 * plus three nullable flags, converted to and from JSON. AmMultiFactorAuthWrite_Def lists the
 * names and indices shared by Read, Write and GetDefinition. The nested object is read and written
 * through the context's object helpers, and the flags go through the scalar helpers. Reduce drops
 * an instance with nothing set to NoValue.
 */
using System;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared;

public static class AmMultiFactorAuthWrite_Def
{
    public const string Name = "AmMultiFactorAuthWrite";

    public const int AuthData_Index = 0;
    public const string AuthData_JsonName = "authData";

    public const int Enabled_Index = 1;
    public const string Enabled_JsonName = "enabled";

    public const int TOTPEnabled_Index = 2;
    public const string TOTPEnabled_JsonName = "totpEnabled";

    public const int SMSEnabled_Index = 3;
    public const string SMSEnabled_JsonName = "smsEnabled";

    /// <summary>
    /// AuthData takes index 0, ahead of the three flags, and Write emits it first.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string, int>
    {
        { AuthData_JsonName,    AuthData_Index },
        { Enabled_JsonName,     Enabled_Index },
        { TOTPEnabled_JsonName, TOTPEnabled_Index },
        { SMSEnabled_JsonName,  SMSEnabled_Index }
    });
}

public class AmMultiFactorAuthWrite : IStjSerializable, IReducible<AmMultiFactorAuthWrite>
{
    /// <summary>
    /// Holds a nested object rather than a scalar, so its own Read, Write and Reduce take part when
    /// this object is processed.
    /// </summary>
    public virtual NullableStruct<AmMultiFactorAuthData> AuthData
    {
        get;
        set;
    }

    public virtual NullableStruct<bool?> Enabled
    {
        get;
        set;
    }

    public virtual NullableStruct<bool?> TOTPEnabled
    {
        get;
        set;
    }

    public virtual NullableStruct<bool?> SMSEnabled
    {
        get;
        set;
    }

    #region IReducible

    public virtual bool HasAnySubValue
    {
        get
        {
            // True if the nested AuthData reports any sub-value, even when all three flags are
            // unset.
            return AuthData.HasAnySubValue
                || Enabled.HasAnySubValue
                || TOTPEnabled.HasAnySubValue
                || SMSEnabled.HasAnySubValue;
        }
    }

    public virtual NullableStruct<AmMultiFactorAuthWrite> Reduce()
    {
        if (HasAnySubValue)
        {
            // A new instance is built only when something is set. AuthData.Reduce() lets the
            // nested object collapse in the same way as the scalar properties.
            return new AmMultiFactorAuthWrite
                {
                    AuthData = AuthData.Reduce(),
                    Enabled = Enabled.Reduce(),
                    TOTPEnabled = TOTPEnabled.Reduce(),
                    SMSEnabled = SMSEnabled.Reduce()
                };
        }

        return NullableStruct<AmMultiFactorAuthWrite>.NoValue;
    }
    #endregion // IReducible

    #region IStjSerializable

    public AmMultiFactorAuthWrite()
    {
    }

    public virtual string GetAlias() => AmMultiFactorAuthWrite_Def.Name;

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmMultiFactorAuthWrite_Def.Properties;

    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
    {
        string property = null;

        try
        {
            /* {
             */
            if (reader.TokenType != JsonTokenType.StartObject)
                throw new JsonException($"Expected {JsonTokenType.StartObject} token but found {reader.TokenType}.");

            // Moves from the opening brace to the first property name or to the closing brace.
            reader.Read();

            /* property: value
             * or: }
             */
            while (reader.TokenType == JsonTokenType.PropertyName)
            {
                property = reader.GetString();

                reader.Read();

                switch (property)
                {
                    case AmMultiFactorAuthWrite_Def.AuthData_JsonName:
                        // The value under authData must be an object that AmMultiFactorAuthData
                        // can read. The context's DeserializeObject works from the reader
                        // positioned on that value.
                        AuthData = context.DeserializeObject<AmMultiFactorAuthData>(ref reader);
                        break;

                    case AmMultiFactorAuthWrite_Def.Enabled_JsonName:
                        Enabled = context.DeserializeScalarBoolNullable(ref reader);
                        break;

                    case AmMultiFactorAuthWrite_Def.TOTPEnabled_JsonName:
                        TOTPEnabled = context.DeserializeScalarBoolNullable(ref reader);
                        break;

                    case AmMultiFactorAuthWrite_Def.SMSEnabled_JsonName:
                        SMSEnabled = context.DeserializeScalarBoolNullable(ref reader);
                        break;

                    default:
                        reader.Skip();
                        break;
                }

                // Reset so that a failure on the next Read is reported without a property name.
                property = null;

                reader.Read();
            }
        }
        catch (Exception e)
        {
            // Exceptions from the nested AuthData read also arrive here, labelled with this type
            // and "authData".
            context.RethrowException(e, "AmMultiFactorAuthWrite", property);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        writer.WriteStartObject();

        // The nested object goes through SerializeObjectProperty without a lambda, while the flags
        // below pass StjScalarRW.Write for their values.
        context.SerializeObjectProperty(writer, AmMultiFactorAuthWrite_Def.AuthData_JsonName, AmMultiFactorAuthWrite_Def.AuthData_Index, AuthData);

        context.SerializeProperty(
                    writer,
                    AmMultiFactorAuthWrite_Def.Enabled_JsonName,
                    AmMultiFactorAuthWrite_Def.Enabled_Index,
                    Enabled,
                    v => StjScalarRW.Write(writer, context, v));

        context.SerializeProperty(
                    writer,
                    AmMultiFactorAuthWrite_Def.TOTPEnabled_JsonName,
                    AmMultiFactorAuthWrite_Def.TOTPEnabled_Index,
                    TOTPEnabled,
                    v => StjScalarRW.Write(writer, context, v));

        context.SerializeProperty(
                    writer,
                    AmMultiFactorAuthWrite_Def.SMSEnabled_JsonName,
                    AmMultiFactorAuthWrite_Def.SMSEnabled_Index,
                    SMSEnabled,
                    v => StjScalarRW.Write(writer, context, v));

        writer.WriteEndObject();
    }
    #endregion // IStjSerializable
}
