using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
namespace RALROVO.DS3.Shared {
    /// <remarks>
    /// basic information about an domain entity<br/><br/>
    /// 'format' is set to read only fields if 'withReadOnlyFields' is set to true<br/><br/>
    /// 'key' is set to identify this object in relations<br/>
    /// </remarks>
    public class AmDomainBase : RALROVO.Service.Shared.SerializationStj.IStjSerializable {
        /// <remarks>
        /// 'key' is set to identify this object in relations<br/>
        /// </remarks>
        public virtual NullableStruct<System.Guid> Guid { get; set; }
        /// <remarks>
        /// only allowed character: ä, ö, ü, Ä, Ö, Ü, ß, accent ils. A-Z, a-z, 0-9 and -, _, (, )<br/>
        /// </remarks>
        public virtual NullableStruct<string> Name { get; set; }
        /// <remarks>
        /// 'format' is set to read only fields if 'withReadOnlyFields' is set to true<br/>
        /// </remarks>
        public virtual NullableStruct<RALROVO.DS3.Shared.AmRelationType> RelationType { get; set; }
        #region Read/Write Enhancements
        /// <summary>
        /// Returns the model name that the context passes along when it reports errors for this
        /// type.
        /// </summary>
        public virtual string GetAlias() {
            return AmDomainBase_Def.Name;
        }
        /// <summary>
        /// Gives the shared JSON name to index map for this type.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition() {
            return AmDomainBase_Def.Properties;
        }
        /// <summary>
        /// Reads the short form of a domain that AmDomain uses for parentDomain and subDomains. It
        /// starts on StartObject and ends on EndObject.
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
                    // Moves to the value token before the field is read.
                    reader.Read();
                    switch (propertyName) {
                    case "guid": Guid = context.DeserializeScalarGuid(ref reader); break;
                    case "name": Name = context.DeserializeScalarStringNullable(ref reader); break;
                    // RelationType is read as an AmRelationType enum and written back with
                    // WriteEnum.
                    case "relationType": RelationType = context.DeserializeScalarEnum<AmRelationType>(ref reader); break;
                    // Unknown properties, including any fuller AmDomain fields, are skipped with
                    // their whole value.
                    default: reader.Skip(); break;
                    }
                    // Cleared so that a later error is not blamed on this field.
                    propertyName = null;
                    reader.Read();
                }
            }
            catch(Exception e) {
                // Failures are reported together with the type name and the current property name.
                context.RethrowException(e, AmDomainBase_Def.Name, propertyName);
            }
        }
        /// <summary>
        /// Writes only guid, name and relationType, using the indexes from AmDomainBase_Def.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, RALROVO.Service.Shared.SerializationStj.StjWriteContext context) {
            writer.WriteStartObject();
            context.SerializeProperty(writer, "guid", AmDomainBase_Def.Guid_Index, Guid, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeProperty(writer, "name", AmDomainBase_Def.Name_Index, Name, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeProperty(writer, "relationType", AmDomainBase_Def.RelationType_Index, RelationType, v => { StjScalarRW.WriteEnum(writer, context, v); } );
            writer.WriteEndObject();
        }
        #endregion Read/Write Enhancements
    }
}
