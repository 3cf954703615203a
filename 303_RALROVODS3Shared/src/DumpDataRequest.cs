/*
 * Serializes a request with two optional settings, a dump mode and a compression flag, as a JSON
 * object. The _Def class fixes "mode" at index 0 and "compress" at index 1. Read fills whichever
 * of these appear, in any order, and skips the rest. Write emits mode first and then compress, in
 * index order.
 */
using RALROVO.Service.Shared.SerializationStj;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.DS3.Shared
{
    public static class DumpDataRequest_Def
    {
        public const string Name = "DumpDataRequest";
        
        /// <summary>
        /// Sent with "mode" in Write and must match the 0 stored for "mode" in Properties.
        /// </summary>
        public const int Mode_Index = 0;

        public const string Mode_JsonName = "mode";
        
        /// <summary>
        /// Must match the 1 stored for "compress" in Properties. The two index constants are also
        /// used to order the members that Write emits.
        /// </summary>
        public const int Compress_Index = 1;

        public const string Compress_JsonName = "compress";
        
        /// <summary>
        /// The keys must equal Mode_JsonName and Compress_JsonName, which Read uses as switch
        /// labels.
        /// </summary>
        public readonly static ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(
            new Dictionary<string, int>
            {
                { "mode", 0 },
                { "compress", 1 }
            });
    }

    public class DumpDataRequest : IStjSerializable
    {
        /// <summary>
        /// Read through the context's enum helper and written with WriteEnum, so both directions
        /// use the same encoding for AmDumpMode values.
        /// </summary>
        public virtual NullableStruct<AmDumpMode> Mode { get; set; }
        
        /// <summary>
        /// Keeps its default when "compress" is missing from the incoming JSON.
        /// </summary>
        public virtual NullableStruct<bool> Compress { get; set; }
        
        public DumpDataRequest()
        {
        }
        
        public virtual string GetAlias()
        {
            return $"DumpDataRequest";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return DumpDataRequest_Def.Properties;
        }
                                                                        
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propName = null;
            try {
                if (reader.TokenType != JsonTokenType.StartObject) {
                    throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
                }
            
                reader.Read();
            
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    reader.Read();
            
                    // Member order in the JSON does not matter. For {"compress":true,"mode":...},
                    // Compress is set on the first pass and Mode on the second.
                    switch (propName)
                    {
                        case DumpDataRequest_Def.Mode_JsonName:
                            Mode = context.DeserializeScalarEnum<AmDumpMode>(ref reader);
                            break;
                        case DumpDataRequest_Def.Compress_JsonName:
                            Compress = context.DeserializeScalarBool(ref reader);
                            break;
                        default:
                            // Any member other than the two known ones is stepped over, including
                            // whole nested objects or arrays.
                            reader.Skip();
                            break;
                    }
                
                    propName = null;
                    //read into next prop name or end of this object

                    reader.Read();
                }
            }
                        
            catch (Exception ex)
            {
                // The current member name is passed along, so a bad "mode" value is reported
                // against "mode".
                context.RethrowException(ex, "DumpDataRequest", propName);
            }
        }
        
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            
            // Enum values go through WriteEnum rather than the plain scalar Write used for
            // Compress below.
            context.SerializeProperty(writer, "mode", DumpDataRequest_Def.Mode_Index, Mode, v => StjScalarRW.WriteEnum(writer, context, v));
        
            
            context.SerializeProperty(writer, "compress", DumpDataRequest_Def.Compress_Index, Compress, v => StjScalarRW.Write(writer, context, v));
        
            
            writer.WriteEndObject();
        }
    }
}
