/*
 * Models a response that carries no fields. Its definition table is empty, Read accepts any JSON
 * object and discards every property in it, and Write always produces an empty object {}. It still
 * implements the same serializable contract as the field-bearing messages, so generic code can
 * read and write it the same way.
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

    static public class UpdateDomainPrefixesResponse_Def
    {
	    public const String Name = "UpdateDomainPrefixesResponse";

        // Use the indices of the property names as cookies for lookup

        public static readonly ReadOnlyDictionary<String, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<String, int>() { });
    }

    public  class UpdateDomainPrefixesResponse : IStjSerializable
    {

        public UpdateDomainPrefixesResponse() : base()
        {
        }

        public virtual string GetAlias()
        {
            return "UpdateDomainPrefixesResponse";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UpdateDomainPrefixesResponse_Def.Properties;
        }

	    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
	    {
	        String element = null;
	        try
	        {
	            if (reader.TokenType != JsonTokenType.StartObject)
	                throw new JsonException("Expected StartObject token but found " + reader.TokenType + ".");
	
	            reader.Read();
	            // There are no known keys, so every value goes through Skip. {"a":1,"b":{"c":2}}
	            // is consumed entirely and leaves no state.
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
	                reader.Read();
	            }
	        }
	        catch (Exception e)
	        {
	            // element names the property being processed when the exception was raised. It is
	            // null if the exception came from the StartObject check or from between
	            // properties.
	            context.RethrowException(e,"UpdateDomainPrefixesResponse", element);
	        }
	    }

	    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
	    {
	        writer.WriteStartObject();
	        writer.WriteEndObject();
	   }
    }
}
