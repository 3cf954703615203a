/*
 * Defines a request with four fields, each wrapped in NullableStruct: a domain GUID, a domain
 * name, an application string and a returnSystemAccounts flag. Read fills these fields from one
 * JSON object whose opening brace the reader is already on, and skips any names it does not know.
 * Write emits the same four camel-case names with the fixed indexes 0 to 3 through the write
 * context. HasAnySubValue and Reduce let an instance with nothing set collapse to NoValue.
 */
using System;
using System.Text;
using RALROVO.Service.Shared.Rest.V3;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Core.Extensions;

namespace RALROVO.DS3.Shared
{
    public class GetAppPermissionsToDomainRequest 
        : IStjSerializable
        , IReducible<GetAppPermissionsToDomainRequest>
    {
        #region Properties
        public virtual NullableStruct<Guid> DomainGuid { get; set; }

        public virtual NullableStruct<string> DomainName { get; set; }

        public virtual NullableStruct<string> Application { get; set; }

        public virtual NullableStruct<bool> ReturnSystemAccounts { get; set; }
        #endregion

        #region IReducible

        /// <summary>
        /// True as soon as one of the four wrappers reports a sub-value. An instance whose fields
        /// were never set yields false.
        /// </summary>
        public virtual bool HasAnySubValue =>
            DomainGuid.HasAnySubValue ||
            DomainName.HasAnySubValue ||
            Application.HasAnySubValue ||
            ReturnSystemAccounts.HasAnySubValue;

        public virtual NullableStruct<GetAppPermissionsToDomainRequest> Reduce()
        {
            // When nothing is set, the whole request becomes NoValue rather than an empty object.
            // Otherwise a new instance is built from each field's own Reduce result, and this
            // instance's properties are not reassigned.
            return HasAnySubValue
                ? new GetAppPermissionsToDomainRequest
                {
                    DomainGuid = DomainGuid.Reduce(),
                    DomainName = DomainName.Reduce(),
                    Application = Application.Reduce(),
                    ReturnSystemAccounts = ReturnSystemAccounts.Reduce()
                }
                : NullableStruct<GetAppPermissionsToDomainRequest>.NoValue;
        }

        #endregion

        #region IStjSerializable

        public virtual string GetAlias()
        {
            // Returned as a literal that equals the type name.
            return "GetAppPermissionsToDomainRequest";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetAppPermissionsToDomainRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            // Declared outside the try so the catch can report which property was being read when
            // the failure happened.
            string propName = null;
            try
            {
                // Precondition: the caller must position the reader on the object's opening token.
                // Anything else throws here and is routed through the catch below.
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");

                reader.Read();
                // Runs while the current token is a property name. It stops on EndObject and
                // leaves the reader there, on the last token of this value.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    // Steps from the name onto its value, so each case starts on the value's first
                    // token.
                    reader.Read();

                    // Matching is case-sensitive. A name that appears twice overwrites the value
                    // read earlier.
                    switch (propName)
                    {
                        case "domainGuid":
                            DomainGuid = context.DeserializeScalarGuid(ref reader);
                            break;

                        case "domainName":
                            DomainName = context.DeserializeScalarStringNullable(ref reader);
                            break;

                        case "application":
                            Application = context.DeserializeScalarStringNullable(ref reader);
                            break;

                        case "returnSystemAccounts":
                            ReturnSystemAccounts = context.DeserializeScalarBool(ref reader);
                            break;

                        default:
                            // Skips the whole value, including nested objects or arrays, so extra
                            // fields in the input do not fail the read.
                            reader.Skip();
                            break;
                    }

                    // Cleared before moving on, so a failure on the next token is reported without
                    // a property name.
                    propName = null;
                    // Each case leaves the reader on its value's last token. This Read moves to
                    // the next property name or to EndObject.
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Hands the exception, the type alias and the current property name (null between
                // values) to the context.
                context.RethrowException(ex, "GetAppPermissionsToDomainRequest", propName);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            // Each SerializeProperty call gets the JSON name, the field's index and its wrapper.
            // The lambda writes the unwrapped scalar when the context invokes it.
            writer.WriteStartObject();

            context.SerializeProperty(writer, "domainGuid", 0,
                DomainGuid, v => { StjScalarRW.Write(writer, context, v); });

            context.SerializeProperty(writer, "domainName", 1,
                DomainName, v => { StjScalarRW.Write(writer, context, v); });

            context.SerializeProperty(writer, "application", 2,
                Application, v => { StjScalarRW.Write(writer, context, v); });

            context.SerializeProperty(writer, "returnSystemAccounts", 3,
                ReturnSystemAccounts, v => { StjScalarRW.Write(writer, context, v); });

            writer.WriteEndObject();
        }

        #endregion
    }
}
