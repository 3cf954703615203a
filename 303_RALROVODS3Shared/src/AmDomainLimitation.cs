using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
namespace RALROVO.DS3.Shared {
    /// <remarks>
    /// defines a domain specific limitation<br/>
    /// 'format' is set to read only fields if 'withReadOnlyFields' is set to true<br/>
    /// <br/><br/>
    /// 'key' is set to identify this object in relations<br/>
    /// </remarks>
    public class AmDomainLimitation : RALROVO.Service.Shared.SerializationStj.IStjSerializable {
        /// <remarks>
        /// 'key' is set to identify this object in relations<br/>
        /// </remarks>
        public virtual NullableStruct<string> Name { get; set; }
        /// <summary>
        /// Type is an AmLimitationType enum, read and written in enum form.
        /// </summary>
        public virtual NullableStruct<AmLimitationType> Type { get; set; }
        /// <remarks>
        /// 'key' is set to identify this object in relations<br/>
        /// </remarks>
        public virtual NullableStruct<int> LimitValue { get; set; }
        /// <remarks>
        /// 'format' is set to read only fields if 'withReadOnlyFields' is set to true<br/>
        /// </remarks>
        public virtual NullableStruct<int?> UsedLocalValue { get; set; }
        /// <remarks>
        /// 'format' is set to read only fields if 'withReadOnlyFields' is set to true<br/>
        /// </remarks>
        public virtual NullableStruct<int?> UsedTotalValue { get; set; }
        /// <remarks>
        /// 'format' is set to read only fields if 'withReadOnlyFields' is set to true<br/>
        /// </remarks>
        public virtual NullableStruct<int?> FreeValue { get; set; }
        #region Read/Write Enhancements
        /// <summary>
        /// Returns the model name that the context passes along when it reports errors for this
        /// type.
        /// </summary>
        public virtual string GetAlias() {
            return AmDomainLimitation_Def.Name;
        }
        /// <summary>
        /// Gives the shared JSON name to index map for this type.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition() {
            return AmDomainLimitation_Def.Properties;
        }
        /// <summary>
        /// Starts on StartObject and ends on EndObject. Unknown properties are skipped.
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
                    case "name": Name = context.DeserializeScalarStringNullable(ref reader); break;
                    case "type": Type = context.DeserializeScalarEnum<AmLimitationType>(ref reader); break;
                    // LimitValue uses the non-nullable Int32 reader.
                    case "limitValue": LimitValue = context.DeserializeScalarInt32(ref reader); break;
                    // The used and free values use the nullable Int32 reader, so a JSON null is
                    // kept as null and not as zero.
                    case "usedLocalValue": UsedLocalValue = context.DeserializeScalarInt32Nullable(ref reader); break;
                    case "usedTotalValue": UsedTotalValue = context.DeserializeScalarInt32Nullable(ref reader); break;
                    case "freeValue": FreeValue = context.DeserializeScalarInt32Nullable(ref reader); break;
                    default: reader.Skip(); break;
                    }
                    // Cleared so that a later error is not blamed on this field.
                    propertyName = null;
                    reader.Read();
                }
            }
            catch(Exception e) {
                // Failures are reported together with the type name and the current property name.
                context.RethrowException(e, AmDomainLimitation_Def.Name, propertyName);
            }
        }
        /// <summary>
        /// Writes all six fields. The context decides whether each one appears, using the indexes
        /// from AmDomainLimitation_Def.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, RALROVO.Service.Shared.SerializationStj.StjWriteContext context) {
            writer.WriteStartObject();
            context.SerializeProperty(writer, "name", AmDomainLimitation_Def.Name_Index, Name, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeProperty(writer, "type", AmDomainLimitation_Def.Type_Index, Type, v => { StjScalarRW.WriteEnum(writer, context, v); } );
            context.SerializeProperty(writer, "limitValue", AmDomainLimitation_Def.LimitValue_Index, LimitValue, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeProperty(writer, "usedLocalValue", AmDomainLimitation_Def.UsedLocalValue_Index, UsedLocalValue, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeProperty(writer, "usedTotalValue", AmDomainLimitation_Def.UsedTotalValue_Index, UsedTotalValue, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeProperty(writer, "freeValue", AmDomainLimitation_Def.FreeValue_Index, FreeValue, v => { StjScalarRW.Write(writer, context, v); } );
            writer.WriteEndObject();
        }
        #endregion Read/Write Enhancements
    }
}
