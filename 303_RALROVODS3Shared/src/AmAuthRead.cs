/*
 * Reads and writes an object holding one nested password object under the key "password". It is
 * typed on AmPasswordAuthRead, and AmAuthWrite uses the same key with a different nested type.
 * Read sends that value to context.DeserializeObject and skips any other key, and Write sends it
 * to context.SerializeObjectProperty.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
    public static class AmAuthRead_Def
    {
        public const string Name = "AmAuthRead";
        
        public const int Password_Index = 0;
        public const string Password_JsonName = "password";
        
        /// <summary>
        /// One entry: password at index 0.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { AmAuthRead_Def.Password_JsonName, AmAuthRead_Def.Password_Index },
        });
        
    }
    public class AmAuthRead: IStjSerializable
    {
        public virtual NullableStruct<AmPasswordAuthRead> Password { get; set; }
        
        public AmAuthRead()
        {
        }
        
        public virtual string GetAlias()
        {
            return AmAuthRead_Def.Name;
        }
        
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmAuthRead_Def.Properties;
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
                        case AmAuthRead_Def.Password_JsonName:
                        {
                            // Starts on the nested object's opening token and must end on its
                            // closing token before the loop's next read.
                            this.Password = context.DeserializeObject<AmPasswordAuthRead>(ref reader);
                            break;
                        }
                        default:
                        {
                            // Any key other than "password" is stepped over whole.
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
                // Reports the failure with the alias "AmAuthRead" and the key in progress.
                context.RethrowException(ex, AmAuthRead_Def.Name, propName);
            }
        }
        
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // Writes the nested object under "password" between the outer braces.
            context.SerializeObjectProperty<AmPasswordAuthRead>(writer, AmAuthRead_Def.Password_JsonName, AmAuthRead_Def.Password_Index, this.Password);
            writer.WriteEndObject();
        }
    }
}
