/*
 * Carries one optional Guid for a JSON request, together with a _Def class that holds its JSON
 * name, its index and a name-to-index table. Read matches incoming names against the _Def
 * constants, and Write passes the same name and index to the write context. Renaming or
 * renumbering the member therefore means editing the constant and the table entry together.
 */
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared
{
    public static class DeleteUserVirtuallyRequest_Def
    {
        public const string Name = "DeleteUserVirtuallyRequest";
        
        /// <summary>
        /// Must equal the number stored for "guid" in Properties, because Write sends this index
        /// while GetDefinition exposes the table.
        /// </summary>
        public const int Guid_Index = 0;

        /// <summary>
        /// This is declared const so Read can use it as a switch case label.
        /// </summary>
        public const string Guid_JsonName = "guid";
        
        /// <summary>
        /// Maps each JSON name to its index. The key here repeats Guid_JsonName as a literal and
        /// must stay equal to it.
        /// </summary>
        public readonly static ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(
            new Dictionary<string, int>
            {
                { "guid", 0 }
            });
    }

    public class DeleteUserVirtuallyRequest : IStjSerializable
    {
        /// <summary>
        /// Left at its default when "guid" is absent. A repeated "guid" member keeps the last value
        /// read.
        /// </summary>
        public virtual NullableStruct<System.Guid> Guid { get; set; }
        
        public DeleteUserVirtuallyRequest()
        {
        }
        
        public virtual string GetAlias()
        {
            return $"DeleteUserVirtuallyRequest";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return DeleteUserVirtuallyRequest_Def.Properties;
        }
                                                                        
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propName = null;
            try {
                if (reader.TokenType != JsonTokenType.StartObject) {
                    throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
                }
            
                reader.Read();
            
                // The loop runs while the reader sits on a property name. After each value, the
                // closing Read moves to the next name or to this object's EndObject, where the
                // loop stops with the reader left on that token.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    reader.Read();
            
                    switch (propName)
                    {
                        case DeleteUserVirtuallyRequest_Def.Guid_JsonName:
                            Guid = context.DeserializeScalarGuid(ref reader);
                            break;
                        default:
                            // Members with any other name, including a differently cased "Guid",
                            // are skipped, because the switch compares names exactly.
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
                // Gets the type name and the member being read when the failure happened. The
                // member is null if the failure came from the StartObject check.
                context.RethrowException(ex, "DeleteUserVirtuallyRequest", propName);
            }
        }
        
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            
            // The literal name here equals Guid_JsonName, so the written member is the one Read
            // looks for.
            context.SerializeProperty(writer, "guid", DeleteUserVirtuallyRequest_Def.Guid_Index, Guid, v => StjScalarRW.Write(writer, context, v));
        
            
            writer.WriteEndObject();
        }
    }
}
