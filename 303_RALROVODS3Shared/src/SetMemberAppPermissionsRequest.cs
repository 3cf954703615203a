/*
 * Carries a list of AmMemberAppPermissionToSet entries as the "permissions" property of a JSON
 * object. Read hands that property's value to context.DeserializeListOfObjects and skips other
 * names. Write passes the list to context.SerializeListOfObjectsProperty with its name and index
 * from SetMemberAppPermissionsRequest_Def.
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
        public static class SetMemberAppPermissionsRequest_Def
        {
            public const string Name = "SetMemberAppPermissionsRequest";
            public const int Permissions_Index = 0;
            public const string Permissions_JsonName = "permissions";
            public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
                { "permissions", Permissions_Index }
            });
        }

    public class SetMemberAppPermissionsRequest : IStjSerializable
    {
        /// <summary>
        /// Holds the whole list in one wrapper. Read assigns whatever DeserializeListOfObjects
        /// returns, replacing any earlier value rather than appending to it.
        /// </summary>
        public virtual NullableStruct<List<AmMemberAppPermissionToSet>> Permissions { get; set; }

        public SetMemberAppPermissionsRequest()
        {
        }


        public virtual String GetAlias()
        {
            return "SetMemberAppPermissionsRequest";
        }

        public virtual ReadOnlyDictionary<String, int> GetDefinition()
        {
            return SetMemberAppPermissionsRequest_Def.Properties;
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

                    switch (currProp)
                    {
                        // The reader stands on the value's first token, normally the array's
                        // StartArray. The list reader has to leave it on the matching end token so
                        // the Read after the switch moves on correctly.
                        case SetMemberAppPermissionsRequest_Def.Permissions_JsonName:
                            this.Permissions = context.DeserializeListOfObjects<AmMemberAppPermissionToSet>(ref reader);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                    currProp = null;

                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // An error inside any permission entry arrives here tagged with "permissions" as
                // the property, since currProp is still set while the list is read.
                context.RethrowException(ex, "SetMemberAppPermissionsRequest", currProp);
            }
        }


        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // Uses the list serializer instead of SerializeProperty with a per-value lambda,
            // naming the element type as its type argument.
            context.SerializeListOfObjectsProperty<AmMemberAppPermissionToSet>(writer, SetMemberAppPermissionsRequest_Def.Permissions_JsonName, SetMemberAppPermissionsRequest_Def.Permissions_Index, this.Permissions);
            writer.WriteEndObject();
        }
    }
}
