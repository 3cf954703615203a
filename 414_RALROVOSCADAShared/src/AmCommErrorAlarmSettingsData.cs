/*
 * Holds the settings of an alarm kind with a single setting, the name of a property to check, and
 * reads and writes it as JSON. The _Def class fixes the JSON name "propertyToCheck" at index 0,
 * and GetDefinition returns its name-to-index map. Read expects the reader on an object start and
 * ends on the matching EndObject. Write produces the same one-property object. Reduce turns an
 * object with nothing set into NoValue.
 */
using System;
using System.Text.Json;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.SCADA.Shared
{
    public static class AmCommErrorAlarmSettingsData_Def
    {
        public const string Name = "AmCommErrorAlarmSettingsData";

        public const int PropertyToCheck_Index = 0;
        public const string PropertyToCheck_JsonName = "propertyToCheck";

        /// <summary>
        /// One entry, matching the constants above. The literal is repeated, so a rename must
        /// change both places.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>{
            { "propertyToCheck", 0 },
        });
    }

    public class AmCommErrorAlarmSettingsData : IStjSerializable, IReducible<AmCommErrorAlarmSettingsData>
    {
        public virtual NullableStruct<string> PropertyToCheck { get; set; }

        /// <summary>
        /// With one property, this is just that property's own sub-value check.
        /// </summary>
        public virtual bool HasAnySubValue => PropertyToCheck.HasAnySubValue;

        /// <summary>
        /// Example: if PropertyToCheck has no sub-value, the result is NoValue. If it has one, the
        /// result is a new instance holding PropertyToCheck.Reduce().
        /// </summary>
        public virtual NullableStruct<AmCommErrorAlarmSettingsData> Reduce()
        {
            if (!HasAnySubValue)
            {
                return NullableStruct<AmCommErrorAlarmSettingsData>.NoValue;
            }

            return new AmCommErrorAlarmSettingsData()
                   {
                       PropertyToCheck = PropertyToCheck.Reduce(),
                   };
        }

        public virtual string GetAlias()
        {
           return "AmCommErrorAlarmSettingsData";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmCommErrorAlarmSettingsData_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string jsonProperty = null;
            try
            {
                // Rejects any starting token other than StartObject. The catch below adds the type
                // name to the error.
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();

                // Stops at EndObject, which is where the reader is left for the caller.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    jsonProperty = reader.GetString();
                    // Steps from the property name onto its value before dispatching.
                    reader.Read();

                    switch (jsonProperty)
                    {
                        case AmCommErrorAlarmSettingsData_Def.PropertyToCheck_JsonName:
                            this.PropertyToCheck = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        default:
                            // Skips the whole value of an unrecognised name so the loop resumes at
                            // the next name.
                            reader.Skip();
                            break;
                    }

                    // Reset so an error while advancing carries no stale property name.
                    jsonProperty = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                // Reports the failure with this type's name and the property in progress, if any.
                context.RethrowException(e, AmCommErrorAlarmSettingsData_Def.Name, jsonProperty);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // Emits the single property with its JSON name, index 0 and a scalar-writing lambda.
            context.SerializeProperty(writer, AmCommErrorAlarmSettingsData_Def.PropertyToCheck_JsonName,  AmCommErrorAlarmSettingsData_Def.PropertyToCheck_Index, PropertyToCheck,  v => StjScalarRW.Write(writer, context, v));

            writer.WriteEndObject();
        }
    }
}
