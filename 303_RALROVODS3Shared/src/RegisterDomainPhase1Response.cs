/*
 * Carries the single LinkValidTo DateTime of a phase-one registration response between JSON and
 * this class. RegisterDomainPhase1Response_Def gives the field the JSON name "linkValidTo" and
 * index 0. Read looks for that name, and Write emits it.
 */
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared
{
    /// <summary>Def aka JsonName lookup for type RegisterDomainPhase1Response</summary>
    public static class RegisterDomainPhase1Response_Def
    {
        public const string Name = "RegisterDomainPhase1Response";
        public const int LinkValidTo_Index = 0; public const string LinkValidTo_JsonName = "linkValidTo";
        /// <summary>
        /// Has one entry, repeating LinkValidTo_JsonName and LinkValidTo_Index; GetDefinition
        /// returns this instance.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            {"linkValidTo", 0}
        });
    }

    public class RegisterDomainPhase1Response
        : IStjSerializable
    {
        public virtual NullableStruct<DateTime> LinkValidTo { get; set; }

        #region Constructors
        public RegisterDomainPhase1Response()
        {
        }
        #endregion

        public virtual string GetAlias()
        {
            return "RegisterDomainPhase1Response";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return RegisterDomainPhase1Response_Def.Properties;
        }
        /// <summary>
        /// Trace of {"linkValidTo":v,"x":1}: the reader starts on StartObject and steps to
        /// "linkValidTo", then to v, which DeserializeScalarDateTime reads. The next step reaches
        /// "x", whose value 1 is skipped. A final step lands on EndObject and ends the loop.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string? currentPropertyName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    currentPropertyName = reader.GetString()!;
                    reader.Read();
                    switch (currentPropertyName)
                    {
                        case RegisterDomainPhase1Response_Def.LinkValidTo_JsonName: LinkValidTo = context.DeserializeScalarDateTime(ref reader); break;
                        default: reader.Skip(); break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including the JsonException for a non-object start, goes to the
                // context with the alias and the current property name, or null.
                context.RethrowException(ex, "RegisterDomainPhase1Response", currentPropertyName);
            }
        }
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // How the DateTime is formatted is left to StjScalarRW.Write and the context.
            context.SerializeProperty(writer, RegisterDomainPhase1Response_Def.LinkValidTo_JsonName, RegisterDomainPhase1Response_Def.LinkValidTo_Index, LinkValidTo, (v) => { StjScalarRW.Write(writer, context, v);});
            writer.WriteEndObject();
        }
    }
}
