/*
 * Carries the second-phase administrator data, a login and a nested AmPasswordAuthData object, and
 * maps it to and from JSON. Read matches "login" and "passwordAuthData" and skips other names.
 * Write emits both through StjWriteContext with indices from
 * AmDomainAdminForRegistrationPhase2_Def.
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
    /// contains the phase 2 data for the administrator of a new enterprise<br/><br/>
    /// 'format' is set to read only fields if 'withReadOnlyFields' is set to true<br/><br/>
    /// 'key' is set to identify this object in relations<br/>
    /// </remarks>
    public class AmDomainAdminForRegistrationPhase2 : RALROVO.Service.Shared.SerializationStj.IStjSerializable {
        /// <remarks>
        /// only lower chars a-z, 0-9, ".", "-", and "_", starting with chars, 2^8 chars max.<br/>
        /// </remarks>
        public virtual NullableStruct<string> Login { get; set; }
        /// <summary>
        /// A nested object, read with DeserializeObject and written with SerializeObjectProperty,
        /// unlike the scalar Login.
        /// </summary>
        public virtual NullableStruct<RALROVO.DS3.Shared.AmPasswordAuthData> PasswordAuthData { get; set; }
        #region Read/Write Enhancements
        public virtual string GetAlias() {
            return AmDomainAdminForRegistrationPhase2_Def.Name;
        }
        public virtual ReadOnlyDictionary<string, int> GetDefinition() {
            return AmDomainAdminForRegistrationPhase2_Def.Properties;
        }
        /// <summary>
        /// Starts on StartObject and ends on the matching EndObject; a phase 1 payload read here
        /// keeps only login, since firstname, surname and the rest hit the skip branch.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, RALROVO.Service.Shared.SerializationStj.StjReadContext context) {
            string propertyName = null;
            try {
                if(reader.TokenType!=JsonTokenType.StartObject) {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }
                reader.Read();
                while (reader.TokenType==JsonTokenType.PropertyName) {
                    propertyName = reader.GetString();
                    reader.Read();
                    switch (propertyName) {
                    case "login": Login = context.DeserializeScalarStringNullable(ref reader); break;
                    // The context consumes the nested object and must leave the reader on its
                    // EndObject, so that the following Read reaches the next name.
                    case "passwordAuthData": PasswordAuthData = context.DeserializeObject<AmPasswordAuthData>(ref reader); break;
                    default: reader.Skip(); break;
                    }
                    propertyName = null;
                    reader.Read();
                }
            }
            catch(Exception e) {
                // Errors, including a wrong start token, go to the context with the type alias and
                // the failing property name.
                context.RethrowException(e, AmDomainAdminForRegistrationPhase2_Def.Name, propertyName);
            }
        }
        /// <summary>
        /// Writes login and then passwordAuthData, matching indices 0 and 1.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, RALROVO.Service.Shared.SerializationStj.StjWriteContext context) {
            writer.WriteStartObject();
            context.SerializeProperty(writer, "login", AmDomainAdminForRegistrationPhase2_Def.Login_Index, Login, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeObjectProperty<RALROVO.DS3.Shared.AmPasswordAuthData>(writer, "passwordAuthData", AmDomainAdminForRegistrationPhase2_Def.PasswordAuthData_Index, PasswordAuthData);
            writer.WriteEndObject();
        }
        #endregion Read/Write Enhancements
    }
}
