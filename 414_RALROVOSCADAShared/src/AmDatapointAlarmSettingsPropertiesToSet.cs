/*
 * Carries the alarm settings to apply to a datapoint: whether alarms are enabled, an alarm
 * settings object of an abstract type, and generic alarm settings. Its fields are NullableStructs.
 * HasAnySubValue checks them one by one, and Reduce returns NoValue when none of them holds
 * anything. Read and Write move the object through System.Text.Json via the read and write
 * contexts. The abstract alarmSettings property uses type-aware paths that take ModelInfo's
 * tables.
 */
namespace RALROVO.SCADA.Shared
{
    public class AmDatapointAlarmSettingsPropertiesToSet : global::RALROVO.Service.Shared.SerializationStj.IStjSerializable, global::RALROVO.Service.Shared.Rest.V3.IReducible<AmDatapointAlarmSettingsPropertiesToSet>
    {
        /// <summary>
        /// Defines if alarms are enabled for datapoint.
        /// </summary>
        public virtual global::RALROVO.Service.Shared.Rest.V3.NullableStruct<bool> Enabled { get; set; }

        public virtual global::RALROVO.Service.Shared.Rest.V3.NullableStruct<global::RALROVO.SCADA.Shared.AmAbstractAlarmSettingsData> AlarmSettings { get; set; }

        public virtual global::RALROVO.Service.Shared.Rest.V3.NullableStruct<global::RALROVO.SCADA.Shared.AmDatapointGenericAlarmSettingsData> GenericAlarmSettings { get; set; }

        /// <summary>
        /// Stops at the first field that has a sub-value; it returns false only when enabled,
        /// alarmSettings and genericAlarmSettings all have none.
        /// </summary>
        public virtual bool HasAnySubValue
        {
            get
            {
                {
                    if (this.Enabled.HasAnySubValue)
                        return true;
                }
                {
                    if (this.AlarmSettings.HasAnySubValue)
                        return true;
                }
                {
                    if (this.GenericAlarmSettings.HasAnySubValue)
                        return true;
                }
                return false;
            }
        }

        public virtual global::RALROVO.Service.Shared.Rest.V3.NullableStruct<global::RALROVO.SCADA.Shared.AmDatapointAlarmSettingsPropertiesToSet> Reduce()
        {
            // For example, a payload holding only enabled=true gives a new instance that keeps
            // that field and reduces the other two, while an instance with no values becomes
            // NoValue.
            if (this.HasAnySubValue)
            {
                return new global::RALROVO.SCADA.Shared.AmDatapointAlarmSettingsPropertiesToSet
                {
                    Enabled = this.Enabled.Reduce(),
                    AlarmSettings = this.AlarmSettings.Reduce(),
                    GenericAlarmSettings = this.GenericAlarmSettings.Reduce(),
                };
            }
            else
            {
                return global::RALROVO.Service.Shared.Rest.V3.NullableStruct<global::RALROVO.SCADA.Shared.AmDatapointAlarmSettingsPropertiesToSet>.NoValue;
            }
        }

        public AmDatapointAlarmSettingsPropertiesToSet()
        {
        }

        public virtual string GetAlias()
        {
            return "AmDatapointAlarmSettingsPropertiesToSet";
        }

        public virtual global::System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return global::RALROVO.SCADA.Shared.AmDatapointAlarmSettingsPropertiesToSet_Def.Properties;
        }

        public virtual void Read(ref global::System.Text.Json.Utf8JsonReader reader, global::RALROVO.Service.Shared.SerializationStj.StjReadContext context)
        {
            // Declared before the try so the catch can name the failing property, or pass null
            // when the failure happens outside a property.
            string propertyName = null;
            try
            {
                // The caller must leave the reader on this object's opening brace.
                if (reader.TokenType != global::System.Text.Json.JsonTokenType.StartObject)
                {
                    throw new global::System.Text.Json.JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();
                // Ends on the first token that is not a property name, normally EndObject, which
                // stays as the current token for the caller.
                while (reader.TokenType == global::System.Text.Json.JsonTokenType.PropertyName)
                {
                    propertyName = reader.GetString();
                    reader.Read();

                    switch (propertyName)
                    {
                        case "enabled":
                            this.Enabled = context.DeserializeScalarBool(ref reader);
                            break;
                        case "alarmSettings":
                            // The declared type is abstract, so this property is read with
                            // DeserializeTypeValueObject and ModelInfo's ClassCreators and
                            // EnumTypes, not with the plain DeserializeObject used for
                            // genericAlarmSettings.
                            this.AlarmSettings = context.DeserializeTypeValueObject<global::RALROVO.SCADA.Shared.AmAbstractAlarmSettingsData>(ref reader, ModelInfo.ClassCreators, ModelInfo.EnumTypes);
                            break;
                        case "genericAlarmSettings":
                            this.GenericAlarmSettings = context.DeserializeObject<global::RALROVO.SCADA.Shared.AmDatapointGenericAlarmSettingsData>(ref reader);
                            break;
                        // An unknown name is skipped together with its whole value; a repeated
                        // name keeps the last value read.
                        default:
                            reader.Skip();
                            break;
                    }

                    // Reset before the next read so that later errors are not tied to the property
                    // just finished.
                    propertyName = null;
                    reader.Read();
                }
            }
            catch (global::System.Exception ex)
            {
                context.RethrowException(ex, nameof(AmDatapointAlarmSettingsPropertiesToSet), propertyName);
            }
        }

        public virtual void Write(global::System.Text.Json.Utf8JsonWriter writer, global::RALROVO.Service.Shared.SerializationStj.StjWriteContext context)
        {
            writer.WriteStartObject();

            context.SerializeProperty<bool>(writer, "enabled", AmDatapointAlarmSettingsPropertiesToSet_Def.Enabled_Index, this.Enabled, (v) => global::RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v));
            // Written with SerializeAbstractObjectProperty and ModelInfo.EnumAliases, the
            // counterpart of the type-value read in Read; keep the two sides in step when changing
            // either one.
            context.SerializeAbstractObjectProperty<global::RALROVO.SCADA.Shared.AmAbstractAlarmSettingsData>(writer, "alarmSettings", AmDatapointAlarmSettingsPropertiesToSet_Def.AlarmSettings_Index, this.AlarmSettings, ModelInfo.EnumAliases);
            // genericAlarmSettings has a concrete type, so it goes through the ordinary object
            // path with its _Def index.
            context.SerializeObjectProperty<global::RALROVO.SCADA.Shared.AmDatapointGenericAlarmSettingsData>(writer, "genericAlarmSettings", AmDatapointAlarmSettingsPropertiesToSet_Def.GenericAlarmSettings_Index, this.GenericAlarmSettings);

            writer.WriteEndObject();
        }
    }
}
