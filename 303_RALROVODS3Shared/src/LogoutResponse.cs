/*
 * Converts a logout response to and from JSON. The response holds two AmUserBase values: the
 * logged-out user and the impersonated user. LogoutResponse_Def stores each field's JSON name and
 * index in one place. Read uses those names to walk an incoming object token by token, and Write
 * emits the fields in index order. Both nested users are read and written through the context, not
 * by this class.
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
    /// <summary>Def aka JsonName lookup for type LogoutResponse</summary>
    public static class LogoutResponse_Def
    {
        public const string Name = "LogoutResponse";
        public const int LoggedOutUser_Index = 0; public const string LoggedOutUser_JsonName = "loggedOutUser";
        public const int ImpersonatedUser_Index = 1; public const string ImpersonatedUser_JsonName = "impersonatedUser";
        /// <summary>
        /// Keys and values repeat the _JsonName and _Index constants above as literals, and
        /// GetDefinition returns this instance, so a new field needs its constants and its entry
        /// here kept in step.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            {"loggedOutUser", 0}
            ,
            {"impersonatedUser", 1}
        });
    }

    public class LogoutResponse
        : IStjSerializable
    {
        public virtual NullableStruct<AmUserBase> LoggedOutUser { get; set; }
        public virtual NullableStruct<AmUserBase> ImpersonatedUser { get; set; }

        #region Constructors
        public LogoutResponse()
        {
        }
        #endregion

        public virtual string GetAlias()
        {
            return "LogoutResponse";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return LogoutResponse_Def.Properties;
        }
        /// <summary>
        /// Expects the reader on StartObject and stops on the first token that is not a property
        /// name, normally EndObject. Names match exactly: "loggedOutUser" fills LoggedOutUser,
        /// while "LoggedOutUser" falls to default and is skipped. A repeated name overwrites the
        /// earlier value, and an absent name leaves its property unchanged.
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
                        case LogoutResponse_Def.LoggedOutUser_JsonName: LoggedOutUser = context.DeserializeObject<AmUserBase>(ref reader); break;
                        case LogoutResponse_Def.ImpersonatedUser_JsonName: ImpersonatedUser = context.DeserializeObject<AmUserBase>(ref reader); break;
                        default: reader.Skip(); break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Passes the exception, the alias and the property being read to the context; the
                // property is null when the failure came from the StartObject check or from
                // stepping between properties.
                context.RethrowException(ex, "LogoutResponse", currentPropertyName);
            }
        }
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            context.SerializeObjectProperty(writer, LogoutResponse_Def.LoggedOutUser_JsonName, LogoutResponse_Def.LoggedOutUser_Index, LoggedOutUser);
            context.SerializeObjectProperty(writer, LogoutResponse_Def.ImpersonatedUser_JsonName, LogoutResponse_Def.ImpersonatedUser_Index, ImpersonatedUser);
            writer.WriteEndObject();
        }
    }
}
