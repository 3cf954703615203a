/*
 * Reads and writes the empty response to adding a member to a group. It has no properties, so Read
 * only steps past the keys of one object and Write emits an empty object.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
    public static class AddMemberToGroupResponse_Def
    {
        public const string Name = "AddMemberToGroupResponse";
        
        /// <summary>
        /// Empty, since the type declares no properties, names or indices.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
        {
        });
        
    }
    public class AddMemberToGroupResponse: IStjSerializable
    {
        
        public AddMemberToGroupResponse()
        {
        }
        
        public virtual string GetAlias()
        {
            return AddMemberToGroupResponse_Def.Name;
        }
        
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AddMemberToGroupResponse_Def.Properties;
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
                    // The key is still recorded so that a failure while skipping its value is
                    // reported with that key.
                    propName = reader.GetString();
                    reader.Read();

                    switch (propName)
                    {
                        default:
                        {
                            // Every key reaches this branch, and Skip steps past its value,
                            // including nested objects and arrays.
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
                context.RethrowException(ex, AddMemberToGroupResponse_Def.Name, propName);
            }
        }
        
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            // The output is always {}, whatever JSON was read.
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
    }
}
