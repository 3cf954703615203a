/*
 * Wraps the list of block reasons of a domain and converts it to and from a JSON object with the
 * single property "reasons". Both directions treat the list as enum scalars. Read passes
 * StjScalarRW.ReadEnum to DeserializeListOfScalars, and Write passes a WriteEnum lambda to
 * SerializeListOfScalarsProperty.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
namespace RALROVO.DS3.Shared {
    /// <remarks>
    /// block state of a domain entity<br/><br/>
    /// 'format' is set to read only fields if 'withReadOnlyFields' is set to true<br/><br/>
    /// 'key' is set to identify this object in relations<br/>
    /// </remarks>
    public class AmDomainBlockState : RALROVO.Service.Shared.SerializationStj.IStjSerializable {
        /// <summary>
        /// A list of enum values rather than objects, so it uses the scalar list helpers in both
        /// Read and Write.
        /// </summary>
        public virtual NullableStruct<List<AmDomainBlockReasons>> Reasons { get;  set; }
        #region Read/Write Enhancements
        public virtual string GetAlias() {
            return AmDomainBlockState_Def.Name;
        }
        public virtual ReadOnlyDictionary<string, int> GetDefinition() {
            return AmDomainBlockState_Def.Properties;
        }
        /// <summary>
        /// Expects StartObject, leaves the reader on EndObject, and ignores any name other than
        /// "reasons".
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
                    // The element reader is passed as a method group for the context to use on the
                    // list's items.
                    case "reasons": Reasons = context.DeserializeListOfScalars<AmDomainBlockReasons>(ref reader, StjScalarRW.ReadEnum<AmDomainBlockReasons>); break;
                    default: reader.Skip(); break;
                    }
                    propertyName = null;
                    reader.Read();
                }
            }
            catch(Exception e) {
                context.RethrowException(e, AmDomainBlockState_Def.Name, propertyName);
            }
        }
        public virtual void Write(Utf8JsonWriter writer, RALROVO.Service.Shared.SerializationStj.StjWriteContext context) {
            writer.WriteStartObject();
            // The lambda writes one enum value; the context supplies the name "reasons" and index
            // 0.
            context.SerializeListOfScalarsProperty<AmDomainBlockReasons>(writer, "reasons", AmDomainBlockState_Def.Reasons_Index, Reasons, v => { StjScalarRW.WriteEnum(writer, context, v); } );
            writer.WriteEndObject();
        }
        #endregion Read/Write Enhancements
    }
}
