/*
 * Models a multi-factor authentication policy, made of three on/off flags and an SMS validity
 * period in seconds, and converts it to and from JSON with Utf8JsonReader and Utf8JsonWriter. The
 * _Def class holds each property's JSON name and fixed index. Those constants drive the switch in
 * Read, the calls in Write and the map from GetDefinition, so a new property has to be added in
 * all three places. Reduce uses HasAnySubValue to turn an object with nothing set into
 * NullableStruct.NoValue.
 */
using System;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared;

public static class AmMultiFactorAuthPolicy_Def
{
    public const string Name = "AmMultiFactorAuthPolicy";

    public const int Enabled_Index = 0;
    public const string Enabled_JsonName = "enabled";

    public const int TOTPEnabled_Index = 1;
    public const string TOTPEnabled_JsonName = "totpEnabled";

    public const int SMSEnabled_Index = 2;
    public const string SMSEnabled_JsonName = "smsEnabled";

    public const int SMSValidityPeriodSeconds_Index = 3;
    public const string SMSValidityPeriodSeconds_JsonName = "smsValidityPeriodSeconds";

    /// <summary>
    /// Maps each JSON name to its index. The indices run 0 to 3 with no gaps, in the order Write
    /// emits the properties, and the ReadOnlyDictionary wrapper stops callers from adding or
    /// removing entries.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string, int>
    {
        { Enabled_JsonName,                 Enabled_Index },
        { TOTPEnabled_JsonName,             TOTPEnabled_Index },
        { SMSEnabled_JsonName,              SMSEnabled_Index },
        { SMSValidityPeriodSeconds_JsonName, SMSValidityPeriodSeconds_Index }
    });
}

public class AmMultiFactorAuthPolicy : IStjSerializable, IReducible<AmMultiFactorAuthPolicy>
{
    /// <summary>
    /// Whether or not the MFA is configured to be enabled for all users.
    /// </summary>
    public virtual NullableStruct<bool> Enabled
    {
        get;
        set;
    }

    /// <summary>
    /// Whether or not OpenOTP TOTP verification is enabled.
    /// </summary>
    public virtual NullableStruct<bool> TOTPEnabled
    {
        get;
        set;
    }

    /// <summary>
    /// Whether or not OpenOTP SMS verification is enabled.
    /// </summary>
    public virtual NullableStruct<bool> SMSEnabled
    {
        get;
        set;
    }

    /// <summary>
    /// OTP validity period in seconds.
    /// </summary>
    public virtual NullableStruct<int> SMSValidityPeriodSeconds
    {
        get;
        set;
    }

    #region IReducible

    public virtual bool HasAnySubValue
    {
        get
        {
            return Enabled.HasAnySubValue
                || TOTPEnabled.HasAnySubValue
                || SMSEnabled.HasAnySubValue
                || SMSValidityPeriodSeconds.HasAnySubValue;
        }
    }

    public virtual NullableStruct<AmMultiFactorAuthPolicy> Reduce()
    {
        // When none of the four properties reports a sub-value, the result is NoValue rather than
        // an empty instance. If only SMSValidityPeriodSeconds holds 300, a new object is still
        // built, each property goes through its own Reduce, and this instance's properties are not
        // reassigned.
        if (HasAnySubValue)
        {
            return new AmMultiFactorAuthPolicy
                {
                    Enabled = Enabled.Reduce(),
                    TOTPEnabled = TOTPEnabled.Reduce(),
                    SMSEnabled = SMSEnabled.Reduce(),
                    SMSValidityPeriodSeconds = SMSValidityPeriodSeconds.Reduce()
                };
        }

        return NullableStruct<AmMultiFactorAuthPolicy>.NoValue;
    }
    #endregion // IReducible

    #region IStjSerializable

    public AmMultiFactorAuthPolicy()
    {
    }

    public virtual string GetAlias() => AmMultiFactorAuthPolicy_Def.Name;

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmMultiFactorAuthPolicy_Def.Properties;

    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
    {
        string property = null;

        try
        {
            /* {
             */
            if (reader.TokenType != JsonTokenType.StartObject)
                throw new JsonException($"Expected {JsonTokenType.StartObject} token but found {reader.TokenType}.");

            // Moves from the opening brace to the first property name. For an empty object it
            // moves straight to the closing brace, so the loop never runs and no property changes.
            reader.Read();

            /* property: value
             * or: }
             */
            while (reader.TokenType == JsonTokenType.PropertyName)
            {
                property = reader.GetString();

                reader.Read();

                // Names match the _Def constants case-sensitively, and a repeated name is read
                // again, so the later value wins. For
                // {"enabled":true,"extra":[1,2],"smsValidityPeriodSeconds":300}, Enabled and
                // SMSValidityPeriodSeconds are set, the array under extra is skipped, and
                // TOTPEnabled and SMSEnabled keep what they held.
                switch (property)
                {
                    case AmMultiFactorAuthPolicy_Def.Enabled_JsonName:
                        Enabled = context.DeserializeScalarBool(ref reader);
                        break;

                    case AmMultiFactorAuthPolicy_Def.TOTPEnabled_JsonName:
                        TOTPEnabled = context.DeserializeScalarBool(ref reader);
                        break;

                    case AmMultiFactorAuthPolicy_Def.SMSEnabled_JsonName:
                        SMSEnabled = context.DeserializeScalarBool(ref reader);
                        break;

                    case AmMultiFactorAuthPolicy_Def.SMSValidityPeriodSeconds_JsonName:
                        SMSValidityPeriodSeconds = context.DeserializeScalarInt32(ref reader);
                        break;

                    default:
                        reader.Skip();
                        break;
                }

                // Cleared so that an error raised while advancing to the next token is not blamed
                // on the property just finished.
                property = null;

                reader.Read();
            }
        }
        catch (Exception e)
        {
            // Every exception, including the JsonException for a missing opening brace, goes to
            // the context. It carries a type name equal to AmMultiFactorAuthPolicy_Def.Name and
            // the property being read, or null between properties.
            context.RethrowException(e, "AmMultiFactorAuthPolicy", property);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        // Properties are written in index order, each with its name and index from the _Def class.
        // The same StjScalarRW.Write lambda serves both the bool flags and the int period.
        writer.WriteStartObject();

        context.SerializeProperty(
                    writer,
                    AmMultiFactorAuthPolicy_Def.Enabled_JsonName,
                    AmMultiFactorAuthPolicy_Def.Enabled_Index,
                    Enabled,
                    v => StjScalarRW.Write(writer, context, v));

        context.SerializeProperty(
                    writer,
                    AmMultiFactorAuthPolicy_Def.TOTPEnabled_JsonName,
                    AmMultiFactorAuthPolicy_Def.TOTPEnabled_Index,
                    TOTPEnabled,
                    v => StjScalarRW.Write(writer, context, v));

        context.SerializeProperty(
                    writer,
                    AmMultiFactorAuthPolicy_Def.SMSEnabled_JsonName,
                    AmMultiFactorAuthPolicy_Def.SMSEnabled_Index,
                    SMSEnabled,
                    v => StjScalarRW.Write(writer, context, v));

        context.SerializeProperty(
                    writer,
                    AmMultiFactorAuthPolicy_Def.SMSValidityPeriodSeconds_JsonName,
                    AmMultiFactorAuthPolicy_Def.SMSValidityPeriodSeconds_Index,
                    SMSValidityPeriodSeconds,
                    v => StjScalarRW.Write(writer, context, v));

        writer.WriteEndObject();
    }
    #endregion // IStjSerializable
}
