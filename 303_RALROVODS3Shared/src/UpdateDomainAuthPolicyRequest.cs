/*
 * Carries an optional guid and an optional nested authPolicy object to and from JSON.
 * UpdateDomainAuthPolicyRequest_Def assigns each a JSON name and index (guid 0, authPolicy 1) and
 * a table mapping names to indexes. Read dispatches on the names, parsing guid as a scalar and
 * authPolicy through DeserializeObject. Write emits them in fixed order, guid first, through the
 * context, and GetDefinition exposes the table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.DS3.Shared
{
    public static class UpdateDomainAuthPolicyRequest_Def
    {
        public const string Name = "UpdateDomainAuthPolicyRequest";
        
        public const int Guid_Index = 0;
        public const string Guid_JsonName = "guid";
        
        public const int AuthPolicy_Index = 1;
        public const string AuthPolicy_JsonName = "authPolicy";
        
        /// <summary>
        /// The indexes here must match the _Index constants used by Write. The inner dictionary has
        /// no other reference, so the table cannot change.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            { "guid" , 0 },
            { "authPolicy" , 1 }
        });
    }

    public class UpdateDomainAuthPolicyRequest: IStjSerializable
    {
        public virtual NullableStruct<Guid> Guid { get; set; }

        public virtual NullableStruct<AmAuthPolicy> AuthPolicy { get; set; }
        public UpdateDomainAuthPolicyRequest()
        {
        }

        public virtual string GetAlias()
        {
            return "UpdateDomainAuthPolicyRequest";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UpdateDomainAuthPolicyRequest_Def.Properties;
        }

        /// <summary>
        /// Begins on StartObject and ends on the matching EndObject. Properties may arrive in any
        /// order, since dispatch is by name, and unknown ones are skipped.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propertyName = null;

            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");

                reader.Read();

                // Each branch must leave the reader on the last token of its value, for authPolicy
                // the nested object's EndObject, so the Read at the bottom moves to the next name
                // or to the outer EndObject.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propertyName = reader.GetString();
                    reader.Read();

                    switch(propertyName)
                    {
                        case UpdateDomainAuthPolicyRequest_Def.Guid_JsonName:
                            // A duplicate "guid" overwrites the earlier value. A missing one
                            // leaves Guid unchanged.
                            Guid = context.DeserializeScalarGuid(ref reader);
                            break;

                        case UpdateDomainAuthPolicyRequest_Def.AuthPolicy_JsonName:
                            // Parsing of the nested object is delegated to the context. If it
                            // throws, propertyName is still "authPolicy" and is passed to
                            // RethrowException.
                            AuthPolicy = context.DeserializeObject<AmAuthPolicy>(ref reader);
                            break;

                        default:
                            reader.Skip();
                            break;
                    }

                    // Reset before advancing so errors after a finished value are not tied to it.
                    propertyName = null;
                    reader.Read();
                }
            }
            catch (Exception exception)
            {
                context.RethrowException(exception, "UpdateDomainAuthPolicyRequest", propertyName);
            }   
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // Written before authPolicy, so output order is fixed regardless of input order.
            context.SerializeProperty(writer, UpdateDomainAuthPolicyRequest_Def.Guid_JsonName, UpdateDomainAuthPolicyRequest_Def.Guid_Index,
                    Guid, (v) => StjScalarRW.Write(writer, context, v));

            // The nested object goes through SerializeObjectProperty instead of a scalar writer
            // callback.
            context.SerializeObjectProperty<AmAuthPolicy>(writer, UpdateDomainAuthPolicyRequest_Def.AuthPolicy_JsonName, UpdateDomainAuthPolicyRequest_Def.AuthPolicy_Index, AuthPolicy);

            writer.WriteEndObject();
        }
    }
}
