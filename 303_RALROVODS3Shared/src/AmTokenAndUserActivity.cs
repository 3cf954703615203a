/*
 * Models a token paired with an ActiveBefore time span and converts the pair to and from JSON.
 * AmTokenAndUserActivity_Def gives the two names and indices shared by Read, Write and
 * GetDefinition. Read fills Token with the nullable string reader and ActiveBefore with the
 * nullable TimeSpan reader, skipping unknown properties. Reduce yields NoValue when neither
 * property reports a sub-value.
 */
using System;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared;

public static class AmTokenAndUserActivity_Def
{
    public const string Name = "AmTokenAndUserActivity";

    public const int Token_Index = 0;
    public const string Token_JsonName = "token";

    public const int ActiveBefore_Index = 1;
    public const string ActiveBefore_JsonName = "activeBefore";

    /// <summary>
    /// Two entries: token at index 0 and activeBefore at index 1, in the order Write emits them.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string, int>
    {
        { Token_JsonName,          Token_Index },
        { ActiveBefore_JsonName,   ActiveBefore_Index }
    });
}

public class AmTokenAndUserActivity : IStjSerializable, IReducible<AmTokenAndUserActivity>
{
    public virtual NullableStruct<string> Token
    {
        get;
        set;
    }

    /// <summary>
    /// Wraps a TimeSpan?, so the payload itself can be null inside the NullableStruct.
    /// </summary>
    public virtual NullableStruct<TimeSpan?> ActiveBefore
    {
        get;
        set;
    }

    #region IReducible

    public virtual bool HasAnySubValue
    {
        get
        {
            // True if either the token or the time span reports a sub-value.
            return Token.HasAnySubValue
                || ActiveBefore.HasAnySubValue;
        }
    }

    public virtual NullableStruct<AmTokenAndUserActivity> Reduce()
    {
        if (HasAnySubValue)
        {
            // With only Token set, a new instance is still returned, and ActiveBefore goes through
            // its own Reduce as well.
            return new AmTokenAndUserActivity
                {
                    Token = Token.Reduce(),
                    ActiveBefore = ActiveBefore.Reduce()
                };
        }

        return NullableStruct<AmTokenAndUserActivity>.NoValue;
    }
    #endregion // IReducible

    #region IStjSerializable

    public AmTokenAndUserActivity()
    {
    }

    public virtual string GetAlias() => AmTokenAndUserActivity_Def.Name;

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmTokenAndUserActivity_Def.Properties;

    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
    {
        string property = null;

        try
        {
            /* {
             */
            if (reader.TokenType != JsonTokenType.StartObject)
                throw new JsonException($"Expected {JsonTokenType.StartObject} token but found {reader.TokenType}.");

            // Steps from the opening brace to the first property name or the closing brace.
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
                    case AmTokenAndUserActivity_Def.Token_JsonName:
                        Token = context.DeserializeScalarStringNullable(ref reader);
                        break;

                    case AmTokenAndUserActivity_Def.ActiveBefore_JsonName:
                        // Uses the Nullable TimeSpan reader to match the TimeSpan? payload.
                        ActiveBefore = context.DeserializeScalarTimeSpanNullable(ref reader);
                        break;

                    default:
                        reader.Skip();
                        break;
                }

                // Reset so that later errors are not tied to a finished property.
                property = null;

                reader.Read();
            }
        }
        catch (Exception e)
        {
            context.RethrowException(e, "AmTokenAndUserActivity", property);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        // Writes token and then activeBefore, each with its _Def name and index.
        writer.WriteStartObject();

        context.SerializeProperty(
                    writer,
                    AmTokenAndUserActivity_Def.Token_JsonName,
                    AmTokenAndUserActivity_Def.Token_Index,
                    Token,
                    v => StjScalarRW.Write(writer, context, v));

        context.SerializeProperty(
                    writer,
                    AmTokenAndUserActivity_Def.ActiveBefore_JsonName,
                    AmTokenAndUserActivity_Def.ActiveBefore_Index,
                    ActiveBefore,
                    v => StjScalarRW.Write(writer, context, v));

        writer.WriteEndObject();
    }
    #endregion // IStjSerializable
}
