/*
 * Reads and writes an empty response object. The type has no properties, so its table is empty,
 * Read only checks for an object and skips everything inside it, and Write always emits {}.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
    public static class AddMemberToDomainResponse_Def
    {
        public const string Name = "AddMemberToDomainResponse";
        
        /// <summary>
        /// Empty, so GetDefinition reports no properties for this type.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
        {
        });
        
    }
    public class AddMemberToDomainResponse: IStjSerializable
    {
        
        public AddMemberToDomainResponse()
        {
        }
        
        public virtual string GetAlias()
        {
            return AddMemberToDomainResponse_Def.Name;
        }
        
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AddMemberToDomainResponse_Def.Properties;
        }
        
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }
                reader.Read();
                
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    reader.Read();

                    // With no named cases every key reaches default. For example,
                    // {"status":1,"info":{"x":2}} is passed over in two runs of the loop and
                    // leaves the object unchanged.
                    switch (propName)
                    {
                        default:
                        {
                            reader.Skip();
                            break;
                        }
                    }
                    propName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Reports the failing key, or null when the failure came from the opening token or
                // from stepping between properties.
                context.RethrowException(ex, AddMemberToDomainResponse_Def.Name, propName);
            }
        }
        
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
    }
}
