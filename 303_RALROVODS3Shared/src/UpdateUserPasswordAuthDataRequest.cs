/*
 * Models a request to replace a user's password data: the user identifier plus an old and a new
 * password data object. Scalars and nested objects take separate paths. Guid uses the scalar
 * reader and writer, while OldAuthData and NewAuthData are read with DeserializeObject and written
 * with SerializeObjectProperty. Keys map to indices 0 to 2 through
 * UpdateUserPasswordAuthDataRequest_Def.
 */
#pragma warning disable 1591


using RALROVO.Service.Shared.Rest.V3;
using System;
using System.Text.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{

    static public class UpdateUserPasswordAuthDataRequest_Def
    {
	    public const String Name = "UpdateUserPasswordAuthDataRequest";
        public const int Guid_Index = 0;
        public const String Guid_JsonName = "guid";
        public const int OldAuthData_Index = 1;
        public const String OldAuthData_JsonName = "oldAuthData";
        public const int NewAuthData_Index = 2;
        public const String NewAuthData_JsonName = "newAuthData";

        // Use the indices of the property names as cookies for lookup

        public static readonly ReadOnlyDictionary<String, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<String, int>() { {"guid", Guid_Index},{"oldAuthData", OldAuthData_Index},{"newAuthData", NewAuthData_Index} });
    }

    public  class UpdateUserPasswordAuthDataRequest : IStjSerializable
    {
        public virtual NullableStruct<Guid> Guid
        {
            get;
            set;
        }

        /// <summary>
        /// Both auth fields hold a whole nested JSON object, not a scalar. They have the same type
        /// and differ only by key.
        /// </summary>
        public virtual NullableStruct<AmPasswordAuthData> OldAuthData
        {
            get;
            set;
        }

        public virtual NullableStruct<AmPasswordAuthData> NewAuthData
        {
            get;
            set;
        }


        public UpdateUserPasswordAuthDataRequest() : base()
        {
        }

        public virtual string GetAlias()
        {
            return "UpdateUserPasswordAuthDataRequest";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UpdateUserPasswordAuthDataRequest_Def.Properties;
        }

	    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
	    {
	        String element = null;
	        try
	        {
	            if (reader.TokenType != JsonTokenType.StartObject)
	                throw new JsonException("Expected StartObject token but found " + reader.TokenType + ".");
	
	            // An empty object leaves all three fields at their defaults.
	            reader.Read();
	            while (reader.TokenType == JsonTokenType.PropertyName)
	            {
	                element = reader.GetString();
	                reader.Read();
	
			// Example: {"newAuthData":{…},"guid":"…"} fills NewAuthData and Guid and leaves
			// OldAuthData at its default. A key not listed here is skipped.
			switch(element)
	                {
	                    case "guid": 
		                    Guid = context.DeserializeScalarGuid(ref reader); 
                            break;
	                    case "oldAuthData": 
		                    OldAuthData = context.DeserializeObject<AmPasswordAuthData>(ref reader); 
                            break;
	                    case "newAuthData": 
		                    NewAuthData = context.DeserializeObject<AmPasswordAuthData>(ref reader); 
                            break;
	
	                    default:	
		                    reader.Skip();
		                    break;
	                }
	
	                element = null;
	                reader.Read();
	            }
	        }
	        catch (Exception e)
	        {
	            // Errors raised while reading a nested object reach this catch with element still
	            // set to oldAuthData or newAuthData.
	            context.RethrowException(e,"UpdateUserPasswordAuthDataRequest", element);
	        }
	    }

	    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
	    {
	        writer.WriteStartObject();
	        context.SerializeProperty<Guid>(writer, "guid", UpdateUserPasswordAuthDataRequest_Def.Guid_Index, Guid, v => StjScalarRW.Write(writer, context, v));
	        // Nested objects are written after guid, old before new, with indices 1 and 2.
	        context.SerializeObjectProperty(writer, "oldAuthData", UpdateUserPasswordAuthDataRequest_Def.OldAuthData_Index, OldAuthData);
	        context.SerializeObjectProperty(writer, "newAuthData", UpdateUserPasswordAuthDataRequest_Def.NewAuthData_Index, NewAuthData);
	        writer.WriteEndObject();
	   }
    }
}
