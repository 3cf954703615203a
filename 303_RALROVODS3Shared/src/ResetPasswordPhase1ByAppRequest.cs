/*
 * Moves the five fields of ResetPasswordPhase1ByAppRequest between JSON and the object: DomainGuid
 * and UserGuid as Guids, and UrlBase, MailSubject and MailHtmlBody as strings.
 * ResetPasswordPhase1ByAppRequest_Def fixes each field's JSON name and index. Read uses these to
 * pick a deserializer, and Write passes them to context.SerializeProperty. Read fills only the
 * properties present in the input and ignores unknown names. Read errors surface through
 * context.RethrowException with the type name and the property then being read.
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
        public static class ResetPasswordPhase1ByAppRequest_Def
        {
            public const string Name = "ResetPasswordPhase1ByAppRequest";
            /// <summary>
            /// Indexes run 0 to 4 in declaration order, matching the order in which Write emits the
            /// properties; keep index, JSON name and the Properties entry in step when adding or
            /// renaming a field.
            /// </summary>
            public const int DomainGuid_Index = 0;
            public const string DomainGuid_JsonName = "domainGuid";
            public const int UserGuid_Index = 1;
            public const string UserGuid_JsonName = "userGuid";
            public const int UrlBase_Index = 2;
            public const string UrlBase_JsonName = "urlBase";
            public const int MailSubject_Index = 3;
            public const string MailSubject_JsonName = "mailSubject";
            public const int MailHtmlBody_Index = 4;
            public const string MailHtmlBody_JsonName = "mailHtmlBody";
            public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
                { "domainGuid", DomainGuid_Index },
                { "userGuid", UserGuid_Index },
                { "urlBase", UrlBase_Index },
                { "mailSubject", MailSubject_Index },
                { "mailHtmlBody", MailHtmlBody_Index }
            });
        }

    /// <summary>
    /// Each property starts at its default value and is set by Read only when its JSON name
    /// appears; a property given twice in the input keeps the last value read.
    /// </summary>
    public class ResetPasswordPhase1ByAppRequest : IStjSerializable
    {
        public virtual NullableStruct<Guid> DomainGuid { get; set; }
        public virtual NullableStruct<Guid> UserGuid { get; set; }
        public virtual NullableStruct<String> UrlBase { get; set; }
        public virtual NullableStruct<String> MailSubject { get; set; }
        public virtual NullableStruct<String> MailHtmlBody { get; set; }

        public ResetPasswordPhase1ByAppRequest()
        {
        }


        public virtual String GetAlias()
        {
            return "ResetPasswordPhase1ByAppRequest";
        }

        public virtual ReadOnlyDictionary<String, int> GetDefinition()
        {
            return ResetPasswordPhase1ByAppRequest_Def.Properties;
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
                    currProp = reader.GetString();
                    reader.Read();

                    // Names are matched case-sensitively against the _JsonName constants, so
                    // "DomainGuid" with a capital D falls to default and is skipped, leaving
                    // DomainGuid unset.
                    switch (currProp)
                    {
                        case ResetPasswordPhase1ByAppRequest_Def.DomainGuid_JsonName:
                            this.DomainGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case ResetPasswordPhase1ByAppRequest_Def.UserGuid_JsonName:
                            this.UserGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case ResetPasswordPhase1ByAppRequest_Def.UrlBase_JsonName:
                            // The three string fields use the nullable string reader while the
                            // Guid fields use DeserializeScalarGuid. Changing a field's type means
                            // changing its reader here and the SerializeProperty type argument in
                            // Write.
                            this.UrlBase = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case ResetPasswordPhase1ByAppRequest_Def.MailSubject_JsonName:
                            this.MailSubject = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case ResetPasswordPhase1ByAppRequest_Def.MailHtmlBody_JsonName:
                            this.MailHtmlBody = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                    // Reset so a failure in the Read that follows is reported without a property
                    // name.
                    currProp = null;

                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "ResetPasswordPhase1ByAppRequest", currProp);
            }
        }


        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // Each call gets the field's JSON name, its index and the wrapped value, plus a lambda
            // that writes a bare value with StjScalarRW.Write. The overload picked follows the
            // type argument: Guid here, and String for the three text fields.
            context.SerializeProperty<Guid>(writer, ResetPasswordPhase1ByAppRequest_Def.DomainGuid_JsonName, ResetPasswordPhase1ByAppRequest_Def.DomainGuid_Index, this.DomainGuid, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty<Guid>(writer, ResetPasswordPhase1ByAppRequest_Def.UserGuid_JsonName, ResetPasswordPhase1ByAppRequest_Def.UserGuid_Index, this.UserGuid, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty<String>(writer, ResetPasswordPhase1ByAppRequest_Def.UrlBase_JsonName, ResetPasswordPhase1ByAppRequest_Def.UrlBase_Index, this.UrlBase, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty<String>(writer, ResetPasswordPhase1ByAppRequest_Def.MailSubject_JsonName, ResetPasswordPhase1ByAppRequest_Def.MailSubject_Index, this.MailSubject, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty<String>(writer, ResetPasswordPhase1ByAppRequest_Def.MailHtmlBody_JsonName, ResetPasswordPhase1ByAppRequest_Def.MailHtmlBody_Index, this.MailHtmlBody, (v) => StjScalarRW.Write(writer, context, v));
            writer.WriteEndObject();
        }
    }
}
