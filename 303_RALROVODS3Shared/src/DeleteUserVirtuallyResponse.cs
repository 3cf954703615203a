/*
 * Describes a response with no members. The _Def table is empty, Read consumes any JSON object
 * while ignoring its contents, and Write outputs {}.
 */
using RALROVO.Service.Shared.SerializationStj;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared
{
    public static class DeleteUserVirtuallyResponse_Def
    {
        public const string Name = "DeleteUserVirtuallyResponse";

        /// <summary>
        /// This table has no entries, so callers that look up names through GetDefinition find none
        /// for this type.
        /// </summary>
        public readonly static ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(
            new Dictionary<string, int>
            {
            });
    }

    public class DeleteUserVirtuallyResponse : IStjSerializable
    {
        public DeleteUserVirtuallyResponse()
        {
        }
        
        public virtual string GetAlias()
        {
            return $"DeleteUserVirtuallyResponse";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return DeleteUserVirtuallyResponse_Def.Properties;
        }
                                                                        
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propName = null;
            try {
                // Only an object is accepted. For example, a JSON null or [] fails here before any
                // member is read.
                if (reader.TokenType != JsonTokenType.StartObject) {
                    throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
                }
            
                reader.Read();
            
                // Each pass reads one name, steps onto its value and skips the value, so
                // arbitrarily nested content is consumed without being stored.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    reader.Read();
            
                    reader.Skip();

                    // The name is cleared so that an error raised by the next Read is not tied to
                    // a member that has already been consumed.
                    propName = null;
                    //read into next prop name or end of this object

                    reader.Read();
                }
            }
                        
            catch (Exception ex)
            {
                context.RethrowException(ex, "DeleteUserVirtuallyResponse", propName);
            }
        }
        
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            // No members are written, so the output is {} whatever state the object is in.
            writer.WriteStartObject();
            

            writer.WriteEndObject();
        }
    }
}
