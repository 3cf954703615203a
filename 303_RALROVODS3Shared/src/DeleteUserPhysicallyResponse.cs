/*
 * Defines an empty response body. Its property table has no entries, Read accepts any JSON object
 * and discards every member, and Write emits {} on every call.
 */
using RALROVO.Service.Shared.SerializationStj;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared
{
    public static class DeleteUserPhysicallyResponse_Def
    {
        public const string Name = "DeleteUserPhysicallyResponse";

        /// <summary>
        /// This table is empty, so GetDefinition reports no known properties. The
        /// ReadOnlyDictionary wrapper stops callers from adding entries.
        /// </summary>
        public readonly static ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(
            new Dictionary<string, int>
            {
            });
    }

    public class DeleteUserPhysicallyResponse : IStjSerializable
    {
        public DeleteUserPhysicallyResponse()
        {
        }
        
        public virtual string GetAlias()
        {
            return $"DeleteUserPhysicallyResponse";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return DeleteUserPhysicallyResponse_Def.Properties;
        }
                                                                        
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propName = null;
            try {
                // Any other start token, such as null, a number or an array, throws here. The
                // exception goes to the context with a null property name.
                if (reader.TokenType != JsonTokenType.StartObject) {
                    throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
                }
            
                reader.Read();
            
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    reader.Read();
            
                    // No member is known to this type, so each value is skipped whole, including
                    // nested objects or arrays. The next Read then moves to the following name or
                    // to EndObject.
                    reader.Skip();

                    propName = null;
                    //read into next prop name or end of this object

                    reader.Read();
                }
            }
                        
            catch (Exception ex)
            {
                // Receives the type name, plus the member name if the failure happened while that
                // member was being read.
                context.RethrowException(ex, "DeleteUserPhysicallyResponse", propName);
            }
        }
        
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            // Nothing is written between the start and the end, so the output is always the empty
            // object {}.
            writer.WriteStartObject();
            

            writer.WriteEndObject();
        }
    }
}
