/*
 * Wraps one optional string id as a serializable, reducible model. HasAnySubValue and Reduce
 * depend only on that id, so an instance whose id has no sub-value reduces to NoValue. Read
 * accepts a JSON object, takes the id property and skips any other property. Write emits an object
 * that contains only the id, indexed through AmStringInputAlarmSettingsActiveStates_Def.
 */
namespace RALROVO.SCADA.Shared
{
    public class AmStringInputAlarmSettingsActiveStates : global::RALROVO.Service.Shared.SerializationStj.IStjSerializable, global::RALROVO.Service.Shared.Rest.V3.IReducible<AmStringInputAlarmSettingsActiveStates>
    {
        public virtual global::RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Id { get; set; }

        public virtual bool HasAnySubValue
        {
            get
            {
                {
                    // Id is the only field, so this result is exactly the id's own HasAnySubValue.
                    if (this.Id.HasAnySubValue)
                        return true;
                }
                return false;
            }
        }

        public virtual global::RALROVO.Service.Shared.Rest.V3.NullableStruct<global::RALROVO.SCADA.Shared.AmStringInputAlarmSettingsActiveStates> Reduce()
        {
            // For example, an id that holds a string gives a new instance with the reduced id, and
            // an id without any sub-value gives NoValue.
            if (this.HasAnySubValue)
            {
                return new global::RALROVO.SCADA.Shared.AmStringInputAlarmSettingsActiveStates
                {
                    Id = this.Id.Reduce(),
                };
            }
            else
            {
                return global::RALROVO.Service.Shared.Rest.V3.NullableStruct<global::RALROVO.SCADA.Shared.AmStringInputAlarmSettingsActiveStates>.NoValue;
            }
        }

        public AmStringInputAlarmSettingsActiveStates()
        {
        }

        public virtual string GetAlias()
        {
            return "AmStringInputAlarmSettingsActiveStates";
        }

        public virtual global::System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return global::RALROVO.SCADA.Shared.AmStringInputAlarmSettingsActiveStates_Def.Properties;
        }

        public virtual void Read(ref global::System.Text.Json.Utf8JsonReader reader, global::RALROVO.Service.Shared.SerializationStj.StjReadContext context)
        {
            // Declared outside the try so the catch can name the property being read; it is null
            // between properties.
            string propertyName = null;
            try
            {
                // The reader must start on this object's opening brace.
                if (reader.TokenType != global::System.Text.Json.JsonTokenType.StartObject)
                {
                    throw new global::System.Text.Json.JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();
                while (reader.TokenType == global::System.Text.Json.JsonTokenType.PropertyName)
                {
                    propertyName = reader.GetString();
                    reader.Read();

                    switch (propertyName)
                    {
                        case "id":
                            // Uses the nullable string deserializer; if id appears more than once,
                            // the last value read is kept.
                            this.Id = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        // Any other property is skipped together with its whole value.
                        default:
                            reader.Skip();
                            break;
                    }

                    propertyName = null;
                    // Advances past the value to the next property name, or to EndObject, which
                    // ends the loop and stays as the current token.
                    reader.Read();
                }
            }
            catch (global::System.Exception ex)
            {
                context.RethrowException(ex, nameof(AmStringInputAlarmSettingsActiveStates), propertyName);
            }
        }

        public virtual void Write(global::System.Text.Json.Utf8JsonWriter writer, global::RALROVO.Service.Shared.SerializationStj.StjWriteContext context)
        {
            writer.WriteStartObject();

            // The id is written through the context with its JSON name and its _Def index, using
            // the string overload of StjScalarRW.Write.
            context.SerializeProperty<string>(writer, "id", AmStringInputAlarmSettingsActiveStates_Def.Id_Index, this.Id, (v) => global::RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v));

            writer.WriteEndObject();
        }
    }
}
