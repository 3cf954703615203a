/*
 * Carries one optional guid value to and from JSON. UnblockDomainRequest_Def gives the JSON name
 * "guid", its index 0 and a table mapping that name to that index. Read looks names up against the
 * constant, Write uses the same name and index, and GetDefinition exposes the table. Keeping the
 * constants and the table entry equal keeps both paths consistent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.DS3.Shared
{
    public static class UnblockDomainRequest_Def
    {
        public const string Name = "UnblockDomainRequest";
        
        public const int Guid_Index = 0;
        public const string Guid_JsonName = "guid";
        
        /// <summary>
        /// Read-only wrapper over a dictionary nothing else references, so the table is fixed once
        /// the type is initialized and is shared by all instances.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            { "guid" , 0 }
        });
    }

    public class UnblockDomainRequest: IStjSerializable
    {
        public virtual NullableStruct<Guid> Guid { get; set; }
        public UnblockDomainRequest()
        {
        }

        public virtual string GetAlias()
        {
            return "UnblockDomainRequest";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UnblockDomainRequest_Def.Properties;
        }

        /// <summary>
        /// Starts on the object's StartObject token and finishes on its EndObject. A wrong starting
        /// token throws inside the try, so RethrowException receives it with a null property name.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propertyName = null;

            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");

                reader.Read();

                // Loops once per property. After the value, the reader moves to the next name or
                // to EndObject, which ends the loop.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propertyName = reader.GetString();
                    reader.Read();

                    switch(propertyName)
                    {
                        case UnblockDomainRequest_Def.Guid_JsonName:
                            // The loop relies on this call leaving the reader on the value's last
                            // token so the Read below reaches the next name. A duplicate "guid"
                            // overwrites the earlier one, and an absent one leaves Guid unchanged.
                            Guid = context.DeserializeScalarGuid(ref reader);
                            break;

                        default:
                            reader.Skip();
                            break;
                    }

                    // Cleared first, so an error while advancing is reported without the name of
                    // the property already consumed.
                    propertyName = null;
                    reader.Read();
                }
            }
            catch (Exception exception)
            {
                context.RethrowException(exception, "UnblockDomainRequest", propertyName);
            }   
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // The index passed here must equal the table entry for "guid".
            context.SerializeProperty(writer, UnblockDomainRequest_Def.Guid_JsonName, UnblockDomainRequest_Def.Guid_Index,
                    Guid, (v) => StjScalarRW.Write(writer, context, v));

            writer.WriteEndObject();
        }
    }
}
