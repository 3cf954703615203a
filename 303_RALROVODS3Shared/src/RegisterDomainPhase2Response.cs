/*
 * Represents a phase-two registration response with no fields. Write always produces {}, and Read
 * consumes one object while discarding every property in it.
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
    /// <summary>Def aka JsonName lookup for type RegisterDomainPhase2Response</summary>
    public static class RegisterDomainPhase2Response_Def
    {
        public const string Name = "RegisterDomainPhase2Response";
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
        });
    }

    public class RegisterDomainPhase2Response
        : IStjSerializable
    {
        #region Constructors
        public RegisterDomainPhase2Response()
        {
        }
        #endregion

        public virtual string GetAlias()
        {
            return "RegisterDomainPhase2Response";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return RegisterDomainPhase2Response_Def.Properties;
        }
        /// <summary>
        /// Every name falls to default. For {"a":[1,2]} the reader steps to "a", then to
        /// StartArray, Skip moves to the matching EndArray, and the next step reaches EndObject.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string? currentPropertyName = null;
            try
            {
                // A non-object value such as null or [] throws here, and the exception is passed
                // to the context like any other.
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    currentPropertyName = reader.GetString()!;
                    reader.Read();
                    switch (currentPropertyName)
                    {
                        default: reader.Skip(); break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // The property name reported is the one whose value was being skipped, or null.
                context.RethrowException(ex, "RegisterDomainPhase2Response", currentPropertyName);
            }
        }
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
    }
}
