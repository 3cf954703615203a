/*
 * Carries the first-phase administrator data for registering a new enterprise as six string
 * properties, and maps it to and from a JSON object. Read dispatches each known camelCase name to
 * a nullable-string deserializer and skips every other name. Write emits the six values through
 * StjWriteContext, using the indices from AmDomainAdminForRegistrationPhase1_Def.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
namespace RALROVO.DS3.Shared {
    /// <remarks>
    /// contains the phase 1 data for the administrator of a new enterprise<br/><br/>
    /// 'format' is set to read only fields if 'withReadOnlyFields' is set to true<br/><br/>
    /// 'key' is set to identify this object in relations<br/>
    /// </remarks>
    public class AmDomainAdminForRegistrationPhase1 : RALROVO.Service.Shared.SerializationStj.IStjSerializable {
        /// <remarks>
        /// only lower chars a-z, 0-9, ".", "-", and "_", starting with chars, 2^8 chars max.<br/>
        /// </remarks>
        public virtual NullableStruct<string> Login { get;  set; }
        /// <remarks>
        /// first name of an user (1 - 64 chars)<br/>
        /// </remarks>
        public virtual NullableStruct<string> Firstname { get; set; }
        /// <remarks>
        /// surname of an user(1 - 64 chars)<br/>
        /// </remarks>
        public virtual NullableStruct<string> Surname { get; set; }
        /// <remarks>
        /// description of a user(ISO-8859-15, 0-1.024 chars long)<br/>
        /// </remarks>
        public virtual NullableStruct<string> Description { get; set; }
        /// <remarks>
        /// email address of a user<br/>
        /// </remarks>
        public virtual NullableStruct<string> Email { get; set; }
        /// <remarks>
        /// phone number of a user<br/>
        /// </remarks>
        public virtual NullableStruct<string> Phone { get; set; }
        #region Read/Write Enhancements
        /// <summary>
        /// Returns the alias that also labels errors reported from Read.
        /// </summary>
        public virtual string GetAlias() {
            return AmDomainAdminForRegistrationPhase1_Def.Name;
        }
        /// <summary>
        /// Returns the shared name-to-index map, in which for example "email" maps to 4.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition() {
            return AmDomainAdminForRegistrationPhase1_Def.Properties;
        }
        /// <summary>
        /// Expects the reader on StartObject and leaves it on the matching EndObject; absent
        /// properties keep their current values and any unlisted name is skipped.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, RALROVO.Service.Shared.SerializationStj.StjReadContext context) {
            string propertyName = null;
            try {
                if(reader.TokenType!=JsonTokenType.StartObject) {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }
                // For {} this lands on EndObject directly, so nothing is assigned.
                reader.Read();
                while (reader.TokenType==JsonTokenType.PropertyName) {
                    propertyName = reader.GetString();
                    // Moves onto the value token; every field in this type is read as a nullable
                    // string.
                    reader.Read();
                    switch (propertyName) {
                    case "login": Login = context.DeserializeScalarStringNullable(ref reader); break;
                    case "firstname": Firstname = context.DeserializeScalarStringNullable(ref reader); break;
                    case "surname": Surname = context.DeserializeScalarStringNullable(ref reader); break;
                    case "description": Description = context.DeserializeScalarStringNullable(ref reader); break;
                    case "email": Email = context.DeserializeScalarStringNullable(ref reader); break;
                    case "phone": Phone = context.DeserializeScalarStringNullable(ref reader); break;
                    // Skip consumes the whole unknown value, so nested data under an unlisted name
                    // does not disturb the loop.
                    default: reader.Skip(); break;
                    }
                    // Reset so that errors raised between properties carry no stale name.
                    propertyName = null;
                    // Steps from the value's last token to the next property name or to EndObject.
                    reader.Read();
                }
            }
            catch(Exception e) {
                // A wrong start token and a failing value both reach the context with this type's
                // alias and the current property, if any.
                context.RethrowException(e, AmDomainAdminForRegistrationPhase1_Def.Name, propertyName);
            }
        }
        /// <summary>
        /// Writes all six properties in index order 0 to 5 inside one object.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, RALROVO.Service.Shared.SerializationStj.StjWriteContext context) {
            writer.WriteStartObject();
            // Each lambda writes only the raw string; the JSON name and index come from the
            // arguments before it.
            context.SerializeProperty(writer, "login", AmDomainAdminForRegistrationPhase1_Def.Login_Index, Login, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeProperty(writer, "firstname", AmDomainAdminForRegistrationPhase1_Def.Firstname_Index, Firstname, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeProperty(writer, "surname", AmDomainAdminForRegistrationPhase1_Def.Surname_Index, Surname, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeProperty(writer, "description", AmDomainAdminForRegistrationPhase1_Def.Description_Index, Description, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeProperty(writer, "email", AmDomainAdminForRegistrationPhase1_Def.Email_Index, Email, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeProperty(writer, "phone", AmDomainAdminForRegistrationPhase1_Def.Phone_Index, Phone, v => { StjScalarRW.Write(writer, context, v); } );
            writer.WriteEndObject();
        }
        #endregion Read/Write Enhancements
    }
}
