/*
 * Serializes ResetCacheRequest, a request with no payload, as an empty JSON object and reads one
 * back. Read ignores incoming properties one by one, so extra fields in the input do not stop
 * parsing. Failures are handed to context.RethrowException tagged with the type name.
 */
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.SerializationStj;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace RALROVO.DS3.Shared
{
        public static class ResetCacheRequest_Def
        {
            public const string Name = "ResetCacheRequest";
            public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
            });
        }

    public class ResetCacheRequest : IStjSerializable
    {

        public ResetCacheRequest()
        {
        }

        public virtual String GetAlias()
        {
            return "ResetCacheRequest";
        }

        public virtual ReadOnlyDictionary<String, int> GetDefinition()
        {
            return ResetCacheRequest_Def.Properties;
        }


        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            // Holds the name of the property being read. With no known properties, it only tells
            // RethrowException which unknown value was being skipped when an error occurred, and
            // it is null otherwise.
            string currProp = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
                }

                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    currProp = reader.GetString();
                    reader.Read();

                    switch (currProp)
                    {
                        default:
                            reader.Skip();
                            break;
                    }
                    currProp = null;

                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "ResetCacheRequest", currProp);
            }
        }


        /// <summary>
        /// Writes just the start and end of an object, giving {} on the wire; context is not used.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            writer.WriteEndObject();
        }
    }
}
