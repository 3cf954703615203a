/*
 * Reads and writes ResetPasswordPhase2Request, which pairs a code string with a new password
 * string, as a JSON object with properties "code" and "newPassword". Read dispatches each known
 * property name to context.DeserializeScalarStringNullable and skips the rest. Write emits both
 * fields in index order through context.SerializeProperty. Both directions take names and indexes
 * from ResetPasswordPhase2Request_Def.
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
        public static class ResetPasswordPhase2Request_Def
        {
            public const string Name = "ResetPasswordPhase2Request";
            public const int Code_Index = 0;
            public const string Code_JsonName = "code";
            public const int NewPassword_Index = 1;
            public const string NewPassword_JsonName = "newPassword";
            /// <summary>
            /// Lookup table from JSON name to index for GetDefinition. Its keys are typed out again
            /// as literals and must keep matching Code_JsonName and NewPassword_JsonName.
            /// </summary>
            public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
                { "code", Code_Index },
                { "newPassword", NewPassword_Index }
            });
        }

    public class ResetPasswordPhase2Request : IStjSerializable
    {
        public virtual NullableStruct<String> Code { get; set; }
        public virtual NullableStruct<String> NewPassword { get; set; }

        public ResetPasswordPhase2Request()
        {
        }


        public virtual String GetAlias()
        {
            return "ResetPasswordPhase2Request";
        }

        public virtual ReadOnlyDictionary<String, int> GetDefinition()
        {
            return ResetPasswordPhase2Request_Def.Properties;
        }


        /// <summary>
        /// Exceptions raised while parsing, including those from the two string readers, are caught
        /// below and handed to context.RethrowException with the current property name, so callers
        /// see them in whatever form that method produces.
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

                    // Unknown names go to default and Skip, so a payload like
                    // {"code":"a","hint":1,"newPassword":"b"} still fills both fields and drops
                    // hint.
                    switch (currProp)
                    {
                        case ResetPasswordPhase2Request_Def.Code_JsonName:
                            this.Code = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case ResetPasswordPhase2Request_Def.NewPassword_JsonName:
                            this.NewPassword = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                    currProp = null;

                    // Each reader call must stop on the value's final token so this step lands on
                    // the next name or EndObject.
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "ResetPasswordPhase2Request", currProp);
            }
        }


        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            context.SerializeProperty<String>(writer, ResetPasswordPhase2Request_Def.Code_JsonName, ResetPasswordPhase2Request_Def.Code_Index, this.Code, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty<String>(writer, ResetPasswordPhase2Request_Def.NewPassword_JsonName, ResetPasswordPhase2Request_Def.NewPassword_Index, this.NewPassword, (v) => StjScalarRW.Write(writer, context, v));
            writer.WriteEndObject();
        }
    }
}
