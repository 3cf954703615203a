namespace RALROVO.SCADA.Shared
{
    using System.Text.Json.Serialization;
	using System;
	using RALROVO.Service.Shared.Rest;
	using RALROVO.Service.Shared.Rest.V3;
	using RALROVO.Service.Shared.SerializationStj;

	#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

	/// <summary>
	/// Static class used as index in arrays on many places for class AmStringInputAlarmSettingsAlarmStringRecord.
	/// </summary>
	public static class AmStringInputAlarmSettingsAlarmStringRecord_Def
	{
		/// <summary>
		/// The record type name is used in error messages and in the alias, so renaming it changes
		/// both.
		/// </summary>
		public const string Name = "AmStringInputAlarmSettingsAlarmStringRecord";
		//
		// Public constants for names (useful when searching usage in code).
		//
		public const int Text_Index = 0;
		public const string Text_JsonName = "text";
		/// <summary>
		/// Dictionary mapping names to property index.
		/// </summary>
		public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new System.Collections.Generic.Dictionary<string, int>()
		{
			{ "text", 0 },
		});
	}
	/// <summary>
	/// One text entry that, by its name, triggers a string-input alarm. Its only field is a
	/// nullable text.
	/// </summary>
	public class AmStringInputAlarmSettingsAlarmStringRecord: RALROVO.Service.Shared.SerializationStj.IStjSerializable, RALROVO.Service.Shared.Rest.V3.IReducible<AmStringInputAlarmSettingsAlarmStringRecord>
	{
		#region Properties: public
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Text{get;set;}
		/// <summary>
		/// Checks if given object contains any value different than unspecified. This is deep
		/// check, when type has sub-properties which are also IReducible-s it will check them
		/// aswell.
		/// </summary>
		public virtual bool HasAnySubValue
		{
			get
			{
				// Only Text is checked. A record whose text is unset counts as empty and reduces
				// to NoValue.
				if (Text.HasAnySubValue) return true;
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
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<AmStringInputAlarmSettingsAlarmStringRecord> Reduce()
		{
			if (HasAnySubValue)
			{
				// A new record is built, so a caller that keeps the original after Reduce still
				// sees its unreduced value.
				return new AmStringInputAlarmSettingsAlarmStringRecord()
				{
					Text = Text.Reduce(),
				};
			}
			else return RALROVO.Service.Shared.Rest.V3.NullableStruct<AmStringInputAlarmSettingsAlarmStringRecord>.NoValue;
		}

		#endregion
		#region Methods: public

    	public AmStringInputAlarmSettingsAlarmStringRecord()
    	{
    	}
        /// <summary>
        /// Class for serialization of messages of type 'AmStringInputAlarmSettingsAlarmStringRecord', type Data, type version 1
		/// "DataName": "AmStringInputAlarmSettingsAlarmStringRecord".
		/// </summary>
        public virtual string GetAlias()
        {
            return "AmStringInputAlarmSettingsAlarmStringRecord";
        }
        /// <summary>
        /// Get dictionary that transforms names to unique indices.
        /// </summary>
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmStringInputAlarmSettingsAlarmStringRecord_Def.Properties;
        }
        /// <summary>
        /// Read data of AmStringInputAlarmSettingsAlarmStringRecord from Json.
        /// </summary>
        public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                // The StartObject check runs inside try, so a wrong token is reported through
                // RethrowException with a null property name.
                if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject) throw new System.Text.Json.JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    switch (name)
                    {
					// A JSON null is read as a text that is present but null. That is not the same
					// as leaving the property out.
					case "text": Text = context.DeserializeScalarStringNullable(ref reader); break;
                        default: reader.Skip(); break;
                    }
                    name = null;
                    // Without this Read, the while test would see the value's last token instead
                    // of the next property name, and the loop would stop early.
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "AmStringInputAlarmSettingsAlarmStringRecord", name);
            }
        }
        /// <summary>
        /// Write data of AmStringInputAlarmSettingsAlarmStringRecord to Json
        /// </summary>
        public virtual void Write(System.Text.Json.Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
			context.SerializeProperty<string>(writer, "text", AmStringInputAlarmSettingsAlarmStringRecord_Def.Text_Index, Text, (v) => RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v ));
            writer.WriteEndObject();
			return;
        }

	#endregion
	#pragma warning restore CS1591 
	}
	/// <summary>
	/// Static class used as index in arrays on many places for class AmStringInputAlarmSettingsData.
	/// </summary>
	public static class AmStringInputAlarmSettingsData_Def
	{
		public const string Name = "AmStringInputAlarmSettingsData";
		//
		// Public constants for names (useful when searching usage in code).
		//
		public const int AlarmStrings_Index = 0;
		public const string AlarmStrings_JsonName = "alarmStrings";
		/// <summary>
		/// Dictionary mapping names to property index.
		/// </summary>
		public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new System.Collections.Generic.Dictionary<string, int>()
		{
			{ "alarmStrings", 0 },
		});
	}
	/// <summary>
	/// String-input alarm settings: a list of alarm text records. It derives from
	/// AmAbstractAlarmSettingsData, like the analog and time-span settings.
	/// </summary>
	public class AmStringInputAlarmSettingsData: AmAbstractAlarmSettingsData, RALROVO.Service.Shared.SerializationStj.IStjSerializable, RALROVO.Service.Shared.Rest.V3.IReducible<AmStringInputAlarmSettingsData>
	{
		#region Properties: public
		/// <summary>
		/// Each list element is itself reducible, so whether it appears in reduced output depends
		/// on the list's own Reduce.
		/// </summary>
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.Collections.Generic.List<AmStringInputAlarmSettingsAlarmStringRecord>> AlarmStrings{get;set;}
		/// <summary>
		/// Checks if given object contains any value different than unspecified. This is deep
		/// check, when type has sub-properties which are also IReducible-s it will check them
		/// aswell.
		/// </summary>
		public virtual bool HasAnySubValue
		{
			get
			{
				// The whole object is empty only when the list is unspecified. What an empty but
				// present list reports is decided by NullableStruct.
				if (AlarmStrings.HasAnySubValue) return true;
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
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<AmStringInputAlarmSettingsData> Reduce()
		{
			if (HasAnySubValue)
			{
				return new AmStringInputAlarmSettingsData()
				{
					AlarmStrings = AlarmStrings.Reduce(),
				};
			}
			else return RALROVO.Service.Shared.Rest.V3.NullableStruct<AmStringInputAlarmSettingsData>.NoValue;
		}

		#endregion
		#region Methods: public

    	public AmStringInputAlarmSettingsData()
    	{
    	}
        /// <summary>
        /// Class for serialization of messages of type 'AmStringInputAlarmSettingsData', type Data, type version 1
		/// "DataName": "AmStringInputAlarmSettingsData".
		/// </summary>
        public virtual string GetAlias()
        {
            // This is a fixed identifier, unlike the record's name-based alias. Both types have to
            // keep their aliases unchanged for stored or exchanged data to be read back.
            return "8f715691-f7d9-4007-8852-ea4f38ea9411";
        }
        /// <summary>
        /// Get dictionary that transforms names to unique indices.
        /// </summary>
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmStringInputAlarmSettingsData_Def.Properties;
        }
        /// <summary>
        /// Read data of AmStringInputAlarmSettingsData from Json.
        /// </summary>
        public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject) throw new System.Text.Json.JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    switch (name)
                    {
					// List elements are read one by one through the record's Read, so an error
					// names the record type and its text property.
					case "alarmStrings": AlarmStrings = context.DeserializeListOfObjects<AmStringInputAlarmSettingsAlarmStringRecord>(ref reader); break;
                        default: reader.Skip(); break;
                    }
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "AmStringInputAlarmSettingsData", name);
            }
        }
        /// <summary>
        /// Write data of AmStringInputAlarmSettingsData to Json
        /// </summary>
        public virtual void Write(System.Text.Json.Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
			// The list is handed to the context along with its index, so writing or leaving out an
			// unspecified list follows the same per-property rule as scalars.
			context.SerializeListOfObjectsProperty<AmStringInputAlarmSettingsAlarmStringRecord>(writer, "alarmStrings", AmStringInputAlarmSettingsData_Def.AlarmStrings_Index, AlarmStrings);
            writer.WriteEndObject();
			return;
        }

	#endregion
	#pragma warning restore CS1591 
	}
}
