/*
 * Reads and writes SetMemberAppPermissionsResponse, which has no fields, as an empty JSON object.
 * Write emits {} without consulting its context. Read checks for StartObject and then skips
 * whatever properties follow, leaving the reader normally on EndObject.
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
        public static class SetMemberAppPermissionsResponse_Def
        {
            public const string Name = "SetMemberAppPermissionsResponse";
            /// <summary>
            /// No entries: this response defines no JSON names or indexes, so every incoming
            /// property falls to the default branch in Read.
            /// </summary>
            public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
            });
        }

    public class SetMemberAppPermissionsResponse : IStjSerializable
    {

        public SetMemberAppPermissionsResponse()
        {
        }

        public virtual String GetAlias()
        {
            return "SetMemberAppPermissionsResponse";
        }

        public virtual ReadOnlyDictionary<String, int> GetDefinition()
        {
            return SetMemberAppPermissionsResponse_Def.Properties;
        }


        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string currProp = null;
            try
            {
                // The reader is passed by ref and Read works from its current token, so the caller
                // must already have advanced to this object's StartObject.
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
                    // Cleared so that a failure while advancing is reported without a property
                    // name.
                    currProp = null;

                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "SetMemberAppPermissionsResponse", currProp);
            }
        }


        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            writer.WriteEndObject();
        }
    }
}
