/*
 * Holds the settings of one alarm kind: a property name to check and a maximum TimeSpan
 * difference. It converts them to and from JSON with System.Text.Json. The _Def class supplies the
 * JSON names, their fixed indices and a name-to-index map that GetDefinition returns. Read fills
 * the properties from a reader placed on an object start. Write emits them back under the same
 * names and indices. Reduce collapses the whole object to NoValue when neither property carries a
 * value.
 */
using System;
using System.Text.Json;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.SCADA.Shared
{
    public static class AmActTimeDiffAlarmSettingsData_Def
    {
        public const string Name = "AmActTimeDiffAlarmSettingsData";

        public const int PropertyToCheck_Index = 0;
        public const string PropertyToCheck_JsonName = "propertyToCheck";
        public const int MaxDiff_Index = 1;
        public const string MaxDiff_JsonName = "maxDiff";

        /// <summary>
        /// Maps each JSON name to the same index as the constants above. The literals are repeated
        /// here, so renaming or renumbering a property means changing both places.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>{
            { "propertyToCheck", 0 },
            { "maxDiff", 1 },
        });
    }

    public class AmActTimeDiffAlarmSettingsData : IStjSerializable, IReducible<AmActTimeDiffAlarmSettingsData>
    {
        public virtual NullableStruct<string> PropertyToCheck { get; set; }

        public virtual NullableStruct<TimeSpan> MaxDiff { get; set; }

        /// <summary>
        /// True if either property reports a sub-value. Reduce uses it to decide whether anything
        /// survives.
        /// </summary>
        public virtual bool HasAnySubValue => PropertyToCheck.HasAnySubValue || MaxDiff.HasAnySubValue;

        /// <summary>
        /// Returns NoValue when no property has a sub-value. Otherwise it returns a new instance
        /// holding the reduced form of each property.
        /// </summary>
        public virtual NullableStruct<AmActTimeDiffAlarmSettingsData> Reduce()
        {
            if (!HasAnySubValue)
            {
                return NullableStruct<AmActTimeDiffAlarmSettingsData>.NoValue;
            }

            return new AmActTimeDiffAlarmSettingsData()
                   {
                       PropertyToCheck = PropertyToCheck.Reduce(),
                       MaxDiff = MaxDiff.Reduce(),
                   };
        }

        public virtual string GetAlias()
        {
           return "AmActTimeDiffAlarmSettingsData";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmActTimeDiffAlarmSettingsData_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string jsonProperty = null;
            try
            {
                // The caller must leave the reader on the object's StartObject token. Anything
                // else raises a JsonException, which the catch below hands on with the type name.
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();

                // Runs once per property and stops at the EndObject token, so on return the reader
                // sits on that EndObject rather than past it.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    jsonProperty = reader.GetString();
                    // Moves from the name to the first token of its value, which is where the
                    // deserialize helpers and Skip start from.
                    reader.Read();

                    switch (jsonProperty)
                    {
                        case AmActTimeDiffAlarmSettingsData_Def.PropertyToCheck_JsonName:
                            this.PropertyToCheck = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case AmActTimeDiffAlarmSettingsData_Def.MaxDiff_JsonName:
                            this.MaxDiff = context.DeserializeScalarTimeSpan(ref reader);
                            break;
                        default:
                            // Unknown names are skipped whole, nested objects or arrays included,
                            // so unrecognised fields do not stop reading.
                            reader.Skip();
                            break;
                    }

                    // Cleared before advancing so that a failure between properties is not
                    // reported against the last name read.
                    jsonProperty = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                // Passes the exception, this type's name and the property being read (null if
                // none) to the context.
                context.RethrowException(e, AmActTimeDiffAlarmSettingsData_Def.Name, jsonProperty);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            // Writes both properties inside one JSON object, in index order. Each call gets the
            // JSON name, the index matching the definition map, the value and a lambda that writes
            // the scalar.
            writer.WriteStartObject();

            context.SerializeProperty(writer, AmActTimeDiffAlarmSettingsData_Def.PropertyToCheck_JsonName, AmActTimeDiffAlarmSettingsData_Def.PropertyToCheck_Index, PropertyToCheck,  v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, AmActTimeDiffAlarmSettingsData_Def.MaxDiff_JsonName, AmActTimeDiffAlarmSettingsData_Def.MaxDiff_Index, MaxDiff,  v => StjScalarRW.Write(writer, context, v));

            writer.WriteEndObject();
        }
    }
}
