/*
 * Holds a response with a single optional "dump" string and offers a helper that turns that string
 * into text. Read and Write handle "dump" the same way the other message types handle their
 * members. GetDumpAsReadableText base64-decodes the stored value, inflates it with DeflateStream
 * and decodes the result as UTF-8, so it only succeeds when Dump holds base64-encoded raw DEFLATE
 * data.
 */
using RALROVO.Service.Shared.SerializationStj;
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.DS3.Shared
{
    public static class DumpDataResponse_Def
    {
        public const string Name = "DumpDataResponse";
        
        /// <summary>
        /// Must match the 0 stored for "dump" in Properties and is passed by Write along with the
        /// name.
        /// </summary>
        public const int Dump_Index = 0;

        public const string Dump_JsonName = "dump";
        
        public readonly static ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(
            new Dictionary<string, int>
            {
                { "dump", 0 }
            });
    }

    public class DumpDataResponse : IStjSerializable
    {
        /// <summary>
        /// Holds the encoded payload that GetDumpAsReadableText reads. It keeps its default when
        /// "dump" is absent.
        /// </summary>
        public virtual NullableStruct<string> Dump { get; set; }
        
        public DumpDataResponse()
        {
        }
        
        public virtual string GetAlias()
        {
            return $"DumpDataResponse";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return DumpDataResponse_Def.Properties;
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
            
                    switch (propName)
                    {
                        case DumpDataResponse_Def.Dump_JsonName:
                            // Read uses the nullable string helper rather than a plain string
                            // read.
                            Dump = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        default:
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
                context.RethrowException(ex, "DumpDataResponse", propName);
            }
        }
        
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            
            context.SerializeProperty(writer, "dump", DumpDataResponse_Def.Dump_Index, Dump, v => StjScalarRW.Write(writer, context, v));
        
            
            writer.WriteEndObject();
        }
        
        /// <summary>
        /// Decodes in three steps: base64, then DEFLATE, then UTF-8. For example, if the UTF-8
        /// bytes of "abc" are compressed with raw DEFLATE and base64-encoded into Dump, the method
        /// returns "abc".
        /// </summary>
        public string GetDumpAsReadableText()
        {
            // Convert.FromBase64String throws a FormatException when the text is not valid base64,
            // and that exception leaves this method unchanged.
            var buffer = Convert.FromBase64String(Dump.ValueOrDefault);

            var mem = new MemoryStream();
            using (var compressedStream = new MemoryStream(buffer))
            {
                // DeflateStream expects raw DEFLATE data with no zlib or gzip header. Input that
                // carries such a header fails to inflate.
                using (var zipStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                {
                    // Copies every decompressed byte into mem, which grows as needed, so the
                    // output size is not limited by the input size.
                    zipStream.CopyTo(mem);
                }
            }
            
            mem.Position = 0;
            
            // Decodes the whole buffer as UTF-8. Invalid byte sequences become replacement
            // characters instead of raising an error.
            return Encoding.UTF8.GetString(mem.ToArray());
        }
    }
}
