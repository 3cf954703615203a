namespace RALROVO.SCADA.Shared
{
    using System.Text.Json.Serialization;
	using System;
	using RALROVO.Service.Shared.Rest;
	using RALROVO.Service.Shared.Rest.V3;
	using RALROVO.Service.Shared.SerializationStj;

	#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

	/// <summary>
	/// Static class used as index in arrays on many places for class AmStateMapping.
	/// </summary>
	public static class AmStateMapping_Def
	{
		public const string Name = "AmStateMapping";
		//
		// Public constants for names (useful when searching usage in code).
		//
		public const int AndMask_Index = 0;
		public const string AndMask_JsonName = "andMask";
		public const int NopMask_Index = 1;
		public const string NopMask_JsonName = "nopMask";
		public const int Text_Index = 2;
		public const string Text_JsonName = "text";
		public const int AlarmState_Index = 3;
		public const string AlarmState_JsonName = "alarmState";
		public const int Id_Index = 4;
		public const string Id_JsonName = "id";
		public const int Value_Index = 5;
		public const string Value_JsonName = "value";
		public const int Type_Index = 6;
		public const string Type_JsonName = "type";
		/// <summary>
		/// Dictionary mapping names to property index.
		/// </summary>
		public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new System.Collections.Generic.Dictionary<string, int>()
		{
			{ "andMask", 0 },
			{ "nopMask", 1 },
			{ "text", 2 },
			{ "alarmState", 3 },
			{ "id", 4 },
			{ "value", 5 },
			{ "type", 6 },
		});
	}
	/// <summary>
	/// One rule that maps a raw state value to a text, an alarm state and an identifier. AndMask
	/// and NopMask are unsigned 64-bit masks, so they cover all 64 bits of the state word.
	/// </summary>
	public class AmStateMapping: RALROVO.Service.Shared.SerializationStj.IStjSerializable, RALROVO.Service.Shared.Rest.V3.IReducible<AmStateMapping>
	{
		#region Properties: public
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.UInt64> AndMask{get;set;}
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.UInt64> NopMask{get;set;}
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Text{get;set;}
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.Boolean> AlarmState{get;set;}
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Id{get;set;}
		/// <summary>
		/// Value is doubly optional. NullableStruct tells "absent" apart from "present", and the
		/// inner decimal? lets an explicit null be sent as a real value.
		/// </summary>
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.Decimal?> Value{get;set;}
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<AmStateMappingType> Type{get;set;}
		/// <summary>
		/// Checks if given object contains any value different than unspecified. This is deep
		/// check, when type has sub-properties which are also IReducible-s it will check them
		/// aswell.
		/// </summary>
		public virtual bool HasAnySubValue
		{
			get
			{
				if (AndMask.HasAnySubValue) return true;
				if (NopMask.HasAnySubValue) return true;
				if (Text.HasAnySubValue) return true;
				if (AlarmState.HasAnySubValue) return true;
				if (Id.HasAnySubValue) return true;
				if (Value.HasAnySubValue) return true;
				if (Type.HasAnySubValue) return true;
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
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<AmStateMapping> Reduce()
		{
			// Reduce returns a fresh copy. A mapping with every field unset becomes NoValue, so
			// lists of mappings can drop empty entries.
			if (HasAnySubValue)
			{
				return new AmStateMapping()
				{
					AndMask = AndMask.Reduce(),
					NopMask = NopMask.Reduce(),
					Text = Text.Reduce(),
					AlarmState = AlarmState.Reduce(),
					Id = Id.Reduce(),
					Value = Value.Reduce(),
					Type = Type.Reduce(),
				};
			}
			else return RALROVO.Service.Shared.Rest.V3.NullableStruct<AmStateMapping>.NoValue;
		}

		#endregion
		#region Methods: public

    	public AmStateMapping()
    	{
    	}
        /// <summary>
        /// Class for serialization of messages of type 'AmStateMapping', type Data, type version 1
		/// "DataName": "AmStateMapping".
		/// </summary>
        public virtual string GetAlias()
        {
            // Unlike the settings types, this alias is just the type name, so renaming the class
            // changes the identifier on the wire.
            return "AmStateMapping";
        }
        /// <summary>
        /// Get dictionary that transforms names to unique indices.
        /// </summary>
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmStateMapping_Def.Properties;
        }
        /// <summary>
        /// Read data of AmStateMapping from Json.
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
					case "andMask": AndMask = context.DeserializeScalarUInt64(ref reader); break;
					case "nopMask": NopMask = context.DeserializeScalarUInt64(ref reader); break;
					// Text and Id use the nullable-string reader, so a JSON null is accepted
					// instead of being treated as an error.
					case "text": Text = context.DeserializeScalarStringNullable(ref reader); break;
					case "alarmState": AlarmState = context.DeserializeScalarBool(ref reader); break;
					case "id": Id = context.DeserializeScalarStringNullable(ref reader); break;
					case "value": Value = context.DeserializeScalarDecimalNullable(ref reader); break;
					// Type is read as an enum by the context; how unknown enum names or numbers
					// are handled is left to that context.
					case "type": Type = context.DeserializeScalarEnum<AmStateMappingType>(ref reader); break;
                        default: reader.Skip(); break;
                    }
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "AmStateMapping", name);
            }
        }
        /// <summary>
        /// Write data of AmStateMapping to Json
        /// </summary>
        public virtual void Write(System.Text.Json.Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
			context.SerializeProperty<System.UInt64>(writer, "andMask", AmStateMapping_Def.AndMask_Index, AndMask, (v) => RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v ));
			context.SerializeProperty<System.UInt64>(writer, "nopMask", AmStateMapping_Def.NopMask_Index, NopMask, (v) => RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v ));
			context.SerializeProperty<string>(writer, "text", AmStateMapping_Def.Text_Index, Text, (v) => RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v ));
			context.SerializeProperty<System.Boolean>(writer, "alarmState", AmStateMapping_Def.AlarmState_Index, AlarmState, (v) => RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v ));
			context.SerializeProperty<string>(writer, "id", AmStateMapping_Def.Id_Index, Id, (v) => RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v ));
			context.SerializeProperty<System.Decimal?>(writer, "value", AmStateMapping_Def.Value_Index, Value, (v) => RALROVO.Service.Shared.SerializationStj.StjScalarRW.Write(writer, context, v ));
			// Enums are written through WriteEnum, not the plain scalar writer, to stay symmetric
			// with DeserializeScalarEnum on read.
			context.SerializeProperty<AmStateMappingType>(writer, "type", AmStateMapping_Def.Type_Index, Type, (v) => RALROVO.Service.Shared.SerializationStj.StjScalarRW.WriteEnum<AmStateMappingType>(writer, context, v ));
            writer.WriteEndObject();
			return;
        }

	#endregion
	#pragma warning restore CS1591 
	}
}
