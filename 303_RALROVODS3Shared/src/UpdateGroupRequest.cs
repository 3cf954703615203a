/*
 * Models a request to change a group, carrying its identifier and a description.
 * UpdateGroupRequest_Def gives "guid" index 0 and "description" index 1, and Write passes these
 * with each value to the write context. Read fills whichever of the two keys appear, in any order,
 * and skips every other key.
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

    static public class UpdateGroupRequest_Def
    {
	    public const String Name = "UpdateGroupRequest";
        public const int Guid_Index = 0;
        public const String Guid_JsonName = "guid";
        public const int Description_Index = 1;
        public const String Description_JsonName = "description";

        // Use the indices of the property names as cookies for lookup

        public static readonly ReadOnlyDictionary<String, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<String, int>() { {"guid", Guid_Index},{"description", Description_Index} });
    }

    public  class UpdateGroupRequest : IStjSerializable
    {
        /// <summary>
        /// Both fields stay at their NullableStruct default when absent from the input. Guid is
        /// read with the plain Guid reader and Description with the nullable string reader.
        /// </summary>
        public virtual NullableStruct<Guid> Guid
        {
            get;
            set;
        }

        public virtual NullableStruct<String> Description
        {
            get;
            set;
        }


        public UpdateGroupRequest() : base()
        {
        }

        public virtual string GetAlias()
        {
            return "UpdateGroupRequest";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UpdateGroupRequest_Def.Properties;
        }

	    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
	    {
	        String element = null;
	        try
	        {
	            if (reader.TokenType != JsonTokenType.StartObject)
	                throw new JsonException("Expected StartObject token but found " + reader.TokenType + ".");
	
	            reader.Read();
	            // For {"description":"ops","guid":"…"} the loop runs twice, reading description
	            // first and then guid. The EndObject token after the second value stops it.
	            while (reader.TokenType == JsonTokenType.PropertyName)
	            {
	                element = reader.GetString();
	                reader.Read();
	
			switch(element)
	                {
	                    case "guid": 
		                    Guid = context.DeserializeScalarGuid(ref reader); 
                            break;
	                    case "description": 
		                    Description = context.DeserializeScalarStringNullable(ref reader); 
                            break;
	
	                    default:	
		                    // Unrecognised keys are dropped together with their whole value, so a
		                    // newer sender's extra fields are ignored.
		                    reader.Skip();
		                    break;
	                }
	
	                element = null;
	                reader.Read();
	            }
	        }
	        catch (Exception e)
	        {
	            // The alias string and the current key tell the context where in the object
	            // reading failed.
	            context.RethrowException(e,"UpdateGroupRequest", element);
	        }
	    }

	    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
	    {
	        writer.WriteStartObject();
	        // The order is guid then description, matching indices 0 and 1.
	        context.SerializeProperty<Guid>(writer, "guid", UpdateGroupRequest_Def.Guid_Index, Guid, v => StjScalarRW.Write(writer, context, v));
	        context.SerializeProperty<String>(writer, "description", UpdateGroupRequest_Def.Description_Index, Description, v => StjScalarRW.Write(writer, context, v));
	        writer.WriteEndObject();
	   }
    }
}
