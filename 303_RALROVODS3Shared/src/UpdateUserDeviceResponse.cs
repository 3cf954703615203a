/*
 * Carries the empty reply to a user device update. Read requires a JSON object, walks it and skips
 * every property without storing anything, and Write always writes {}. The empty definition table
 * lets it share the serializable contract of the other messages.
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

    /// <summary>
    /// Holds just the alias name and an empty Properties table; GetDefinition returns this one
    /// shared instance.
    /// </summary>
    static public class UpdateUserDeviceResponse_Def
    {
	    public const String Name = "UpdateUserDeviceResponse";

        // Use the indices of the property names as cookies for lookup

        public static readonly ReadOnlyDictionary<String, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<String, int>() { });
    }

    public  class UpdateUserDeviceResponse : IStjSerializable
    {

        public UpdateUserDeviceResponse() : base()
        {
        }

        public virtual string GetAlias()
        {
            return "UpdateUserDeviceResponse";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UpdateUserDeviceResponse_Def.Properties;
        }

	    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
	    {
	        String element = null;
	        try
	        {
	            // Fails before reading anything if the current token is not the start of an
	            // object.
	            if (reader.TokenType != JsonTokenType.StartObject)
	                throw new JsonException("Expected StartObject token but found " + reader.TokenType + ".");
	
	            reader.Read();
	            while (reader.TokenType == JsonTokenType.PropertyName)
	            {
	                element = reader.GetString();
	                reader.Read();
	
			switch(element)
	                {

	                    default:	
		                    reader.Skip();
		                    break;
	                }
	
	                element = null;
	                // Advances past the skipped value to the next property name or to EndObject.
	                reader.Read();
	            }
	        }
	        catch (Exception e)
	        {
	            context.RethrowException(e,"UpdateUserDeviceResponse", element);
	        }
	    }

	    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
	    {
	        writer.WriteStartObject();
	        writer.WriteEndObject();
	   }
    }
}
