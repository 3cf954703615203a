namespace RALROVO.SCADA.Shared
{
    using System.Text.Json.Serialization;
	using System;
	using RALROVO.Service.Shared.Rest;
	using RALROVO.Service.Shared.Rest.V3;
	using RALROVO.Service.Shared.SerializationStj;

	#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

	/// <summary>
	/// Static class used as index in arrays on many places for class AmSimpleAnalogOutputAlarmSettingsData.
	/// </summary>
	public static class AmSimpleAnalogOutputAlarmSettingsData_Def
	{
		/// <summary>
		/// Name constants let code find where a property is used. The index constants are positions
		/// in arrays shared with other code, so existing values must not be renumbered.
		/// </summary>
		public const string Name = "AmSimpleAnalogOutputAlarmSettingsData";
		//
		// Public constants for names (useful when searching usage in code).
		//
		public const int LAlr_Index = 0;
		public const string LAlr_JsonName = "lAlr";
		public const int HAlr_Index = 1;
		public const string HAlr_JsonName = "hAlr";
		public const int LAlrAct_Index = 2;
		public const string LAlrAct_JsonName = "lAlrAct";
		public const int HAlrAct_Index = 3;
		public const string HAlrAct_JsonName = "hAlrAct";
		/// <summary>
		/// Dictionary mapping names to property index.
		/// </summary>
		public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new System.Collections.Generic.Dictionary<string, int>()
		{
			{ "lAlr", 0 },
			{ "hAlr", 1 },
			{ "lAlrAct", 2 },
			{ "hAlrAct", 3 },
		});
	}
	/// <summary>
	/// Same contract as the analog input settings, but for outputs: a low and a high limit, each
	/// with an active flag.
	/// </summary>
	public class AmSimpleAnalogOutputAlarmSettingsData: AmAbstractAlarmSettingsData, RALROVO.Service.Shared.SerializationStj.IStjSerializable, RALROVO.Service.Shared.Rest.V3.IReducible<AmSimpleAnalogOutputAlarmSettingsData>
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
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<AmSimpleAnalogOutputAlarmSettingsData> Reduce()
		{
			// If nothing is specified, the result is NoValue, so an empty settings object can be
			// left out of the output completely. Otherwise a new object is returned with every
			// member reduced on its own; this instance is not changed.
			if (HasAnySubValue)
			{
				return new AmSimpleAnalogOutputAlarmSettingsData()
				{
					LAlr = LAlr.Reduce(),
					HAlr = HAlr.Reduce(),
					LAlrAct = LAlrAct.Reduce(),
					HAlrAct = HAlrAct.Reduce(),
				};
			}
			else return RALROVO.Service.Shared.Rest.V3.NullableStruct<AmSimpleAnalogOutputAlarmSettingsData>.NoValue;
		}

		#endregion
		#region Methods: public

    	public AmSimpleAnalogOutputAlarmSettingsData()
    	{
    	}
        /// <summary>
        /// Class for serialization of messages of type 'AmSimpleAnalogOutputAlarmSettingsData', type Data, type version 1
		/// "DataName": "AmSimpleAnalogOutputAlarmSettingsData".
        /// </summary>
        public virtual string GetAlias()
        {
            // This fixed alias identifies the type on the wire, so it must stay stable across
            // versions.
            return "ffdebc6e-11fc-4bcb-949d-04c05dabc6d5";
        }
        /// <summary>
        /// Get dictionary that transforms names to unique indices.
        /// </summary>
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmSimpleAnalogOutputAlarmSettingsData_Def.Properties;
        }
        /// <summary>
        /// Read data of AmSimpleAnalogOutputAlarmSettingsData from Json.
        /// </summary>
        public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                // The reader must already sit on StartObject. Callers advance to the object before
                // calling Read; a null or array token throws here.
                if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject) throw new System.Text.Json.JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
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
                        default: reader.Skip(); break;
                    }
                    name = null;
                    // This moves past the value's last token to the next property name or to
                    // EndObject. The deserialize helpers and Skip leave the reader on the value's
                    // final token.
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "AmSimpleAnalogOutputAlarmSettingsData", name);
            }
        }
        /// <summary>
        /// Write data of AmSimpleAnalogOutputAlarmSettingsData to Json
        /// </summary>
        public virtual void Write(System.Text.Json.Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
			// Writing goes through SerializeProperty with the index constant, so the context can
			// decide per property, for example based on that index, whether the value is written.
			context.SerializeProperty<double>(writer, "lAlr", AmSimpleAnalogOutputAlarmSettingsData_Def.LAlr_Index, LAlr, (v) => RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v ));
			context.SerializeProperty<double>(writer, "hAlr", AmSimpleAnalogOutputAlarmSettingsData_Def.HAlr_Index, HAlr, (v) => RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v ));
			context.SerializeProperty<bool>(writer, "lAlrAct", AmSimpleAnalogOutputAlarmSettingsData_Def.LAlrAct_Index, LAlrAct, (v) => RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v ));
			context.SerializeProperty<bool>(writer, "hAlrAct", AmSimpleAnalogOutputAlarmSettingsData_Def.HAlrAct_Index, HAlrAct, (v) => RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v ));
            writer.WriteEndObject();
			return;
        }

	#endregion
	#pragma warning restore CS1591 
	}
}
