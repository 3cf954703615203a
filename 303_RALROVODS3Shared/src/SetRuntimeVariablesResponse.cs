/*
 * Represents a JSON response that carries no fields. Its _Def table is empty, Read consumes and
 * drops whatever properties arrive, and Write always produces {}. GetAlias and GetDefinition
 * return fixed values shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.DS3.Shared
{
    public static class SetRuntimeVariablesResponse_Def
    {
        public const string Name = "SetRuntimeVariablesResponse";

        /// <summary>
        /// Empty, which matches Write emitting no properties and Read keeping none.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
        });
    }

    public class SetRuntimeVariablesResponse: IStjSerializable
    {
        public SetRuntimeVariablesResponse()
        {
        }

        public virtual string GetAlias()
        {
            return "SetRuntimeVariablesResponse";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return SetRuntimeVariablesResponse_Def.Properties;
        }

        /// <summary>
        /// Expects the reader on StartObject and leaves it on the matching EndObject. For {"x":1},
        /// the reads go StartObject, then name x, then the number, where Skip does nothing, then
        /// EndObject, and the loop ends.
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
                    // Steps from the name onto its value, so Skip can jump over a nested object or
                    // array as a whole.
                    reader.Read();

                    // Skip all properties in response
                    reader.Skip();
                    // Reset before the next Read so a failure there is not attributed to the
                    // discarded property.
                    propertyName = null;

                    reader.Read();
                }
            }
            catch (Exception exception)
            {
                context.RethrowException(exception, "SetRuntimeVariablesResponse", propertyName);
            }   
        }

        /// <summary>
        /// Always writes {}, regardless of any properties Read discarded.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            writer.WriteEndObject();
        }
    }
}
