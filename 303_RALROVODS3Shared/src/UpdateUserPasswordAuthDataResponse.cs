/*
 * Represents the empty reply to a password data update. Read checks for an opening object token,
 * skips every property inside, and keeps no state. Write always emits an empty object, and the
 * definition table has no entries.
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
    /// Holds only the alias name and an empty Properties table, returned as one shared instance by
    /// GetDefinition.
    /// </summary>
    static public class UpdateUserPasswordAuthDataResponse_Def
    {
	    public const String Name = "UpdateUserPasswordAuthDataResponse";

        // Use the indices of the property names as cookies for lookup

        public static readonly ReadOnlyDictionary<String, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<String, int>() { });
    }

    public  class UpdateUserPasswordAuthDataResponse : IStjSerializable
    {

        public UpdateUserPasswordAuthDataResponse() : base()
        {
        }

        public virtual string GetAlias()
        {
            return "UpdateUserPasswordAuthDataResponse";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UpdateUserPasswordAuthDataResponse_Def.Properties;
        }

	    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
	    {
	        String element = null;
	        try
	        {
	            if (reader.TokenType != JsonTokenType.StartObject)
	                throw new JsonException("Expected StartObject token but found " + reader.TokenType + ".");
	
	            reader.Read();
	            // For {} the reader is already on EndObject here, so the body never runs.
	            while (reader.TokenType == JsonTokenType.PropertyName)
	            {
	                element = reader.GetString();
	                reader.Read();
	
			switch(element)
	                {

	                    default:	
		                    // Each property and its value, nested or not, is discarded here.
		                    reader.Skip();
		                    break;
	                }
	
	                element = null;
	                reader.Read();
	            }
	        }
	        catch (Exception e)
	        {
	            // Reports the failure with this alias and the key being skipped, or null outside a
	            // property.
	            context.RethrowException(e,"UpdateUserPasswordAuthDataResponse", element);
	        }
	    }

	    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
	    {
	        writer.WriteStartObject();
	        writer.WriteEndObject();
	   }
    }
}
