/*
 * Holds a token string and the user it belongs to, and converts both to and from JSON through
 * System.Text.Json's Utf8JsonReader and Utf8JsonWriter, with the shared read and write contexts
 * doing the per-value work. Read walks the object's properties, matches each name against the
 * constants in AmTokenInfo_Def and passes the value to a typed context helper, handing the user
 * over as a nested AmUser object. Write emits the token and then the user, each with its JSON name
 * and index.
 */
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
using System;
using System.Collections.ObjectModel;
using System.Text.Json;


namespace RALROVO.DS3.Shared
{
    public class AmTokenInfo : IStjSerializable
    {
        public virtual NullableStruct<string> Token { get; set; }

        public virtual NullableStruct<AmUser> User { get; set; }

        public AmTokenInfo() { }

        public virtual string GetAlias()
        {
            return "AmTokenInfo";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmTokenInfo_Def.Properties;
        }

        /// <summary>
        /// Expects the reader to be on the object's StartObject token. Properties may arrive in any
        /// order. A repeated name overwrites the earlier value, and a missing name leaves its
        /// property as it was. Any exception goes to context.RethrowException together with the
        /// type name and the property being read.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propname_ = null;

            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));

                // advance past the object start brace
                reader.Read();

                // iterate over all properties in this object.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    // read the property name
                    propname_ = reader.GetString();

                    // advance to the associated value
                    reader.Read();

                    switch (propname_)
                    {
                        case AmTokenInfo_Def.Token_JsonName:
                            Token = context.DeserializeScalarStringNullable(ref reader);
                            break;

                        case AmTokenInfo_Def.User_JsonName:
                            User = context.DeserializeObject<AmUser>(ref reader);
                            break;

                        // Skip leaves the reader on the skipped value's last token, so the Read at
                        // the end of the loop lands on the next property name or on EndObject.
                        default:
                            // We don't know this property. Skip it.
                            reader.Skip();
                            break;
                    }

                    // mark this as consumed
                    propname_ = null;

                    // advance to the next property name
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, AmTokenInfo_Def.Name, propname_);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {


            // begin object
            writer.WriteStartObject();


            context.SerializeProperty<string>(writer, AmTokenInfo_Def.Token_JsonName, AmTokenInfo_Def.Token_Index, Token, v => StjScalarRW.Write(writer, context, v));

            context.SerializeObjectProperty(writer, AmTokenInfo_Def.User_JsonName, AmTokenInfo_Def.User_Index, User);






            // end object
            writer.WriteEndObject();
        }



    }
}
