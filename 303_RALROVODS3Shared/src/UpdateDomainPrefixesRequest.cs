/*
 * Models a request object whose only field is a list of domain prefix entries, converted to and
 * from JSON with the System.Text.Json forward-only reader and writer. Read consumes one JSON
 * object token by token and fills Prefixes. Write emits the same object back under the "prefixes"
 * key. Both rely on the shared read and write contexts for list handling and error reporting.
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

    public  class UpdateDomainPrefixesRequest : RALROVO.Service.Shared.SerializationStj.IStjSerializable
    {
        /// <summary>
        /// Keeps its default when the "prefixes" key is absent, and a repeated key overwrites the
        /// earlier value.
        /// </summary>
        public virtual NullableStruct<List<AmDomainPrefixes>> Prefixes
        {
            get;
            set;
        }


        public UpdateDomainPrefixesRequest() : base()
        {
        }

        public virtual string GetAlias()
        {
            return "UpdateDomainPrefixesRequest";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UpdateDomainPrefixesRequest_Def.Properties;
        }

	    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
	    {
	        String element = null;
	        try
	        {
	            if (reader.TokenType != JsonTokenType.StartObject)
	                throw new JsonException("Expected StartObject token but found " + reader.TokenType + ".");
	
	            reader.Read();
	            // Each pass starts on a property name and the case consumes its value. The
	            // trailing reader.Read() then lands on the next name or on EndObject, which ends
	            // the loop.
	            while (reader.TokenType == JsonTokenType.PropertyName)
	            {
	                element = reader.GetString();
	                reader.Read();
	
			switch(element)
	                {
	                    case "prefixes": 
		                    Prefixes = context.DeserializeListOfObjects<AmDomainPrefixes>(ref reader); 
                            break;
	
	                    default:	
		                    // Unknown keys are skipped whole, including nested objects or arrays,
		                    // so extra fields don't stop the read.
		                    reader.Skip();
		                    break;
	                }
	
	                element = null;
	                reader.Read();
	            }
	        }
	        catch (Exception e)
	        {
	            context.RethrowException(e,"UpdateDomainPrefixesRequest", element);
	        }
	    }

	    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
	    {
	        writer.WriteStartObject();
	        // The index is passed as the literal 0.
	        context.SerializeListOfObjectsProperty(writer, "prefixes", 0, Prefixes);
	        writer.WriteEndObject();
	   }
    }
}
