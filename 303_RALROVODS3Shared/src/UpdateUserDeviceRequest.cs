/*
 * Models a request that changes a device bound to a user: both identifiers, an enable flag, a
 * description, an expiry time and a last-activity time. UpdateUserDeviceRequest_Def gives the six
 * JSON names the indices 0 to 5, which Write hands to the write context along with each value.
 * Read sends each known key to a typed reader on the context and skips any other, leaving missing
 * fields at their defaults.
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

    static public class UpdateUserDeviceRequest_Def
    {
	    public const String Name = "UpdateUserDeviceRequest";
        /// <summary>
        /// The index constants follow the emit order in Write, and Properties is built from them.
        /// Read and Write use string literals, not these _JsonName constants, so renaming a key
        /// means changing those literals as well.
        /// </summary>
        public const int UserGuid_Index = 0;
        public const String UserGuid_JsonName = "userGuid";
        public const int DeviceGuid_Index = 1;
        public const String DeviceGuid_JsonName = "deviceGuid";
        public const int Enable_Index = 2;
        public const String Enable_JsonName = "enable";
        public const int Description_Index = 3;
        public const String Description_JsonName = "description";
        public const int ValidTill_Index = 4;
        public const String ValidTill_JsonName = "validTill";
        public const int LastActivity_Index = 5;
        public const String LastActivity_JsonName = "lastActivity";

        // Use the indices of the property names as cookies for lookup

        public static readonly ReadOnlyDictionary<String, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<String, int>() { {"userGuid", UserGuid_Index},{"deviceGuid", DeviceGuid_Index},{"enable", Enable_Index},{"description", Description_Index},{"validTill", ValidTill_Index},{"lastActivity", LastActivity_Index} });
    }

    public  class UpdateUserDeviceRequest : IStjSerializable
    {
        public virtual NullableStruct<Guid> UserGuid
        {
            get;
            set;
        }

        public virtual NullableStruct<Guid> DeviceGuid
        {
            get;
            set;
        }

        public virtual NullableStruct<Boolean> Enable
        {
            get;
            set;
        }

        public virtual NullableStruct<String> Description
        {
            get;
            set;
        }

        /// <summary>
        /// ValidTill wraps DateTime? and is read with the nullable date reader. LastActivity wraps
        /// a plain DateTime and uses the non-nullable one, so the two differ in type even though
        /// both hold times.
        /// </summary>
        public virtual NullableStruct<DateTime?> ValidTill
        {
            get;
            set;
        }

        public virtual NullableStruct<DateTime> LastActivity
        {
            get;
            set;
        }


        public UpdateUserDeviceRequest() : base()
        {
        }

        public virtual string GetAlias()
        {
            return "UpdateUserDeviceRequest";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UpdateUserDeviceRequest_Def.Properties;
        }

	    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
	    {
	        String element = null;
	        try
	        {
	            if (reader.TokenType != JsonTokenType.StartObject)
	                throw new JsonException("Expected StartObject token but found " + reader.TokenType + ".");
	
	            // Steps off StartObject. An empty object {} puts the reader straight on EndObject,
	            // so the loop never runs and every field keeps its default.
	            reader.Read();
	            while (reader.TokenType == JsonTokenType.PropertyName)
	            {
	                element = reader.GetString();
	                reader.Read();
	
			// Example: {"enable":false,"deviceGuid":"…","note":"x"} sets Enable to false, sets
			// DeviceGuid and skips "note". UserGuid, Description, ValidTill and LastActivity are
			// left unset.
			switch(element)
	                {
	                    case "userGuid": 
		                    UserGuid = context.DeserializeScalarGuid(ref reader); 
                            break;
	                    case "deviceGuid": 
		                    DeviceGuid = context.DeserializeScalarGuid(ref reader); 
                            break;
	                    case "enable": 
		                    Enable = context.DeserializeScalarBool(ref reader); 
                            break;
	                    case "description": 
		                    Description = context.DeserializeScalarStringNullable(ref reader); 
                            break;
	                    case "validTill": 
		                    ValidTill = context.DeserializeScalarDateTimeNullable(ref reader); 
                            break;
	                    case "lastActivity": 
		                    LastActivity = context.DeserializeScalarDateTime(ref reader); 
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
	            // Any exception from the typed readers or from Skip reaches the context with the
	            // alias and the key being read at the time.
	            context.RethrowException(e,"UpdateUserDeviceRequest", element);
	        }
	    }

	    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
	    {
	        writer.WriteStartObject();
	        // Fields go out in index order 0 to 5, whatever order they arrived in. Each lambda
	        // writes one scalar through StjScalarRW with the same writer and context.
	        context.SerializeProperty<Guid>(writer, "userGuid", UpdateUserDeviceRequest_Def.UserGuid_Index, UserGuid, v => StjScalarRW.Write(writer, context, v));
	        context.SerializeProperty<Guid>(writer, "deviceGuid", UpdateUserDeviceRequest_Def.DeviceGuid_Index, DeviceGuid, v => StjScalarRW.Write(writer, context, v));
	        context.SerializeProperty<Boolean>(writer, "enable", UpdateUserDeviceRequest_Def.Enable_Index, Enable, v => StjScalarRW.Write(writer, context, v));
	        context.SerializeProperty<String>(writer, "description", UpdateUserDeviceRequest_Def.Description_Index, Description, v => StjScalarRW.Write(writer, context, v));
	        context.SerializeProperty<DateTime?>(writer, "validTill", UpdateUserDeviceRequest_Def.ValidTill_Index, ValidTill, v => StjScalarRW.Write(writer, context, v));
	        context.SerializeProperty<DateTime>(writer, "lastActivity", UpdateUserDeviceRequest_Def.LastActivity_Index, LastActivity, v => StjScalarRW.Write(writer, context, v));
	        writer.WriteEndObject();
	   }
    }
}
