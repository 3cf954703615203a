/*
 * Reads and writes the ping response as a JSON object through the IStjSerializable members.
 * PingOutputV3Stj_Def fixes the alias and the name and index of each of the four properties. Read
 * matches incoming names against those constants, and Write emits them in index order. Each
 * property is a NullableStruct over a nullable type, which keeps three states apart: never set,
 * set to null and set to a value. Value conversion and error wrapping are left to the read and
 * write contexts.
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
    /*       SEE:    PingOutputV3.cs     (source)         */
    /*               PingOutputV3Stj.cs  (target)         */
    /*                                                    */
    /*                                                    */
    /*                                                    */
    /******************************************************/
    /******************************************************/


    public static class PingOutputV3Stj_Def
    {
        public const string Name = "PingOutputV3";

        /// <summary>
        /// Each index is used both in Properties and in the matching SerializeProperty call in
        /// Write.
        /// </summary>
        public const int    CurrentTimeUTC_Index    = 0;

        public const string CurrentTimeUTC_JsonName = "currentTimeUTC";

        public const int    IsReady_Index           = 1;

        public const string IsReady_JsonName        = "isReady";

        public const int    Version_Index           = 2;

        public const string Version_JsonName        = "version";

        public const int    Message_Index           = 3;

        public const string Message_JsonName        = "message";


        /// <summary>
        /// Built from the same constants that Read and Write use, so changing a JSON name constant
        /// changes all three together.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
                                              {
                                                { CurrentTimeUTC_JsonName, CurrentTimeUTC_Index },
                                                { IsReady_JsonName       , IsReady_Index        },
                                                { Version_JsonName       , Version_Index        },
                                                { Message_JsonName       , Message_Index        },
                                              });
    }


    public class PingOutputV3Stj : IStjSerializable
    {
        /// <summary>
        /// A default NullableStruct is hollow, so a response without 'currentTimeUTC' leaves this
        /// with HasValue false.
        /// </summary>
        public virtual NullableStruct<DateTime?>  CurrentTimeUTC  { get; set; }

        public virtual NullableStruct<bool?>      IsReady         { get; set; }

        public virtual NullableStruct<string?>    Version         { get; set; }

        public virtual NullableStruct<string?>    Message         { get; set; }



        // ----------

        public PingOutputV3Stj ()
        {
        }



        // ----------

        public virtual string GetAlias()
        {
            return PingOutputV3Stj_Def.Name;
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return PingOutputV3Stj_Def.Properties;
        }

        public virtual void Read (ref Utf8JsonReader reader, StjReadContext context)
        {
            string? currentPropertyName = null;

            try
            {
                // The reader must start on the object's opening brace; any other token raises a
                // JsonException that the catch below hands to the context.
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected {nameof(JsonTokenType.StartObject)} token but found {reader.TokenType}.");
                }

                reader.Read(); // next

                // Each pass reads one name and its value, then moves on to the next name or to the
                // closing brace, where the loop ends with the reader on EndObject.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    currentPropertyName = reader.GetString();

                    reader.Read();


                    // The comparison is ordinal and case-sensitive, so a JSON property spelled
                    // 'CurrentTimeUTC' would not match and would be skipped.
                    if (currentPropertyName == PingOutputV3Stj_Def.CurrentTimeUTC_JsonName)
                    {
                        CurrentTimeUTC = context.DeserializeScalarDateTimeNullable(ref reader);
                    }
                    else if (currentPropertyName == PingOutputV3Stj_Def.IsReady_JsonName)
                    {
                        IsReady = context.DeserializeScalarBoolNullable(ref reader);
                    }
                    else if (currentPropertyName == PingOutputV3Stj_Def.Version_JsonName)
                    {
                        // Version and Message are both read with the nullable string reader of the
                        // context.
                        Version = context.DeserializeScalarStringNullable(ref reader);
                    }
                    else if (currentPropertyName == PingOutputV3Stj_Def.Message_JsonName)
                    {
                        Message = context.DeserializeScalarStringNullable(ref reader);
                    }
                    else
                    {
                        // Unknown properties are stepped over as a whole, nested content included.
                        reader.Skip();
                    }

                    // Cleared before moving on, so an error on the next token is reported without
                    // a property name.
                    currentPropertyName = null;

                    reader.Read(); // next
                }
            }
            catch (Exception ex)
            {
                // The context rethrows with the alias and, when known, the property being read.
                context.RethrowException(ex, PingOutputV3Stj_Def.Name, currentPropertyName);
            }
        }

        public virtual void Write (Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // Properties are written in index order 0 to 3. Each call passes the name, the index,
            // the wrapped value and a callback that writes a value with StjScalarRW.
            context.SerializeProperty(writer, PingOutputV3Stj_Def.CurrentTimeUTC_JsonName, PingOutputV3Stj_Def.CurrentTimeUTC_Index, CurrentTimeUTC , v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, PingOutputV3Stj_Def.IsReady_JsonName       , PingOutputV3Stj_Def.IsReady_Index       , IsReady        , v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, PingOutputV3Stj_Def.Version_JsonName       , PingOutputV3Stj_Def.Version_Index       , Version        , v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, PingOutputV3Stj_Def.Message_JsonName       , PingOutputV3Stj_Def.Message_Index       , Message        , v => StjScalarRW.Write(writer, context, v));

            writer.WriteEndObject();
        }
    }
}
