/*
 * Models the multi-factor authentication state as read back: three flags held as
 * NullableStruct<bool?> and a TOTPSecretKeySet flag held as NullableStruct<bool>. It converts this
 * to and from JSON. AmMultiFactorAuthRead_Def supplies the names and indices used by Read, Write
 * and GetDefinition. Reduce collapses an instance with no sub-value to NoValue. Read starts on the
 * object's opening brace and, for a well-formed object, stops on its closing brace.
 */
using System;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared;

public static class AmMultiFactorAuthRead_Def
{
    public const string Name = "AmMultiFactorAuthRead";

    public const int Enabled_Index = 0;
    public const string Enabled_JsonName = "enabled";

    public const int TOTPEnabled_Index = 1;
    public const string TOTPEnabled_JsonName = "totpEnabled";

    public const int TOTPSecretKeySet_Index = 2;
    public const string TOTPSecretKeySet_JsonName = "totpSecretKeySet";

    public const int SMSEnabled_Index = 3;
    public const string SMSEnabled_JsonName = "smsEnabled";

    /// <summary>
    /// Indices 0 to 3 follow the order of the Write calls, and TOTPSecretKeySet sits at index 2,
    /// between the two OTP flags.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string, int>
    {
        { Enabled_JsonName,          Enabled_Index },
        { TOTPEnabled_JsonName,      TOTPEnabled_Index },
        { TOTPSecretKeySet_JsonName, TOTPSecretKeySet_Index },
        { SMSEnabled_JsonName,       SMSEnabled_Index }
    });
}

public class AmMultiFactorAuthRead : IStjSerializable, IReducible<AmMultiFactorAuthRead>
{
    /// <summary>
    /// Whether or not the MFA is configured to be enabled for all users. Read can be null if authData was not specified in the request.
    /// </summary>
    public virtual NullableStruct<bool?> Enabled
    {
        get;
        set;
    }

    /// <summary>
    /// Whether or not OpenOTP TOTP verification is enabled. Read can be null if authData was not specified in the request.
    /// </summary>
    public virtual NullableStruct<bool?> TOTPEnabled
    {
        get;
        set;
    }

    /// <summary>
    /// If true, then the TOTP secret key is already set and doesn't need to be provided.
    /// </summary>
    public virtual NullableStruct<bool> TOTPSecretKeySet
    {
        get;
        set;
    }

    /// <summary>
    /// Whether or not OpenOTP SMS verification is enabled. Read can be null if authData was not specified in the request.
    /// </summary>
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
            // The || chain stops at the first property that reports a sub-value. One set flag is
            // enough to keep the whole object through Reduce.
            return Enabled.HasAnySubValue
                || TOTPEnabled.HasAnySubValue
                || TOTPSecretKeySet.HasAnySubValue
                || SMSEnabled.HasAnySubValue;
        }
    }

    public virtual NullableStruct<AmMultiFactorAuthRead> Reduce()
    {
        // If only TOTPSecretKeySet holds true, HasAnySubValue is true, so a new instance is
        // returned with all four properties reduced. If nothing is set, NoValue is returned.
        if (HasAnySubValue)
        {
            return new AmMultiFactorAuthRead
                {
                    Enabled = Enabled.Reduce(),
                    TOTPEnabled = TOTPEnabled.Reduce(),
                    TOTPSecretKeySet = TOTPSecretKeySet.Reduce(),
                    SMSEnabled = SMSEnabled.Reduce()
                };
        }

        return NullableStruct<AmMultiFactorAuthRead>.NoValue;
    }
    #endregion // IReducible

    #region IStjSerializable

    public AmMultiFactorAuthRead()
    {
    }

    public virtual string GetAlias() => AmMultiFactorAuthRead_Def.Name;

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmMultiFactorAuthRead_Def.Properties;

    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
    {
        // Tracks the property being read so that RethrowException can name it. It is null while
        // the opening brace is checked.
        string property = null;

        try
        {
            /* {
             */
            if (reader.TokenType != JsonTokenType.StartObject)
                throw new JsonException($"Expected {JsonTokenType.StartObject} token but found {reader.TokenType}.");

            // Steps past the opening brace, so that the reader rests on the first property name
            // or, for {}, on the closing brace.
            reader.Read();

            /* property: value
             * or: }
             */
            while (reader.TokenType == JsonTokenType.PropertyName)
            {
                property = reader.GetString();

                // Moves from the property name onto its value, which is where each Deserialize
                // call below starts.
                reader.Read();

                switch (property)
                {
                    // The three flag properties are read with the Nullable variant to match their
                    // bool? payload, while totpSecretKeySet uses DeserializeScalarBool for its
                    // plain bool.
                    case AmMultiFactorAuthRead_Def.Enabled_JsonName:
                        Enabled = context.DeserializeScalarBoolNullable(ref reader);
                        break;

                    case AmMultiFactorAuthRead_Def.TOTPEnabled_JsonName:
                        TOTPEnabled = context.DeserializeScalarBoolNullable(ref reader);
                        break;

                    case AmMultiFactorAuthRead_Def.TOTPSecretKeySet_JsonName:
                        TOTPSecretKeySet = context.DeserializeScalarBool(ref reader);
                        break;

                    case AmMultiFactorAuthRead_Def.SMSEnabled_JsonName:
                        SMSEnabled = context.DeserializeScalarBoolNullable(ref reader);
                        break;

                    default:
                        // Skip passes over an unknown array or object in one step and leaves the
                        // reader on its last token. A primitive value is already a single token,
                        // so the Read below moves past it either way.
                        reader.Skip();
                        break;
                }

                property = null;

                // Advances to the next property name. When it lands on the closing brace, the
                // while condition fails and Read returns.
                reader.Read();
            }
        }
        catch (Exception e)
        {
            // The literal type name here equals AmMultiFactorAuthRead_Def.Name.
            context.RethrowException(e, "AmMultiFactorAuthRead", property);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        // Each property is written with its JSON name and index in index order. The lambda hands
        // the value to StjScalarRW.Write, whether it holds a bool? or a bool.
        writer.WriteStartObject();

        context.SerializeProperty(
                    writer,
                    AmMultiFactorAuthRead_Def.Enabled_JsonName,
                    AmMultiFactorAuthRead_Def.Enabled_Index,
                    Enabled,
                    v => StjScalarRW.Write(writer, context, v));

        context.SerializeProperty(
                    writer,
                    AmMultiFactorAuthRead_Def.TOTPEnabled_JsonName,
                    AmMultiFactorAuthRead_Def.TOTPEnabled_Index,
                    TOTPEnabled,
                    v => StjScalarRW.Write(writer, context, v));

        context.SerializeProperty(
                    writer,
                    AmMultiFactorAuthRead_Def.TOTPSecretKeySet_JsonName,
                    AmMultiFactorAuthRead_Def.TOTPSecretKeySet_Index,
                    TOTPSecretKeySet,
                    v => StjScalarRW.Write(writer, context, v));

        context.SerializeProperty(
                    writer,
                    AmMultiFactorAuthRead_Def.SMSEnabled_JsonName,
                    AmMultiFactorAuthRead_Def.SMSEnabled_Index,
                    SMSEnabled,
                    v => StjScalarRW.Write(writer, context, v));

        writer.WriteEndObject();
    }
    #endregion // IStjSerializable
}
