/*
 * Represents the empty reply to a group update. With no fields, Read only checks that a JSON
 * object starts here and skips its contents, and Write always emits an empty object. The empty
 * definition table keeps the shared serializable contract intact.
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

    static public class UpdateGroupResponse_Def
    {
	    public const String Name = "UpdateGroupResponse";

        // Use the indices of the property names as cookies for lookup

        public static readonly ReadOnlyDictionary<String, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<String, int>() { });
    }

    public  class UpdateGroupResponse : IStjSerializable
    {

        public UpdateGroupResponse() : base()
        {
        }

        public virtual string GetAlias()
        {
            return "UpdateGroupResponse";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UpdateGroupResponse_Def.Properties;
        }

	    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
	    {
	        String element = null;
	        try
	        {
	            if (reader.TokenType != JsonTokenType.StartObject)
	                throw new JsonException("Expected StartObject token but found " + reader.TokenType + ".");
	
	            reader.Read();
	            // The loop exits once the reader reaches EndObject; for {} it never runs.
	            while (reader.TokenType == JsonTokenType.PropertyName)
	            {
	                element = reader.GetString();
	                reader.Read();
	
			switch(element)
	                {

	                    default:	
		                    // Every property lands here, so nested values of any depth are skipped
		                    // in one call.
		                    reader.Skip();
		                    break;
	                }
	
	                element = null;
	                reader.Read();
	            }
	        }
	        catch (Exception e)
	        {
	            // element holds the key under which the failure occurred, or null.
	            context.RethrowException(e,"UpdateGroupResponse", element);
	        }
	    }

	    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
	    {
	        writer.WriteStartObject();
	        writer.WriteEndObject();
	   }
    }
}
