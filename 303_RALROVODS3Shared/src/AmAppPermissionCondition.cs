/*
 * Reads and writes one permission condition, made of three strings: property name, value type and
 * object path. AmAppPermission holds a list of these. The _Def class holds the JSON names and
 * indices that Read matches against and Write emits. Read takes keys in any order and skips
 * unknown ones, and Write emits all three in index order.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
    public static class AmAppPermissionCondition_Def
    {
        public const string Name = "AmAppPermissionCondition";
        
        public const int PropertyName_Index = 0;
        public const string PropertyName_JsonName = "propertyName";

        public const int ValueType_Index = 1;
        public const string ValueType_JsonName = "valueType";

        public const int ObjectPath_Index = 2;
        public const string ObjectPath_JsonName = "objectPath";
        
        /// <summary>
        /// Maps propertyName to 0, valueType to 1 and objectPath to 2. A duplicate name would make
        /// Dictionary.Add throw on first use of the type.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { AmAppPermissionCondition_Def.PropertyName_JsonName, AmAppPermissionCondition_Def.PropertyName_Index },
            { AmAppPermissionCondition_Def.ValueType_JsonName, AmAppPermissionCondition_Def.ValueType_Index },
            { AmAppPermissionCondition_Def.ObjectPath_JsonName, AmAppPermissionCondition_Def.ObjectPath_Index },
        });
        
    }
    public class AmAppPermissionCondition: IStjSerializable
    {
        /// <summary>
        /// All three properties are strings, read with DeserializeScalarStringNullable and written
        /// with StjScalarRW.Write.
        /// </summary>
        public virtual NullableStruct<string> PropertyName { get; set; }
        public virtual NullableStruct<string> ValueType { get; set; }
        public virtual NullableStruct<string> ObjectPath { get; set; }
        
        public AmAppPermissionCondition()
        {
        }
        
        public virtual string GetAlias()
        {
            return AmAppPermissionCondition_Def.Name;
        }
        
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmAppPermissionCondition_Def.Properties;
        }
        
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            // Kept outside the try so the catch can name the key whose value failed.
            string propName = null;
            try
            {
                // Rejects any value that is not an object, for example a string where a condition
                // was expected.
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }
                reader.Read();
                
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    // Moves onto the value's first token, where the deserializer calls below
                    // start.
                    reader.Read();

                    // Exact, case-sensitive match: {"objectPath":"p","PropertyName":"n"} sets
                    // ObjectPath only, because "PropertyName" differs in case and is skipped.
                    switch (propName)
                    {
                        case AmAppPermissionCondition_Def.PropertyName_JsonName:
                        {
                            this.PropertyName = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        }
                        case AmAppPermissionCondition_Def.ValueType_JsonName:
                        {
                            this.ValueType = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        }
                        case AmAppPermissionCondition_Def.ObjectPath_JsonName:
                        {
                            this.ObjectPath = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        }
                        default:
                        {
                            // Steps over the unknown value and leaves the reader on its last
                            // token, as the cases above also do.
                            reader.Skip();
                            break;
                        }
                    }
                    // Reset so a failure in the following reader.Read reports no key.
                    propName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, AmAppPermissionCondition_Def.Name, propName);
            }
        }
        
        /// <summary>
        /// Emits propertyName, valueType and objectPath in that order, the order of their indices.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            context.SerializeProperty<string>(writer, AmAppPermissionCondition_Def.PropertyName_JsonName, AmAppPermissionCondition_Def.PropertyName_Index, this.PropertyName, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty<string>(writer, AmAppPermissionCondition_Def.ValueType_JsonName, AmAppPermissionCondition_Def.ValueType_Index, this.ValueType, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty<string>(writer, AmAppPermissionCondition_Def.ObjectPath_JsonName, AmAppPermissionCondition_Def.ObjectPath_Index, this.ObjectPath, (v) => StjScalarRW.Write(writer, context, v));
            writer.WriteEndObject();
        }
    }
}
