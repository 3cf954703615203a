/*
 * Represents a JSON response object with no fields. Read walks the incoming object and discards
 * every property, and Write always emits an empty object. GetAlias and GetDefinition return a
 * fixed name and the Properties table of SetMemberPermissionsResponse_Def.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.DS3.Shared
{
    public class SetMemberPermissionsResponse: IStjSerializable
    {
        public SetMemberPermissionsResponse()
        {
        }

        public virtual string GetAlias()
        {
            return "SetMemberPermissionsResponse";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return SetMemberPermissionsResponse_Def.Properties;
        }

        /// <summary>
        /// The reader must start on StartObject. Any other token raises a JsonException inside the
        /// try, which is handed to RethrowException with no property name. On success the reader
        /// stops on the object's EndObject.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propertyName = null;

            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");

                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propertyName = reader.GetString();
                    // Moves onto the value. Skip then jumps from an object or array start to its
                    // closing token and leaves a scalar where it is, so the next Read lands on a
                    // property name or EndObject.
                    reader.Read();

                    // Skip all properties in response
                    reader.Skip();
                    propertyName = null;

                    reader.Read();
                }
            }
            catch (Exception exception)
            {
                context.RethrowException(exception, "SetMemberPermissionsResponse", propertyName);
            }   
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            writer.WriteEndObject();
        }
    }
}
