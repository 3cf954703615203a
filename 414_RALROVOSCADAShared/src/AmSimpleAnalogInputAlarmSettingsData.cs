namespace RALROVO.SCADA.Shared
{
    using System.Text.Json.Serialization;
	using System;
	using RALROVO.Service.Shared.Rest;
	using RALROVO.Service.Shared.Rest.V3;
	using RALROVO.Service.Shared.SerializationStj;

	#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

	/// <summary>
	/// Serializable alarm limits for an analog input: a low and a high threshold, each with its own
	/// flag saying whether it is active. Every member is a NullableStruct, so "not specified" is
	/// kept apart from a real value such as zero or false.
	/// </summary>
	public class AmSimpleAnalogInputAlarmSettingsData: AmAbstractAlarmSettingsData, RALROVO.Service.Shared.SerializationStj.IStjSerializable, RALROVO.Service.Shared.Rest.V3.IReducible<AmSimpleAnalogInputAlarmSettingsData>
	{
		#region Properties: public
		//<summary>Alarm poniżej wartości</summary>
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<double> LAlr{get;set;}
		//<summary>Alarm powyżej wartości</summary>
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<double> HAlr{get;set;}
		//<summary>Alarm poniżej wartości jest aktywny</summary>
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<bool> LAlrAct{get;set;}
		//<summary>Alarm powyżej wartości jest aktywny</summary>
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<bool> HAlrAct{get;set;}
		/// <summary>
		/// Checks if given object contains any value different than unspecified. This is deep
		/// check, when type has sub-properties which are also IReducible-s it will check them
		/// aswell.
		/// </summary>
		public virtual bool HasAnySubValue
		{
			get
			{
				if (LAlr.HasAnySubValue) return true;
				if (HAlr.HasAnySubValue) return true;
				if (LAlrAct.HasAnySubValue) return true;
				if (HAlrAct.HasAnySubValue) return true;
				return false;
			}
		}
		/// <summary>
		/// Return null if this type is in unspecified state (this is deep check - all sub-properties
		/// which are also IReducible-s are checked if they are all in unspecified states). Otherwise
		/// it returns this object. Such reduced object can safely used in e.g. serialization because
		/// all empty sub-objects and sub-collections are set to null.
		///
		/// This method internally calls the same method on all of it's IReducible sub-properties and
		/// sets them to null if they are in unspecified state.
		/// </summary>
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<AmSimpleAnalogInputAlarmSettingsData> Reduce()
		{
			if (HasAnySubValue)
			{
				return new AmSimpleAnalogInputAlarmSettingsData()
				{
					LAlr = LAlr.Reduce(),
					HAlr = HAlr.Reduce(),
					LAlrAct = LAlrAct.Reduce(),
					HAlrAct = HAlrAct.Reduce(),
				};
			}
			else return RALROVO.Service.Shared.Rest.V3.NullableStruct<AmSimpleAnalogInputAlarmSettingsData>.NoValue;
		}

		#endregion
		#region Methods: public

    	public AmSimpleAnalogInputAlarmSettingsData()
    	{
    	}
        /// <summary>
        /// Class for serialization of messages of type 'AmSimpleAnalogInputAlarmSettingsData', type Data, type version 1
		/// "DataName": "AmSimpleAnalogInputAlarmSettingsData".
        /// </summary>
        public virtual string GetAlias()
        {
            // The alias is a fixed identifier that stands for this message type. Changing it makes
            // data written under the old alias no longer match this class.
            return "74289ddd-b06f-408c-9af3-48e3499a4ba1";
        }
        /// <summary>
        /// Get dictionary that transforms names to unique indices.
        /// </summary>
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            // The definition table lives in AmSimpleAnalogInputAlarmSettingsData_Def, which is not
            // in this file; Write uses the literal indices 0 to 3, so they must stay equal to that
            // table.
            return AmSimpleAnalogInputAlarmSettingsData_Def.Properties;
        }
        /// <summary>
        /// Read data of AmSimpleAnalogInputAlarmSettingsData from Json.
        /// </summary>
        public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            // Any failure below goes through RethrowException together with the type name and the
            // property being read at the time, so the error can name the field.
            try
            {
                if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject) throw new System.Text.Json.JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                // The loop ends on the first token that is not a property name, normally
                // EndObject. The reader is left on that token, and the caller moves past it.
                while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    switch (name)
                    {
					case "lAlr": LAlr = context.DeserializeScalarDouble(ref reader); break;
					case "hAlr": HAlr = context.DeserializeScalarDouble(ref reader); break;
					case "lAlrAct": LAlrAct = context.DeserializeScalarBool(ref reader); break;
					case "hAlrAct": HAlrAct = context.DeserializeScalarBool(ref reader); break;
                        // Unknown properties are skipped, not rejected, so newer senders that add
                        // fields can still be read by this version.
                        default: reader.Skip(); break;
                    }
                    // The name is cleared after each value so that an error on the separator token
                    // is not blamed on the property just read.
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "AmSimpleAnalogInputAlarmSettingsData", name);
            }
        }
        /// <summary>
        /// Write data of AmSimpleAnalogInputAlarmSettingsData to Json
        /// </summary>
        public virtual void Write(System.Text.Json.Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
			// The second number is the property index. Here it is written as a literal instead of
			// the _Def constant, so a reordered definition would not be picked up here.
			context.SerializeProperty<double>(writer, "lAlr", 0, LAlr, (v) => RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v ));
			context.SerializeProperty<double>(writer, "hAlr", 1, HAlr, (v) => RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v ));
			context.SerializeProperty<bool>(writer, "lAlrAct", 2, LAlrAct, (v) => RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v ));
			context.SerializeProperty<bool>(writer, "hAlrAct", 3, HAlrAct, (v) => RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v ));
            writer.WriteEndObject();
			return;
        }

	#endregion
	#pragma warning restore CS1591 
	}
}
