/*
 * Reads and writes the body of RenameUserResponse, an object with no fields. Write produces an
 * empty JSON object. Read accepts an object of any shape, skipping each property value whole,
 * since RenameUserResponse_Def.Properties has no entries to match.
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
        public static class RenameUserResponse_Def
        {
            public const string Name = "RenameUserResponse";
            public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
            });
        }

    public class RenameUserResponse : IStjSerializable
    {

        public RenameUserResponse()
        {
        }

        /// <summary>
        /// Returns the literal also held in RenameUserResponse_Def.Name; renaming the type means
        /// changing both.
        /// </summary>
        public virtual String GetAlias()
        {
            return "RenameUserResponse";
        }

        public virtual ReadOnlyDictionary<String, int> GetDefinition()
        {
            return RenameUserResponse_Def.Properties;
        }


        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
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
                            // Skip passes over a nested object or array up to its closing token
                            // and leaves a primitive value where it is, so the Read below moves to
                            // the next property name or the end of the object.
                            reader.Skip();
                            break;
                    }
                    currProp = null;

                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "RenameUserResponse", currProp);
            }
        }


        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            writer.WriteEndObject();
        }
    }
}
