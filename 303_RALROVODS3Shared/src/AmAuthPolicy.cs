/*
 * Reads and writes an authentication policy holding one nested password policy object. Read passes
 * the value under "passwordPolicy" to context.DeserializeObject, and Write passes it to
 * context.SerializeObjectProperty; both calls are typed on AmPasswordAuthPolicy. Any other key is
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
    public static class AmAuthPolicy_Def
    {
        public const string Name = "AmAuthPolicy";
        
        public const int PasswordPolicy_Index = 0;
        public const string PasswordPolicy_JsonName = "passwordPolicy";
        
        /// <summary>
        /// Single entry: passwordPolicy at index 0.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { AmAuthPolicy_Def.PasswordPolicy_JsonName, AmAuthPolicy_Def.PasswordPolicy_Index },
        });
        
    }
    public class AmAuthPolicy: IStjSerializable
    {
        public virtual NullableStruct<AmPasswordAuthPolicy> PasswordPolicy { get; set; }
        
        public AmAuthPolicy()
        {
        }
        
        public virtual string GetAlias()
        {
            return AmAuthPolicy_Def.Name;
        }
        
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmAuthPolicy_Def.Properties;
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
                        case AmAuthPolicy_Def.PasswordPolicy_JsonName:
                        {
                            // The reader is on the nested object's first token here; the call must
                            // leave it on that object's last token so the read below reaches the
                            // next key.
                            this.PasswordPolicy = context.DeserializeObject<AmPasswordAuthPolicy>(ref reader);
                            break;
                        }
                        default:
                        {
                            // Unknown keys, including misspelled or differently cased
                            // "passwordPolicy", are skipped and leave PasswordPolicy unchanged.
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
                // An error raised while reading the nested policy is reported with the key
                // "passwordPolicy".
                context.RethrowException(ex, AmAuthPolicy_Def.Name, propName);
            }
        }
        
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // Passes the nested object with its JSON name and index 0 to the write context.
            context.SerializeObjectProperty<AmPasswordAuthPolicy>(writer, AmAuthPolicy_Def.PasswordPolicy_JsonName, AmAuthPolicy_Def.PasswordPolicy_Index, this.PasswordPolicy);
            writer.WriteEndObject();
        }
    }
}
