/*
 * Maps a request that has no members onto JSON. Read accepts any object and drops its contents,
 * Write emits {}, and the _Def table is empty.
 */
using RALROVO.Service.Shared.SerializationStj;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared
{
    public static class GetDefaultDomainRequest_Def
    {
        public const string Name = "GetDefaultDomainRequest";

        /// <summary>
        /// Contains no entries, so a lookup of any JSON name against this type's definition finds
        /// nothing.
        /// </summary>
        public readonly static ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(
            new Dictionary<string, int>
            {
            });
    }

    public class GetDefaultDomainRequest : IStjSerializable
    {
        public GetDefaultDomainRequest()
        {
        }
        
        public virtual string GetAlias()
        {
            return $"GetDefaultDomainRequest";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetDefaultDomainRequest_Def.Properties;
        }
                                                                        
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propName = null;
            try {
                // Input that starts with anything but an object, such as a number, fails at this
                // check.
                if (reader.TokenType != JsonTokenType.StartObject) {
                    throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
                }
            
                reader.Read();
            
                // The loop continues while property names keep coming and stops on EndObject,
                // leaving the reader on that token for the caller.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    reader.Read();
            
                    // Every value is skipped in full, so nested content is consumed without being
                    // stored.
                    reader.Skip();

                    propName = null;
                    //read into next prop name or end of this object

                    reader.Read();
                }
            }
                        
            catch (Exception ex)
            {
                // Receives the type name plus the member name current at the time of failure, if
                // any.
                context.RethrowException(ex, "GetDefaultDomainRequest", propName);
            }
        }
        
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            // The output is always {}, because no members are written.
            writer.WriteStartObject();
            

            writer.WriteEndObject();
        }
    }
}
