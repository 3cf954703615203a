/*
 * Models a request to change a domain: an identifier, a description, a validity window and a list
 * of limitation entries. UpdateDomainRequest_Def fixes each field's JSON name and numeric index,
 * and Write passes those indices to the write context along with every value. Read walks one JSON
 * object and sends each known key to the matching typed deserializer on the read context, skipping
 * the rest. Fields may therefore arrive in any order, and absent ones keep their defaults.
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

    static public class UpdateDomainRequest_Def
    {
	    public const String Name = "UpdateDomainRequest";
        /// <summary>
        /// Indices run from 0 to 4 in the same order that Write emits the fields, and Properties
        /// maps each JSON name to its index.
        /// </summary>
        public const int Guid_Index = 0;
        public const String Guid_JsonName = "guid";
        public const int Description_Index = 1;
        public const String Description_JsonName = "description";
        public const int ValidFrom_Index = 2;
        public const String ValidFrom_JsonName = "validFrom";
        public const int ValidTo_Index = 3;
        public const String ValidTo_JsonName = "validTo";
        public const int Limitations_Index = 4;
        public const String Limitations_JsonName = "limitations";

        // Use the indices of the property names as cookies for lookup

        public static readonly ReadOnlyDictionary<String, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<String, int>() { {"guid", Guid_Index},{"description", Description_Index},{"validFrom", ValidFrom_Index},{"validTo", ValidTo_Index},{"limitations", Limitations_Index} });
    }

    public  class UpdateDomainRequest : IStjSerializable
    {
        /// <summary>
        /// Each field is wrapped in NullableStruct and keeps its default when its key is missing
        /// from the input. ValidFrom and ValidTo wrap DateTime?, so their inner value can itself be
        /// null.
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

        public virtual NullableStruct<DateTime?> ValidFrom
        {
            get;
            set;
        }

        public virtual NullableStruct<DateTime?> ValidTo
        {
            get;
            set;
        }

        public virtual NullableStruct<List<AmDomainLimitationToSet>> Limitations
        {
            get;
            set;
        }


        public UpdateDomainRequest() : base()
        {
        }

        public virtual string GetAlias()
        {
            return "UpdateDomainRequest";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UpdateDomainRequest_Def.Properties;
        }

	    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
	    {
	        String element = null;
	        try
	        {
	            // Read must be entered with the reader on the object's StartObject token. Any
	            // other position raises a JsonException, which the catch block hands to the
	            // context.
	            if (reader.TokenType != JsonTokenType.StartObject)
	                throw new JsonException("Expected StartObject token but found " + reader.TokenType + ".");
	
	            reader.Read();
	            while (reader.TokenType == JsonTokenType.PropertyName)
	            {
	                element = reader.GetString();
	                reader.Read();
	
			// Example: {"validTo":null,"guid":"…","x":[1]} passes the null to the nullable date
			// reader for ValidTo, sets Guid, and skips the array under "x". Description, ValidFrom
			// and Limitations are left untouched, and a key seen twice keeps its last value.
			switch(element)
	                {
	                    case "guid": 
		                    Guid = context.DeserializeScalarGuid(ref reader); 
                            break;
	                    case "description": 
		                    Description = context.DeserializeScalarStringNullable(ref reader); 
                            break;
	                    case "validFrom": 
		                    ValidFrom = context.DeserializeScalarDateTimeNullable(ref reader); 
                            break;
	                    case "validTo": 
		                    ValidTo = context.DeserializeScalarDateTimeNullable(ref reader); 
                            break;
	                    case "limitations": 
		                    Limitations = context.DeserializeListOfObjects<AmDomainLimitationToSet>(ref reader); 
                            break;
	
	                    default:	
		                    reader.Skip();
		                    break;
	                }
	
	                // Cleared so that an error raised by the following Read is not blamed on the
	                // property just finished.
	                element = null;
	                reader.Read();
	            }
	        }
	        catch (Exception e)
	        {
	            context.RethrowException(e,"UpdateDomainRequest", element);
	        }
	    }

	    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
	    {
	        writer.WriteStartObject();
	        // Fields are written in the fixed order guid, description, validFrom, validTo,
	        // limitations, whatever order they arrived in. Each call receives the field's index
	        // and a lambda that writes the scalar value.
	        context.SerializeProperty<Guid>(writer, "guid", UpdateDomainRequest_Def.Guid_Index, Guid, v => StjScalarRW.Write(writer, context, v));
	        context.SerializeProperty<String>(writer, "description", UpdateDomainRequest_Def.Description_Index, Description, v => StjScalarRW.Write(writer, context, v));
	        context.SerializeProperty<DateTime?>(writer, "validFrom", UpdateDomainRequest_Def.ValidFrom_Index, ValidFrom, v => StjScalarRW.Write(writer, context, v));
	        context.SerializeProperty<DateTime?>(writer, "validTo", UpdateDomainRequest_Def.ValidTo_Index, ValidTo, v => StjScalarRW.Write(writer, context, v));
	        context.SerializeListOfObjectsProperty(writer, "limitations", UpdateDomainRequest_Def.Limitations_Index, Limitations);
	        writer.WriteEndObject();
	   }
    }
}
