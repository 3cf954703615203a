/*
 * Models the alarm settings information of a datapoint: where its settings come from, and the guid
 * and name of the core datapoint they are based on. Each field is a NullableStruct. HasAnySubValue
 * asks each field in turn, and Reduce uses it to turn an instance with no values into NoValue.
 * Read fills the fields from a System.Text.Json reader through the read context. Write emits them
 * in a fixed order, using the indexes from AmDatapointAlarmSettingsInfo_Def.
 */
namespace RALROVO.SCADA.Shared
{
    /// <summary>
    /// Source of datapoint alarm settings.
    /// </summary>
    public enum AmDatapointAlarmSettingsSource
    {
        /// <summary>
        /// Default.
        /// </summary>
        Default,

        /// <summary>
        /// Manual.
        /// </summary>
        Manual,
    }

    public class AmDatapointAlarmSettingsInfo : global::RALROVO.Service.Shared.SerializationStj.IStjSerializable, global::RALROVO.Service.Shared.Rest.V3.IReducible<AmDatapointAlarmSettingsInfo>
    {
        public virtual global::RALROVO.Service.Shared.Rest.V3.NullableStruct<global::RALROVO.SCADA.Shared.AmDatapointAlarmSettingsSource> AlarmSettingsSource { get; set; }

        public virtual global::RALROVO.Service.Shared.Rest.V3.NullableStruct<global::System.Guid> DatapointCoreGuid { get; set; }

        /// <summary>
        /// Name of the datapoint (core datapoint) this alarm settings are based on. (Only for information.)
        /// </summary>
        public virtual global::RALROVO.Service.Shared.Rest.V3.NullableStruct<string> DatapointCoreName { get; set; }

        /// <summary>
        /// Returns true as soon as one field reports a sub-value, checking them in declaration
        /// order; it returns false only when all three fields report none.
        /// </summary>
        public virtual bool HasAnySubValue
        {
            get
            {
                {
                    if (this.AlarmSettingsSource.HasAnySubValue)
                        return true;
                }
                {
                    if (this.DatapointCoreGuid.HasAnySubValue)
                        return true;
                }
                {
                    if (this.DatapointCoreName.HasAnySubValue)
                        return true;
                }
                return false;
            }
        }

        public virtual global::RALROVO.Service.Shared.Rest.V3.NullableStruct<global::RALROVO.SCADA.Shared.AmDatapointAlarmSettingsInfo> Reduce()
        {
            // For example, an instance with only DatapointCoreName set gives a new instance whose
            // three fields are each reduced, while an instance with nothing set gives NoValue
            // rather than an empty object.
            if (this.HasAnySubValue)
            {
                return new global::RALROVO.SCADA.Shared.AmDatapointAlarmSettingsInfo
                {
                    AlarmSettingsSource = this.AlarmSettingsSource.Reduce(),
                    DatapointCoreGuid = this.DatapointCoreGuid.Reduce(),
                    DatapointCoreName = this.DatapointCoreName.Reduce(),
                };
            }
            else
            {
                return global::RALROVO.Service.Shared.Rest.V3.NullableStruct<global::RALROVO.SCADA.Shared.AmDatapointAlarmSettingsInfo>.NoValue;
            }
        }

        public AmDatapointAlarmSettingsInfo()
        {
        }

        public virtual string GetAlias()
        {
            return "AmDatapointAlarmSettingsInfo";
        }

        /// <summary>
        /// Returns the shared static map, so every instance hands out the same read-only
        /// dictionary.
        /// </summary>
        public virtual global::System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return global::RALROVO.SCADA.Shared.AmDatapointAlarmSettingsInfo_Def.Properties;
        }

        public virtual void Read(ref global::System.Text.Json.Utf8JsonReader reader, global::RALROVO.Service.Shared.SerializationStj.StjReadContext context)
        {
            // Declared outside the try so the catch can report which property was being read; null
            // means the failure happened between properties.
            string propertyName = null;
            try
            {
                // The caller must leave the reader on the object's opening brace before calling
                // Read.
                if (reader.TokenType != global::System.Text.Json.JsonTokenType.StartObject)
                {
                    throw new global::System.Text.Json.JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();
                // Loops until the current token is not a property name, normally EndObject, which
                // stays as the current token for the caller.
                while (reader.TokenType == global::System.Text.Json.JsonTokenType.PropertyName)
                {
                    propertyName = reader.GetString();
                    // Moves from the name onto the first token of the value, which the matching
                    // deserializer then consumes.
                    reader.Read();

                    switch (propertyName)
                    {
                        case "alarmSettingsSource":
                            this.AlarmSettingsSource = context.DeserializeScalarEnum<global::RALROVO.SCADA.Shared.AmDatapointAlarmSettingsSource>(ref reader);
                            break;
                        case "datapointCoreGuid":
                            this.DatapointCoreGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case "datapointCoreName":
                            this.DatapointCoreName = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        // An unknown property is skipped together with its whole value. A property
                        // that appears twice keeps the last value read, and an absent property
                        // keeps whatever value it had.
                        default:
                            reader.Skip();
                            break;
                    }

                    // Cleared before advancing so that an error on the next token is not blamed on
                    // the property just finished.
                    propertyName = null;
                    reader.Read();
                }
            }
            catch (global::System.Exception ex)
            {
                // Passes the error to the context together with the type name and the current
                // property name.
                context.RethrowException(ex, nameof(AmDatapointAlarmSettingsInfo), propertyName);
            }
        }

        public virtual void Write(global::System.Text.Json.Utf8JsonWriter writer, global::RALROVO.Service.Shared.SerializationStj.StjWriteContext context)
        {
            writer.WriteStartObject();

            // Each property goes through the context with its JSON name and its _Def index; the
            // enum uses WriteEnum, while the guid and the string use the plain Write overloads.
            context.SerializeProperty<global::RALROVO.SCADA.Shared.AmDatapointAlarmSettingsSource>(writer, "alarmSettingsSource", AmDatapointAlarmSettingsInfo_Def.AlarmSettingsSource_Index, this.AlarmSettingsSource, (v) => global::RALROVO.Service.Shared.SerializationStj.StjScalarRW.WriteEnum<global::RALROVO.SCADA.Shared.AmDatapointAlarmSettingsSource>(writer, context, v));
            context.SerializeProperty<global::System.Guid>(writer, "datapointCoreGuid", AmDatapointAlarmSettingsInfo_Def.DatapointCoreGuid_Index, this.DatapointCoreGuid, (v) => global::RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v));
            context.SerializeProperty<string>(writer, "datapointCoreName", AmDatapointAlarmSettingsInfo_Def.DatapointCoreName_Index, this.DatapointCoreName, (v) => global::RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v));

            writer.WriteEndObject();
        }
    }
}
