/*
 * Represents a JSON response with no fields. Read consumes and discards the whole object, Write
 * emits {}, and the _Def table is empty to match.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.DS3.Shared
{
    public static class UpdateDomainAuthPolicyResponse_Def
    {
        public const string Name = "UpdateDomainAuthPolicyResponse";

        /// <summary>
        /// No entries, because the response has no serialized properties.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
        });
    }

    public class UpdateDomainAuthPolicyResponse: IStjSerializable
    {
        public UpdateDomainAuthPolicyResponse()
        {
        }

        public virtual string GetAlias()
        {
            return "UpdateDomainAuthPolicyResponse";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UpdateDomainAuthPolicyResponse_Def.Properties;
        }

        /// <summary>
        /// Needs StartObject first and leaves the reader on the matching EndObject. Exceptions,
        /// including the start-token check, are forwarded to RethrowException.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propertyName = null;

            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");

                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propertyName = reader.GetString();
                    // Moves onto the value so the following Skip can pass over a nested object or
                    // array.
                    reader.Read();

                    // Skip all properties in response
                    reader.Skip();
                    // Cleared so a failure in the next Read is not reported under the skipped
                    // name.
                    propertyName = null;

                    reader.Read();
                }
            }
            catch (Exception exception)
            {
                context.RethrowException(exception, "UpdateDomainAuthPolicyResponse", propertyName);
            }   
        }

        /// <summary>
        /// Always emits {}.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            writer.WriteEndObject();
        }
    }
}
