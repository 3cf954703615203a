/*
 * Carries one optional guid in JSON form. UndeleteDomainRequest_Def supplies the name "guid",
 * index 0 and a table mapping one to the other. Read compares each incoming name to the constant
 * and skips the rest, Write emits the value with the same name and index, and GetDefinition
 * returns the shared table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.DS3.Shared
{
    public static class UndeleteDomainRequest_Def
    {
        public const string Name = "UndeleteDomainRequest";
        
        public const int Guid_Index = 0;
        public const string Guid_JsonName = "guid";
        
        /// <summary>
        /// A read-only view over a dictionary held nowhere else, fixed after type initialization.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            { "guid" , 0 }
        });
    }

    public class UndeleteDomainRequest: IStjSerializable
    {
        public virtual NullableStruct<Guid> Guid { get; set; }
        public UndeleteDomainRequest()
        {
        }

        public virtual string GetAlias()
        {
            return "UndeleteDomainRequest";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UndeleteDomainRequest_Def.Properties;
        }

        /// <summary>
        /// Precondition is a reader on StartObject. Postcondition is the reader on that object's
        /// EndObject. Failures are forwarded to RethrowException together with the property being
        /// read.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propertyName = null;

            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");

                reader.Read();

                // Each iteration handles exactly one name/value pair. The loop stops on EndObject,
                // the only other token valid after a value inside an object.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propertyName = reader.GetString();
                    reader.Read();

                    switch(propertyName)
                    {
                        case UndeleteDomainRequest_Def.Guid_JsonName:
                            // Must leave the reader on the value's last token for the loop's Read
                            // to work. A later duplicate wins, and if the key is missing the
                            // property is left untouched.
                            Guid = context.DeserializeScalarGuid(ref reader);
                            break;

                        default:
                            reader.Skip();
                            break;
                    }

                    // Clearing here means an error from the next Read is reported without this
                    // property's name.
                    propertyName = null;
                    reader.Read();
                }
            }
            catch (Exception exception)
            {
                context.RethrowException(exception, "UndeleteDomainRequest", propertyName);
            }   
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // Name and index come from the same constants Read and the table use.
            context.SerializeProperty(writer, UndeleteDomainRequest_Def.Guid_JsonName, UndeleteDomainRequest_Def.Guid_Index,
                    Guid, (v) => StjScalarRW.Write(writer, context, v));

            writer.WriteEndObject();
        }
    }
}
