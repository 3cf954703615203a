/*
 * Reads and writes the ping request as a JSON object with Utf8JsonReader and Utf8JsonWriter,
 * through the IStjSerializable members. PingInputV3Stj_Def holds the type alias and maps each JSON
 * property name to its index. Read and Write use those constants and hand value conversion and
 * error reporting to the read or write context. ReadyCheck is a NullableStruct, so a request
 * without 'readyCheck' leaves it hollow rather than false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;

#pragma warning disable CA1707 // Identifiers should not contain underscores

namespace RALROVO.Service.Shared.Rest.V3
{
    /******************************************************/
    /******************************************************/
    /*                                                    */
    /*                                                    */
    /*                                                    */
    /*       SEE:    PingInputV3.cs     (source)          */
    /*               PingInputV3Stj.cs  (target)          */
    /*                                                    */
    /*                                                    */
    /*                                                    */
    /******************************************************/
    /******************************************************/


    public static class PingInputV3Stj_Def
    {
        public const string Name = "PingInputV3";

        public const int    ReadyCheck_Index    = 0;

        public const string ReadyCheck_JsonName = "readyCheck";

        /// <summary>
        /// The name-to-index map returned by GetDefinition; Write passes the same index constant to
        /// SerializeProperty.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
                                              {
                                                { ReadyCheck_JsonName, ReadyCheck_Index },
                                              });
    }


    public class PingInputV3Stj : IStjSerializable
    {
        /// <summary>
        /// A default NullableStruct has HasValue false, so this stays absent until Read finds the
        /// property or code assigns it.
        /// </summary>
        public virtual NullableStruct<bool> ReadyCheck  { get; set; }



        // ----------

        public PingInputV3Stj ()
        {
        }



        // ----------

        public virtual string GetAlias()
        {
            return PingInputV3Stj_Def.Name;
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return PingInputV3Stj_Def.Properties;
        }

        public virtual void Read (ref Utf8JsonReader reader, StjReadContext context)
        {
            string? currentPropertyName = null;

            try
            {
                // Read must be called with the reader on the object's opening brace.
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected {nameof(JsonTokenType.StartObject)} token but found {reader.TokenType}.");
                }

                reader.Read(); // next

                // After each value the reader moves on once more, so the loop sees either the next
                // property name or the closing brace, where it stops and leaves the reader on
                // EndObject.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    currentPropertyName = reader.GetString();

                    reader.Read();

                    // Names are compared with ordinal, case-sensitive ==, so a property spelled
                    // 'ReadyCheck' is treated as unknown and skipped.
                    if (currentPropertyName == PingInputV3Stj_Def.ReadyCheck_JsonName)
                    {
                        ReadyCheck = context.DeserializeScalarBool(ref reader);
                    }
                    else
                    {
                        // Skip steps over the whole value of an unknown property, nested objects
                        // or arrays included, so the loop stays on the right token.
                        reader.Skip();
                    }

                    // Cleared so that a failure while moving to the next token is not blamed on
                    // the property just read.
                    currentPropertyName = null;

                    reader.Read(); // next
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the JsonException above, goes to the context together
                // with the type alias and the property being read, if any.
                context.RethrowException(ex, PingInputV3Stj_Def.Name, currentPropertyName);
            }
        }

        public virtual void Write (Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // The name and index come from the same _Def constants as Properties, and the callback
            // writes a value through StjScalarRW when the context calls it.
            context.SerializeProperty(writer, PingInputV3Stj_Def.ReadyCheck_JsonName, PingInputV3Stj_Def.ReadyCheck_Index, ReadyCheck, v => StjScalarRW.Write(writer, context, v));

            writer.WriteEndObject();
        }
    }
}
