/*
 * Serializes SetMemberPermissionsRequest, whose single field is a list of AmMemberPermissionToSet,
 * under the JSON name "permissions". Read sends that value to context.DeserializeListOfObjects and
 * skips other names. Write sends the list to context.SerializeListOfObjectsProperty with index 0.
 * SetMemberPermissionsRequest_Def supplies both the name and the index.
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
        public static class SetMemberPermissionsRequest_Def
        {
            public const string Name = "SetMemberPermissionsRequest";
            public const int Permissions_Index = 0;
            public const string Permissions_JsonName = "permissions";
            public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
                { "permissions", Permissions_Index }
            });
        }

    public class SetMemberPermissionsRequest : IStjSerializable
    {
        /// <summary>
        /// Left at its default when the input has no "permissions" property; a repeated property
        /// overwrites the earlier list.
        /// </summary>
        public virtual NullableStruct<List<AmMemberPermissionToSet>> Permissions { get; set; }

        public SetMemberPermissionsRequest()
        {
        }


        public virtual String GetAlias()
        {
            return "SetMemberPermissionsRequest";
        }

        public virtual ReadOnlyDictionary<String, int> GetDefinition()
        {
            return SetMemberPermissionsRequest_Def.Properties;
        }


        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string currProp = null;
            try
            {
                // An input that is not an object, such as a bare array, throws here, and the error
                // is passed to RethrowException with a null property name.
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
                }

                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    currProp = reader.GetString();
                    reader.Read();

                    switch (currProp)
                    {
                        case SetMemberPermissionsRequest_Def.Permissions_JsonName:
                            // Uses the same element type argument, AmMemberPermissionToSet, as the
                            // Write call below; changing the list type means changing both.
                            this.Permissions = context.DeserializeListOfObjects<AmMemberPermissionToSet>(ref reader);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                    currProp = null;

                    // Steps past the list's closing token to the next property name or to
                    // EndObject.
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "SetMemberPermissionsRequest", currProp);
            }
        }


        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // Receives the wrapped list directly; no per-value lambda is supplied as it is for
            // scalar fields.
            context.SerializeListOfObjectsProperty<AmMemberPermissionToSet>(writer, SetMemberPermissionsRequest_Def.Permissions_JsonName, SetMemberPermissionsRequest_Def.Permissions_Index, this.Permissions);
            writer.WriteEndObject();
        }
    }
}
