/*
 * Pairs a datapoint identification with that datapoint's alarm settings properties, and converts
 * both nested objects to and from JSON. Read delegates each known property to the context's object
 * deserializer. Write delegates each property to the context's object-property writer, and both
 * use the names and indices from the _Def class. Reduce keeps the object only if either nested
 * value has a sub-value, and reduces each nested value in turn. The resulting tree runs from this
 * type to AmDatapointAlarmSettingsProperties and on to the specific and generic settings.
 */
using System;
using System.Text.Json;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.SCADA.Shared
{
    public static class AmDatapointAlarmSettings_Def
    {
        public const string Name = "AmDatapointAlarmSettings";

        public const int Id_Index = 0;
        public const string Id_JsonName = "id";
        /// <summary>
        /// Properties_Index and Properties_JsonName describe the "properties" JSON field.
        /// Properties below is the whole name-to-index map, not that field.
        /// </summary>
        public const int Properties_Index = 1;
        public const string Properties_JsonName = "properties";

        /// <summary>
        /// The keys and indices must stay equal to the constants above, since GetDefinition hands
        /// this map out.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>{
            { "id", 0 },
            { "properties", 1 },
        });
    }

    public class AmDatapointAlarmSettings : IStjSerializable, IReducible<AmDatapointAlarmSettings>
    {
        public virtual NullableStruct<AmDatapointIdentification> Id { get; set; }

        /// <summary>
        /// The nested alarm settings, read and written as a full object through the context.
        /// </summary>
        public virtual NullableStruct<AmDatapointAlarmSettingsProperties> Properties { get; set; }

        /// <summary>
        /// True if either nested object reports a sub-value.
        /// </summary>
        public virtual bool HasAnySubValue =>  Id.HasAnySubValue || Properties.HasAnySubValue;

        /// <summary>
        /// Returns NoValue when both Id and Properties are empty. Otherwise it builds a new
        /// instance from each nested value's own Reduce.
        /// </summary>
        public virtual NullableStruct<AmDatapointAlarmSettings> Reduce()
        {
            if (!HasAnySubValue)
            {
                return NullableStruct<AmDatapointAlarmSettings>.NoValue;
            }

            return new AmDatapointAlarmSettings()
                   {
                       Id = Id.Reduce(),
                       Properties = Properties.Reduce(),
                   };
        }

        public virtual string GetAlias()
        {
           return "AmDatapointAlarmSettings";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmDatapointAlarmSettings_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string jsonProperty = null;
            try
            {
                // Requires the reader to start on the StartObject token of this object.
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();

                // Exits on EndObject and leaves the reader there.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    jsonProperty = reader.GetString();
                    reader.Read();

                    switch (jsonProperty)
                    {
                        case AmDatapointAlarmSettings_Def.Id_JsonName:
                            // The context reads the whole nested object and leaves the reader on
                            // its last token, ready for the Read below.
                            this.Id = context.DeserializeObject<AmDatapointIdentification>(ref reader);
                            break;
                        case AmDatapointAlarmSettings_Def.Properties_JsonName:
                            this.Properties = context.DeserializeObject<AmDatapointAlarmSettingsProperties>(ref reader);
                            break;
                        default:
                            // Skips any other name together with its full value.
                            reader.Skip();
                            break;
                    }

                    // Cleared so that a later error is not tied to this property.
                    jsonProperty = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                // Passes on the failure with this type's name and the current property name.
                context.RethrowException(e, AmDatapointAlarmSettings_Def.Name, jsonProperty);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // Nested objects go through SerializeObjectProperty, which receives the name, the
            // index and the wrapped value.
            context.SerializeObjectProperty(writer, AmDatapointAlarmSettings_Def.Id_JsonName, AmDatapointAlarmSettings_Def.Id_Index, Id);
            context.SerializeObjectProperty(writer, AmDatapointAlarmSettings_Def.Properties_JsonName, AmDatapointAlarmSettings_Def.Properties_Index, Properties);

            writer.WriteEndObject();
        }
    }
}
