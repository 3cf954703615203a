/*
 * Represents a JSON response with no fields: incoming properties are read past and dropped, and
 * output is always an empty object. GetAlias and GetDefinition return fixed values shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.DS3.Shared
{
    public static class UndeleteDomainResponse_Def
    {
        public const string Name = "UndeleteDomainResponse";

        /// <summary>
        /// Left empty because the response has nothing to serialize.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
        });
    }

    public class UndeleteDomainResponse: IStjSerializable
    {
        public UndeleteDomainResponse()
        {
        }

        public virtual string GetAlias()
        {
            return "UndeleteDomainResponse";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UndeleteDomainResponse_Def.Properties;
        }

        /// <summary>
        /// Enters on StartObject and exits on the matching EndObject. For {} the first Read already
        /// yields EndObject and the loop body never runs.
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
                    // Takes the reader to the value, which Skip then passes over if it is an
                    // object or array.
                    reader.Read();

                    // Skip all properties in response
                    reader.Skip();
                    // Prevents a failure in the next Read from naming a property that was already
                    // skipped.
                    propertyName = null;

                    reader.Read();
                }
            }
            catch (Exception exception)
            {
                context.RethrowException(exception, "UndeleteDomainResponse", propertyName);
            }   
        }

        /// <summary>
        /// Produces {} whatever the instance saw on Read.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            writer.WriteEndObject();
        }
    }
}
