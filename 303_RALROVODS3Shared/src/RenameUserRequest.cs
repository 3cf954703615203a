/*
 * Carries a user's Guid and a new login string between JSON and RenameUserRequest. Read consumes
 * one JSON object, matching each property name against the JsonName constants in
 * RenameUserRequest_Def and skipping names it does not know. Write emits the two properties
 * through context.SerializeProperty, passing each one's name and index from the same definition
 * class.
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
        public static class RenameUserRequest_Def
        {
            public const string Name = "RenameUserRequest";
            public const int Guid_Index = 0;
            public const string Guid_JsonName = "guid";
            public const int NewLogin_Index = 1;
            public const string NewLogin_JsonName = "newLogin";
            /// <summary>
            /// Keys must spell the same text as Guid_JsonName and NewLogin_JsonName, since Read
            /// switches on those constants while callers of GetDefinition look names up here; for
            /// example "newLogin" maps to index 1.
            /// </summary>
            public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
                { "guid", Guid_Index },
                { "newLogin", NewLogin_Index }
            });
        }

    public class RenameUserRequest : IStjSerializable
    {
        public virtual NullableStruct<Guid> Guid { get; set; }
        public virtual NullableStruct<String> NewLogin { get; set; }

        public RenameUserRequest()
        {
        }


        public virtual String GetAlias()
        {
            return "RenameUserRequest";
        }

        public virtual ReadOnlyDictionary<String, int> GetDefinition()
        {
            return RenameUserRequest_Def.Properties;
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

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    // currProp is kept until the value is read, so a failure inside
                    // DeserializeScalarGuid or DeserializeScalarStringNullable is reported with
                    // that property's name.
                    currProp = reader.GetString();
                    reader.Read();

                    switch (currProp)
                    {
                        case RenameUserRequest_Def.Guid_JsonName:
                            this.Guid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case RenameUserRequest_Def.NewLogin_JsonName:
                            this.NewLogin = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                    // Cleared before advancing so an error on the following Read is not blamed on
                    // the property just finished.
                    currProp = null;

                    // Each branch must leave the reader on the value's last token; this Read then
                    // moves to the next PropertyName or to EndObject, which ends the loop.
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "RenameUserRequest", currProp);
            }
        }


        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            context.SerializeProperty<Guid>(writer, RenameUserRequest_Def.Guid_JsonName, RenameUserRequest_Def.Guid_Index, this.Guid, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty<String>(writer, RenameUserRequest_Def.NewLogin_JsonName, RenameUserRequest_Def.NewLogin_Index, this.NewLogin, (v) => StjScalarRW.Write(writer, context, v));
            writer.WriteEndObject();
        }
    }
}
