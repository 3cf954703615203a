namespace RALROVO.SCADA.Shared
{
    using System.Text.Json.Serialization;
	using System;
	using RALROVO.Service.Shared.Rest;
	using RALROVO.Service.Shared.Rest.V3;
	using RALROVO.Service.Shared.SerializationStj;

	#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

	/// <summary>
	/// Static class used as index in arrays on many places for class AmStateMappings.
	/// </summary>
	public static class AmStateMappings_Def
	{
		public const string Name = "AmStateMappings";
		//
		// Public constants for names (useful when searching usage in code).
		//
		public const int Mappings_Index = 0;
		public const string Mappings_JsonName = "mappings";
		public const int UnknownState_Index = 1;
		public const string UnknownState_JsonName = "unknownState";
		public const int DefaultState_Index = 2;
		public const string DefaultState_JsonName = "defaultState";
		/// <summary>
		/// Dictionary mapping names to property index.
		/// </summary>
		public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new System.Collections.Generic.Dictionary<string, int>()
		{
			{ "mappings", 0 },
			{ "unknownState", 1 },
			{ "defaultState", 2 },
		});
	}
	/// <summary>
	/// The full state-to-text table for one signal: the list of mapping rules, plus separate
	/// handling for an unknown state and for the default state.
	/// </summary>
	public class AmStateMappings: RALROVO.Service.Shared.SerializationStj.IStjSerializable, RALROVO.Service.Shared.Rest.V3.IReducible<AmStateMappings>
	{
		#region Properties: public
		/// <summary>
		/// The list is wrapped in NullableStruct, so "no list sent" is different from "an empty
		/// list sent".
		/// </summary>
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.Collections.Generic.List<AmStateMapping>> Mappings{get;set;}
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<AmUnknownMappingState> UnknownState{get;set;}
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<AmDefaultMappingState> DefaultState{get;set;}
		/// <summary>
		/// Checks if given object contains any value different than unspecified. This is deep
		/// check, when type has sub-properties which are also IReducible-s it will check them
		/// aswell.
		/// </summary>
		public virtual bool HasAnySubValue
		{
			get
			{
				if (Mappings.HasAnySubValue) return true;
				if (UnknownState.HasAnySubValue) return true;
				if (DefaultState.HasAnySubValue) return true;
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
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<AmStateMappings> Reduce()
		{
			// This is a deep check. Mappings, UnknownState and DefaultState each report through
			// their own HasAnySubValue, so the table reduces to NoValue only when every part is
			// unspecified.
			if (HasAnySubValue)
			{
				return new AmStateMappings()
				{
					Mappings = Mappings.Reduce(),
					UnknownState = UnknownState.Reduce(),
					DefaultState = DefaultState.Reduce(),
				};
			}
			else return RALROVO.Service.Shared.Rest.V3.NullableStruct<AmStateMappings>.NoValue;
		}

		#endregion
		#region Methods: public

    	public AmStateMappings()
    	{
    	}
        /// <summary>
        /// Class for serialization of messages of type 'AmStateMappings', type Data, type version 1
		/// "DataName": "AmStateMappings".
		/// </summary>
        public virtual string GetAlias()
        {
            return "AmStateMappings";
        }
        /// <summary>
        /// Get dictionary that transforms names to unique indices.
        /// </summary>
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmStateMappings_Def.Properties;
        }
        /// <summary>
        /// Read data of AmStateMappings from Json.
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
					// Nested objects and lists are read by the context. Each element's Read runs
					// with its own StartObject check and its own error wrapping.
					case "mappings": Mappings = context.DeserializeListOfObjects<AmStateMapping>(ref reader); break;
					case "unknownState": UnknownState = context.DeserializeObject<AmUnknownMappingState>(ref reader); break;
					case "defaultState": DefaultState = context.DeserializeObject<AmDefaultMappingState>(ref reader); break;
                        default: reader.Skip(); break;
                    }
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Errors thrown inside nested elements reach this point too, and are wrapped again
                // with "AmStateMappings" and the outer property name.
                context.RethrowException(ex, "AmStateMappings", name);
            }
        }
        /// <summary>
        /// Write data of AmStateMappings to Json
        /// </summary>
        public virtual void Write(System.Text.Json.Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
			// Lists and nested objects use dedicated serialize helpers, not the scalar writer with
			// a delegate.
			context.SerializeListOfObjectsProperty<AmStateMapping>(writer, "mappings", AmStateMappings_Def.Mappings_Index, Mappings);
			context.SerializeObjectProperty<AmUnknownMappingState>(writer, "unknownState", AmStateMappings_Def.UnknownState_Index, UnknownState);
			context.SerializeObjectProperty<AmDefaultMappingState>(writer, "defaultState", AmStateMappings_Def.DefaultState_Index, DefaultState);
            writer.WriteEndObject();
			return;
        }

	#endregion
	#pragma warning restore CS1591 
	}
}
