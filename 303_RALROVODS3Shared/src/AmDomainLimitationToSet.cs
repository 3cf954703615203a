/*
 * Carries a limitation name and limit value and converts them to and from JSON. Read matches
 * "name" and "limitValue" and skips anything else. A full limitation object with type and used or
 * free values can therefore be read here and keeps only those two fields. Write emits both fields
 * with indices from AmDomainLimitationToSet_Def.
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
    /// defines a domain specific limitation<br/><br/>
    /// 'format' is set to read only fields if 'withReadOnlyFields' is set to true<br/>
    /// 'key' is set to identify this object in relations<br/>
    /// </remarks>
    public class AmDomainLimitationToSet : RALROVO.Service.Shared.SerializationStj.IStjSerializable {
        /// <remarks>
        /// 'key' is set to identify this object in relations<br/>
        /// </remarks>
        public virtual NullableStruct<string> Name { get; set; }
        /// <remarks>
        /// 'key' is set to identify this object in relations<br/>
        /// </remarks>
        public virtual NullableStruct<int> LimitValue { get; set; }
        #region Read/Write Enhancements
        /// <summary>
        /// Returns the alias used when Read reports errors.
        /// </summary>
        public virtual string GetAlias() {
            return AmDomainLimitationToSet_Def.Name;
        }
        public virtual ReadOnlyDictionary<string, int> GetDefinition() {
            return AmDomainLimitationToSet_Def.Properties;
        }
        /// <summary>
        /// Starts on StartObject and ends on the matching EndObject; properties absent from the
        /// JSON keep their current values.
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
                    case "name": Name = context.DeserializeScalarStringNullable(ref reader); break;
                    // LimitValue is a non-nullable int read with DeserializeScalarInt32, while
                    // Name is a nullable string.
                    case "limitValue": LimitValue = context.DeserializeScalarInt32(ref reader); break;
                    default: reader.Skip(); break;
                    }
                    propertyName = null;
                    reader.Read();
                }
            }
            catch(Exception e) {
                // Any failure is forwarded with this type's alias and the property being read, or
                // null if it happened between properties.
                context.RethrowException(e, AmDomainLimitationToSet_Def.Name, propertyName);
            }
        }
        /// <summary>
        /// Writes name and then limitValue, matching indices 0 and 1.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, RALROVO.Service.Shared.SerializationStj.StjWriteContext context) {
            writer.WriteStartObject();
            context.SerializeProperty(writer, "name", AmDomainLimitationToSet_Def.Name_Index, Name, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeProperty(writer, "limitValue", AmDomainLimitationToSet_Def.LimitValue_Index, LimitValue, v => { StjScalarRW.Write(writer, context, v); } );
            writer.WriteEndObject();
        }
        #endregion Read/Write Enhancements
    }
}
