/*
 * Models a time zone with an id, three names and a base UTC offset, converted to and from JSON.
 * AmTimezone_Def holds the names and indices used by Read, Write and GetDefinition. The four
 * strings are read with the nullable string reader, while BaseUtcOffset is a
 * NullableStruct<TimeSpan> read with the non-nullable TimeSpan reader. Reduce collapses an
 * instance with no sub-value to NoValue. Read starts on the object's opening brace and ends on its
 * closing brace.
 */
using System;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared;

public static class AmTimezone_Def
{
    public const string Name = "AmTimezone";

    public const int Id_Index = 0;
    public const string Id_JsonName = "id";

    public const int DisplayName_Index = 1;
    public const string DisplayName_JsonName = "displayName";

    public const int StandardName_Index = 2;
    public const string StandardName_JsonName = "standardName";

    public const int DaylightName_Index = 3;
    public const string DaylightName_JsonName = "daylightName";

    public const int BaseUtcOffset_Index = 4;
    public const string BaseUtcOffset_JsonName = "baseUtcOffset";

    /// <summary>
    /// Indices 0 to 4 follow the order of the Write calls, with baseUtcOffset last.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string, int>
    {
        { Id_JsonName,             Id_Index },
        { DisplayName_JsonName,    DisplayName_Index },
        { StandardName_JsonName,   StandardName_Index },
        { DaylightName_JsonName,   DaylightName_Index },
        { BaseUtcOffset_JsonName,  BaseUtcOffset_Index }
    });
}

public class AmTimezone : IStjSerializable, IReducible<AmTimezone>
{
    public virtual NullableStruct<string> Id
    {
        get;
        set;
    }

    /// <summary>
    /// The name to be used for the UI presentations of a time zone.
    /// </summary>
    public virtual NullableStruct<string> DisplayName
    {
        get;
        set;
    }

    /// <summary>
    /// The name for a time zone for during standard time.
    /// </summary>
    public virtual NullableStruct<string> StandardName
    {
        get;
        set;
    }

    /// <summary>
    /// The name for a time zone for when daylight saving time is being observed.
    /// </summary>
    public virtual NullableStruct<string> DaylightName
    {
        get;
        set;
    }

    /// <summary>
    /// Holds a plain TimeSpan inside NullableStruct, unlike the string properties, which are read
    /// as nullable.
    /// </summary>
    public virtual NullableStruct<TimeSpan> BaseUtcOffset
    {
        get;
        set;
    }

    #region IReducible

    public virtual bool HasAnySubValue
    {
        get
        {
            // The five checks run in declaration order, and the first property with a sub-value
            // ends the evaluation.
            return Id.HasAnySubValue
                || DisplayName.HasAnySubValue
                || StandardName.HasAnySubValue
                || DaylightName.HasAnySubValue
                || BaseUtcOffset.HasAnySubValue;
        }
    }

    public virtual NullableStruct<AmTimezone> Reduce()
    {
        if (HasAnySubValue)
        {
            // Only Id holding a value is enough to build a new instance. Each of the five
            // properties, set or not, is passed through its own Reduce.
            return new AmTimezone
                {
                    Id = Id.Reduce(),
                    DisplayName = DisplayName.Reduce(),
                    StandardName = StandardName.Reduce(),
                    DaylightName = DaylightName.Reduce(),
                    BaseUtcOffset = BaseUtcOffset.Reduce()
                };
        }

        return NullableStruct<AmTimezone>.NoValue;
    }
    #endregion // IReducible

    #region IStjSerializable

    public AmTimezone()
    {
    }

    public virtual string GetAlias() => AmTimezone_Def.Name;

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmTimezone_Def.Properties;

    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
    {
        string property = null;

        try
        {
            /* {
             */
            if (reader.TokenType != JsonTokenType.StartObject)
                throw new JsonException($"Expected {JsonTokenType.StartObject} token but found {reader.TokenType}.");

            // Moves past the opening brace. For {} the reader lands on the closing brace, so the
            // loop is skipped and all five properties keep their values.
            reader.Read();

            /* property: value
             * or: }
             */
            while (reader.TokenType == JsonTokenType.PropertyName)
            {
                property = reader.GetString();

                reader.Read();

                // For {"id":"A","baseUtcOffset":...,"other":{}}, Id and BaseUtcOffset are filled,
                // the object under other is skipped whole, and the three name properties are left
                // as they were. A name given twice keeps its last value.
                switch (property)
                {
                    case AmTimezone_Def.Id_JsonName:
                        Id = context.DeserializeScalarStringNullable(ref reader);
                        break;

                    case AmTimezone_Def.DisplayName_JsonName:
                        DisplayName = context.DeserializeScalarStringNullable(ref reader);
                        break;

                    case AmTimezone_Def.StandardName_JsonName:
                        StandardName = context.DeserializeScalarStringNullable(ref reader);
                        break;

                    case AmTimezone_Def.DaylightName_JsonName:
                        DaylightName = context.DeserializeScalarStringNullable(ref reader);
                        break;

                    case AmTimezone_Def.BaseUtcOffset_JsonName:
                        // Uses DeserializeScalarTimeSpan, the non-nullable form, to match the
                        // TimeSpan type of this property.
                        BaseUtcOffset = context.DeserializeScalarTimeSpan(ref reader);
                        break;

                    default:
                        reader.Skip();
                        break;
                }

                // Cleared so that a failure on the following Read is not reported as part of this
                // property.
                property = null;

                reader.Read();
            }
        }
        catch (Exception e)
        {
            // Any failure is passed on with the type name, equal to AmTimezone_Def.Name, and the
            // property in progress.
            context.RethrowException(e, "AmTimezone", property);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        // The five properties are written in index order, and all of them use the same
        // StjScalarRW.Write lambda whatever their value type.
        writer.WriteStartObject();

        context.SerializeProperty(
                    writer,
                    AmTimezone_Def.Id_JsonName,
                    AmTimezone_Def.Id_Index,
                    Id,
                    v => StjScalarRW.Write(writer, context, v));

        context.SerializeProperty(
                    writer,
                    AmTimezone_Def.DisplayName_JsonName,
                    AmTimezone_Def.DisplayName_Index,
                    DisplayName,
                    v => StjScalarRW.Write(writer, context, v));

        context.SerializeProperty(
                    writer,
                    AmTimezone_Def.StandardName_JsonName,
                    AmTimezone_Def.StandardName_Index,
                    StandardName,
                    v => StjScalarRW.Write(writer, context, v));

        context.SerializeProperty(
                    writer,
                    AmTimezone_Def.DaylightName_JsonName,
                    AmTimezone_Def.DaylightName_Index,
                    DaylightName,
                    v => StjScalarRW.Write(writer, context, v));

        context.SerializeProperty(
                    writer,
                    AmTimezone_Def.BaseUtcOffset_JsonName,
                    AmTimezone_Def.BaseUtcOffset_Index,
                    BaseUtcOffset,
                    v => StjScalarRW.Write(writer, context, v));

        writer.WriteEndObject();
    }
    #endregion // IStjSerializable
}
