/*
 * Carries one optional guid in JSON form. UndeleteGroupRequest_Def holds the name "guid", index 0
 * and a name-to-index table. Read switches on that name and skips unknown ones, Write uses the
 * same name and index, and GetDefinition returns the table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.DS3.Shared
{
    public static class UndeleteGroupRequest_Def
    {
        public const string Name = "UndeleteGroupRequest";
        
        public const int Guid_Index = 0;
        public const string Guid_JsonName = "guid";
        
        /// <summary>
        /// The wrapped dictionary has no other reference, so this mapping stays fixed and is shared
        /// across all instances.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            { "guid" , 0 }
        });
    }

    public class UndeleteGroupRequest: IStjSerializable
    {
        public virtual NullableStruct<Guid> Guid { get; set; }
        public UndeleteGroupRequest()
        {
        }

        public virtual string GetAlias()
        {
            return "UndeleteGroupRequest";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UndeleteGroupRequest_Def.Properties;
        }

        /// <summary>
        /// Reads the object that begins at the reader's StartObject token and stops on its
        /// EndObject. Any exception inside is handed to RethrowException with the property name in
        /// effect.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propertyName = null;

            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");

                reader.Read();

                // Runs once per property. The Read at the end of each pass lands on either the
                // next name or EndObject.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propertyName = reader.GetString();
                    reader.Read();

                    switch(propertyName)
                    {
                        case UndeleteGroupRequest_Def.Guid_JsonName:
                            // The last "guid" in the object wins. Without one, Guid keeps its
                            // previous value.
                            Guid = context.DeserializeScalarGuid(ref reader);
                            break;

                        default:
                            reader.Skip();
                            break;
                    }

                    // Reset so errors in advancing are not reported under the name just handled.
                    propertyName = null;
                    reader.Read();
                }
            }
            catch (Exception exception)
            {
                context.RethrowException(exception, "UndeleteGroupRequest", propertyName);
            }   
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // Kept in step with Read through the shared name constant and with the table through
            // the index constant.
            context.SerializeProperty(writer, UndeleteGroupRequest_Def.Guid_JsonName, UndeleteGroupRequest_Def.Guid_Index,
                    Guid, (v) => StjScalarRW.Write(writer, context, v));

            writer.WriteEndObject();
        }
    }
}
