/*
 * Carries the alarm settings of one datapoint: a delay, an importance, a memory flag, one
 * polymorphic specific settings object and one generic settings object. It converts them to and
 * from JSON. Scalars go through the context's scalar helpers and StjScalarRW. The generic settings
 * are a plain nested object. The specific settings are declared as the abstract
 * AmAbstractAlarmSettingsData, so reading and writing them depend on the alias tables in ModelInfo
 * to pick and name the concrete class. Reduce keeps the object only if at least one of the five
 * values has a sub-value.
 */
using System;
using System.Text.Json;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.SCADA.Shared
{
    public static class AmDatapointAlarmSettingsProperties_Def
    {
        public const string Name = "AmDatapointAlarmSettingsProperties";

        /// <summary>
        /// Indices 0 to 4 follow the order in which Write emits the properties and must match the
        /// map below.
        /// </summary>
        public const int Delay_Index = 0;
        public const string Delay_JsonName = "delay";
        public const int Importance_Index = 1;
        public const string Importance_JsonName = "importance";
        public const int MemoryEnabled_Index = 2;
        public const string MemoryEnabled_JsonName = "memoryEnabled";
        public const int SpecificAlarmSettings_Index = 3;
        public const string SpecificAlarmSettings_JsonName = "specificAlarmSettings";
        public const int GenericAlarmSettings_Index = 4;
        public const string GenericAlarmSettings_JsonName = "genericAlarmSettings";

        /// <summary>
        /// Repeats the five names and indices above, so the constants and this map change together.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>{
            { "delay", 0 },
            { "importance", 1 },
            { "memoryEnabled", 2 },
            { "specificAlarmSettings", 3 },
            { "genericAlarmSettings", 4 },
        });
    }

    public class AmDatapointAlarmSettingsProperties : IStjSerializable, IReducible<AmDatapointAlarmSettingsProperties>
    {
        public virtual NullableStruct<TimeSpan> Delay { get; set; }

        public virtual NullableStruct<double> Importance { get; set; }

        public virtual NullableStruct<bool> MemoryEnabled { get; set; }

        /// <summary>
        /// Declared with the abstract type, so the concrete class is only known from the JSON
        /// itself.
        /// </summary>
        public virtual NullableStruct<AmAbstractAlarmSettingsData> SpecificAlarmSettings { get; set; }

        public virtual NullableStruct<AmDatapointGenericAlarmSettingsData> GenericAlarmSettings { get; set; }

        /// <summary>
        /// True as soon as any of the five properties reports a sub-value.
        /// </summary>
        public virtual bool HasAnySubValue => Delay.HasAnySubValue || Importance.HasAnySubValue || MemoryEnabled.HasAnySubValue || SpecificAlarmSettings.HasAnySubValue || GenericAlarmSettings.HasAnySubValue;

        /// <summary>
        /// Example: with only Importance set, the result is a new instance in which Importance
        /// keeps its reduced value and the other four carry their own reduced forms. With nothing
        /// set, the result is NoValue.
        /// </summary>
        public virtual NullableStruct<AmDatapointAlarmSettingsProperties> Reduce()
        {
            if (!HasAnySubValue)
            {
                return NullableStruct<AmDatapointAlarmSettingsProperties>.NoValue;
            }

            return new AmDatapointAlarmSettingsProperties()
                   {
                       Delay = Delay.Reduce(),
                       Importance = Importance.Reduce(),
                       MemoryEnabled = MemoryEnabled.Reduce(),
                       SpecificAlarmSettings = SpecificAlarmSettings.Reduce(),
                       GenericAlarmSettings = GenericAlarmSettings.Reduce(),
                   };
        }

        public virtual string GetAlias()
        {
           return "AmDatapointAlarmSettingsProperties";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmDatapointAlarmSettingsProperties_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string jsonProperty = null;
            try
            {
                // The reader must start on this object's StartObject token, or a JsonException is
                // raised and passed on below.
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();

                // Ends on EndObject, which is where the caller finds the reader afterwards.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    jsonProperty = reader.GetString();
                    // Moves onto the value, where each deserialize call and Skip begin.
                    reader.Read();

                    switch (jsonProperty)
                    {
                        case AmDatapointAlarmSettingsProperties_Def.Delay_JsonName:
                            this.Delay = context.DeserializeScalarTimeSpan(ref reader);
                            break;
                        case AmDatapointAlarmSettingsProperties_Def.Importance_JsonName:
                            this.Importance = context.DeserializeScalarDouble(ref reader);
                            break;
                        case AmDatapointAlarmSettingsProperties_Def.MemoryEnabled_JsonName:
                            this.MemoryEnabled = context.DeserializeScalarBool(ref reader);
                            break;
                        case AmDatapointAlarmSettingsProperties_Def.SpecificAlarmSettings_JsonName:
                            // The abstract type cannot be created directly. The context uses
                            // ModelInfo.ClassCreators to build the concrete class named in the
                            // JSON, and ModelInfo.EnumTypes to resolve enum types.
                            this.SpecificAlarmSettings = context.DeserializeTypeValueObject<AmAbstractAlarmSettingsData>(ref reader, ModelInfo.ClassCreators, ModelInfo.EnumTypes);
                            break;
                        case AmDatapointAlarmSettingsProperties_Def.GenericAlarmSettings_JsonName:
                            // A plain nested object whose type is fixed here.
                            this.GenericAlarmSettings = context.DeserializeObject<AmDatapointGenericAlarmSettingsData>(ref reader);
                            break;
                        default:
                            // Skips the full value of any name not listed above.
                            reader.Skip();
                            break;
                    }

                    // Reset so that errors outside a property carry no name.
                    jsonProperty = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                // Reports the failure with this type's name and the property being read.
                context.RethrowException(e, AmDatapointAlarmSettingsProperties_Def.Name, jsonProperty);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            context.SerializeProperty(writer, AmDatapointAlarmSettingsProperties_Def.Delay_JsonName, AmDatapointAlarmSettingsProperties_Def.Delay_Index, Delay,  v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, AmDatapointAlarmSettingsProperties_Def.Importance_JsonName, AmDatapointAlarmSettingsProperties_Def.Importance_Index, Importance,  v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, AmDatapointAlarmSettingsProperties_Def.MemoryEnabled_JsonName, AmDatapointAlarmSettingsProperties_Def.MemoryEnabled_Index, MemoryEnabled,  v => StjScalarRW.Write(writer, context, v));
            // Written through SerializeAbstractObjectProperty with ModelInfo.EnumAliases,
            // mirroring the type-aware read above. The other four properties use the plain scalar
            // or object writers.
            context.SerializeAbstractObjectProperty(writer, AmDatapointAlarmSettingsProperties_Def.SpecificAlarmSettings_JsonName, AmDatapointAlarmSettingsProperties_Def.SpecificAlarmSettings_Index, SpecificAlarmSettings, ModelInfo.EnumAliases);
            context.SerializeObjectProperty(writer, AmDatapointAlarmSettingsProperties_Def.GenericAlarmSettings_JsonName, AmDatapointAlarmSettingsProperties_Def.GenericAlarmSettings_Index, GenericAlarmSettings);

            writer.WriteEndObject();
        }
    }
}
