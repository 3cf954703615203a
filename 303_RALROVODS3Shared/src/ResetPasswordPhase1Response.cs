/*
 * Converts ResetPasswordPhase1Response, whose one field LinkValidTo is a DateTime, to and from
 * JSON under the name "linkValidTo". Read reads that property with
 * context.DeserializeScalarDateTime and skips all others. Write passes the value with its index 0
 * to context.SerializeProperty, so the date's text form is decided by the context and StjScalarRW
 * rather than here.
 */
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.Rest.V3;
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
        public static class ResetPasswordPhase1Response_Def
        {
            public const string Name = "ResetPasswordPhase1Response";
            public const int LinkValidTo_Index = 0;
            public const string LinkValidTo_JsonName = "linkValidTo";
            public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
                { "linkValidTo", LinkValidTo_Index }
            });
        }

    public class ResetPasswordPhase1Response : IStjSerializable
    {
        /// <summary>
        /// Stays at its default unless Read meets "linkValidTo"; an input object without it yields
        /// a response with no date read.
        /// </summary>
        public virtual NullableStruct<DateTime> LinkValidTo { get; set; }

        public ResetPasswordPhase1Response()
        {
        }


        public virtual String GetAlias()
        {
            return "ResetPasswordPhase1Response";
        }

        public virtual ReadOnlyDictionary<String, int> GetDefinition()
        {
            return ResetPasswordPhase1Response_Def.Properties;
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

                // With input {"linkValidTo":...,"extra":{}}, the loop reads the date, skips the
                // extra object, and stops on EndObject after two passes.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    currProp = reader.GetString();
                    reader.Read();

                    switch (currProp)
                    {
                        case ResetPasswordPhase1Response_Def.LinkValidTo_JsonName:
                            this.LinkValidTo = context.DeserializeScalarDateTime(ref reader);
                            break;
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
                // Wraps any failure, including the JsonException for a missing StartObject, with
                // the type name and the property being read, which is null between properties.
                context.RethrowException(ex, "ResetPasswordPhase1Response", currProp);
            }
        }


        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // The lambda receives the DateTime value and so selects the DateTime overload of
            // StjScalarRW.Write.
            context.SerializeProperty<DateTime>(writer, ResetPasswordPhase1Response_Def.LinkValidTo_JsonName, ResetPasswordPhase1Response_Def.LinkValidTo_Index, this.LinkValidTo, (v) => StjScalarRW.Write(writer, context, v));
            writer.WriteEndObject();
        }
    }
}
