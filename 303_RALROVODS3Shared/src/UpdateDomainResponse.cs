/*
 * Defines the empty response object for a domain update. No fields are declared, Read accepts and
 * discards any properties it finds, and Write emits {}. The class keeps the same alias, definition
 * and read/write members as the other messages, so callers can treat it the same way.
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
    /// Holds only the alias name and an empty Properties table. GetDefinition returns this same
    /// shared read-only instance on every call.
    /// </summary>
    static public class UpdateDomainResponse_Def
    {
	    public const String Name = "UpdateDomainResponse";

        // Use the indices of the property names as cookies for lookup

        public static readonly ReadOnlyDictionary<String, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<String, int>() { });
    }

    public  class UpdateDomainResponse : IStjSerializable
    {

        public UpdateDomainResponse() : base()
        {
        }

        public virtual string GetAlias()
        {
            return "UpdateDomainResponse";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UpdateDomainResponse_Def.Properties;
        }

	    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
	    {
	        String element = null;
	        try
	        {
	            // The reader must already be on StartObject. A null or array value fails here
	            // before anything is consumed.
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
	                // Moves from the end of the skipped value to the next key or to EndObject.
	                reader.Read();
	            }
	        }
	        catch (Exception e)
	        {
	            context.RethrowException(e,"UpdateDomainResponse", element);
	        }
	    }

	    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
	    {
	        writer.WriteStartObject();
	        writer.WriteEndObject();
	   }
    }
}
