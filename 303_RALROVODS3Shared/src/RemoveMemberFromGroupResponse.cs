/*
 * Represents an empty response to removing a member from a group. It has no fields: Write produces
 * {}, and Read walks one object and discards everything in it. RemoveMemberFromGroupResponse_Def
 * has only a Name and an empty Properties dictionary.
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
    /// <summary>Def aka JsonName lookup for type RemoveMemberFromGroupResponse</summary>
    public static class RemoveMemberFromGroupResponse_Def
    {
        public const string Name = "RemoveMemberFromGroupResponse";
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
        });
    }

    public class RemoveMemberFromGroupResponse
        : IStjSerializable
    {
        #region Constructors
        public RemoveMemberFromGroupResponse()
        {
        }
        #endregion

        public virtual string GetAlias()
        {
            return "RemoveMemberFromGroupResponse";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return RemoveMemberFromGroupResponse_Def.Properties;
        }
        /// <summary>
        /// The switch has only a default case, so every name is skipped. For {} the loop never
        /// runs, because the token after StartObject is EndObject.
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
                        default: reader.Skip(); break;
                    }
                    // Cleared before stepping on, so a failure while advancing is reported without
                    // a property name.
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including the JsonException for a non-object start, is passed to
                // the context with the alias.
                context.RethrowException(ex, "RemoveMemberFromGroupResponse", currentPropertyName);
            }
        }
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
    }
}
