/*
 * Reads and writes an object holding one nested password object under the key "password". It is
 * typed on AmPasswordAuthWrite, the counterpart of AmAuthRead, which uses AmPasswordAuthRead under
 * the same key. Read hands that value to context.DeserializeObject and skips everything else, and
 * Write passes it to context.SerializeObjectProperty.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
    public static class AmAuthWrite_Def
    {
        public const string Name = "AmAuthWrite";
        
        public const int Password_Index = 0;
        public const string Password_JsonName = "password";
        
        /// <summary>
        /// One entry: password at index 0.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { AmAuthWrite_Def.Password_JsonName, AmAuthWrite_Def.Password_Index },
        });
        
    }
    public class AmAuthWrite: IStjSerializable
    {
        public virtual NullableStruct<AmPasswordAuthWrite> Password { get; set; }
        
        public AmAuthWrite()
        {
        }
        
        public virtual string GetAlias()
        {
            return AmAuthWrite_Def.Name;
        }
        
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmAuthWrite_Def.Properties;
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

                    switch (propName)
                    {
                        case AmAuthWrite_Def.Password_JsonName:
                        {
                            // The reader sits on the nested object's first token; the call has to
                            // leave it on the closing token so the read below finds the next key.
                            this.Password = context.DeserializeObject<AmPasswordAuthWrite>(ref reader);
                            break;
                        }
                        default:
                        {
                            // Other keys are skipped, so a payload carrying extra fields still
                            // reads.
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
                // Errors are reported with the alias "AmAuthWrite" and the key being read.
                context.RethrowException(ex, AmAuthWrite_Def.Name, propName);
            }
        }
        
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // Emits the nested object under "password" with index 0.
            context.SerializeObjectProperty<AmPasswordAuthWrite>(writer, AmAuthWrite_Def.Password_JsonName, AmAuthWrite_Def.Password_Index, this.Password);
            writer.WriteEndObject();
        }
    }
}
