/*
 * Serializes a request with no properties as a JSON object. The table is empty, Read ignores every
 * member, and Write outputs {}.
 */
using RALROVO.Service.Shared.SerializationStj;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared
{
    public static class GetAppPermissionListRequest_Def
    {
        public const string Name = "GetAppPermissionListRequest";

        /// <summary>
        /// An empty table, so GetDefinition reports no properties and the wrapper prevents any from
        /// being added.
        /// </summary>
        public readonly static ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(
            new Dictionary<string, int>
            {
            });
    }

    public class GetAppPermissionListRequest : IStjSerializable
    {
        public GetAppPermissionListRequest()
        {
        }
        
        public virtual string GetAlias()
        {
            return $"GetAppPermissionListRequest";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetAppPermissionListRequest_Def.Properties;
        }
                                                                        
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propName = null;
            try {
                // Only an object is accepted. A missing or different start token throws here,
                // before the member loop.
                if (reader.TokenType != JsonTokenType.StartObject) {
                    throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
                }
            
                reader.Read();
            
                // Each pass handles one member: it reads the name, steps to the value and skips
                // it. The loop ends on EndObject.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    reader.Read();
            
                    // Nested objects and arrays are skipped to their matching end, so the
                    // following Read is positioned correctly.
                    reader.Skip();

                    propName = null;
                    //read into next prop name or end of this object

                    reader.Read();
                }
            }
                        
            catch (Exception ex)
            {
                // The type name and the current member name, or null, go to the context together
                // with the exception.
                context.RethrowException(ex, "GetAppPermissionListRequest", propName);
            }
        }
        
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            // Writes only the braces, giving {} whatever the object holds.
            writer.WriteStartObject();
            

            writer.WriteEndObject();
        }
    }
}
