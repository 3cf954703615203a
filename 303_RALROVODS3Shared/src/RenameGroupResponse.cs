/*
 * Maps an empty JSON object to and from a RenameGroupResponse, which carries no fields. GetAlias
 * and GetDefinition report the type name and an empty property table. Read walks any incoming
 * object and discards every property, and Write emits just {}.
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
        public static class RenameGroupResponse_Def
        {
            public const string Name = "RenameGroupResponse";
            /// <summary>
            /// Empty: no JSON name maps to a property index, so GetDefinition gives callers nothing
            /// to look up.
            /// </summary>
            public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
            });
        }

    public class RenameGroupResponse : IStjSerializable
    {

        public RenameGroupResponse()
        {
        }

        public virtual String GetAlias()
        {
            return "RenameGroupResponse";
        }

        public virtual ReadOnlyDictionary<String, int> GetDefinition()
        {
            return RenameGroupResponse_Def.Properties;
        }


        /// <summary>
        /// Expects the reader on the object's StartObject token and leaves it on the token that
        /// ends the property loop, normally EndObject. A non-object start throws, and that error is
        /// routed through context.RethrowException with no property name.
        /// </summary>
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
                            reader.Skip();
                            break;
                    }
                    currProp = null;

                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "RenameGroupResponse", currProp);
            }
        }


        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            writer.WriteEndObject();
        }
    }
}
