/*
 * Maps one optional guid between an object and JSON. UnblockUserRequest_Def fixes its JSON name,
 * index and name-to-index table. Read dispatches on the name constant and skips anything else,
 * Write emits the value under that name and index, and GetDefinition returns the table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.DS3.Shared
{
    public static class UnblockUserRequest_Def
    {
        public const string Name = "UnblockUserRequest";
        
        public const int Guid_Index = 0;
        public const string Guid_JsonName = "guid";
        
        /// <summary>
        /// Built once, with its inner dictionary reachable only through this read-only wrapper, so
        /// callers cannot alter it.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            { "guid" , 0 }
        });
    }

    public class UnblockUserRequest: IStjSerializable
    {
        public virtual NullableStruct<Guid> Guid { get; set; }
        public UnblockUserRequest()
        {
        }

        public virtual string GetAlias()
        {
            return "UnblockUserRequest";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UnblockUserRequest_Def.Properties;
        }

        /// <summary>
        /// Reads an object starting at StartObject and leaves the reader on its EndObject. Errors
        /// anywhere in the body, including the start-token check, go to RethrowException with the
        /// current property name.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propertyName = null;

            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");

                reader.Read();

                // For {"guid":…,"x":{"y":1}}, the first pass reads guid and the second skips the
                // whole nested object. The final Read then reaches EndObject.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propertyName = reader.GetString();
                    reader.Read();

                    switch(propertyName)
                    {
                        case UnblockUserRequest_Def.Guid_JsonName:
                            // Assigning again on a repeated "guid" keeps the last value. When
                            // "guid" never appears, Guid keeps whatever it held before.
                            Guid = context.DeserializeScalarGuid(ref reader);
                            break;

                        default:
                            reader.Skip();
                            break;
                    }

                    // Nulled before advancing so a failure on the next token is not charged to
                    // this property.
                    propertyName = null;
                    reader.Read();
                }
            }
            catch (Exception exception)
            {
                context.RethrowException(exception, "UnblockUserRequest", propertyName);
            }   
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // Uses the same name and index constants that Read and the table use.
            context.SerializeProperty(writer, UnblockUserRequest_Def.Guid_JsonName, UnblockUserRequest_Def.Guid_Index,
                    Guid, (v) => StjScalarRW.Write(writer, context, v));

            writer.WriteEndObject();
        }
    }
}
