/*
 * Converts a request holding one optional Guid to and from a JSON object using the
 * System.Text.Json reader and writer. Read walks the object token by token, fills Guid from a
 * "guid" member and skips any other member, while Write emits that same name. GetAlias and
 * GetDefinition report the type name and the shared property table to callers.
 */
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared
{
    public class DeleteUserPhysicallyRequest : IStjSerializable
    {
        /// <summary>
        /// Keeps its default when the JSON has no "guid" member. If "guid" appears twice, the later
        /// value overwrites the earlier one.
        /// </summary>
        public virtual NullableStruct<System.Guid> Guid { get; set; }
        
        public DeleteUserPhysicallyRequest()
        {
        }
        
        public virtual string GetAlias()
        {
            return $"DeleteUserPhysicallyRequest";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return DeleteUserPhysicallyRequest_Def.Properties;
        }
                                                                        
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            // Holds the member being read so a failure can report it. It is reset to null after
            // each value, so an error between members names no property.
            string propName = null;
            try {
                if (reader.TokenType != JsonTokenType.StartObject) {
                    throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
                }
            
                // Moves to the first property name. For {} it moves straight to EndObject, so the
                // loop never runs.
                reader.Read();
            
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    reader.Read();
            
                    switch (propName)
                    {
                        case "guid":
                            // The loop's closing Read assumes the reader is left on the value's
                            // last token, so the next Read lands on the following name or
                            // EndObject.
                            Guid = context.DeserializeScalarGuid(ref reader);
                            break;
                        default:
                            // Unknown members are ignored. Skip jumps over a nested object or
                            // array to its matching end and leaves a scalar where it is.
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
                context.RethrowException(ex, "DeleteUserPhysicallyRequest", propName);
            }
        }
        
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            
            // The literal 0 is the position of "guid" in the property table. The lambda writes the
            // raw Guid value.
            context.SerializeProperty(writer, "guid", 0, Guid, v => StjScalarRW.Write(writer, context, v));
        
            
            writer.WriteEndObject();
        }
    }
}
