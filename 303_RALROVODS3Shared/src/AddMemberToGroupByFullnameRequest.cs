/*
 * Reads and writes a request that identifies a member by type, native domain name and member name,
 * together with a parent group Guid. The _Def class supplies the alias, the JSON names, indices 0
 * to 3 and a name-to-index table, which GetDefinition returns. Read fills the properties from one
 * JSON object with its keys in any order. Write emits them in index order through the write
 * context.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
    public static class AddMemberToGroupByFullnameRequest_Def
    {
        public const string Name = "AddMemberToGroupByFullnameRequest";
        
        /// <summary>
        /// Indices run from 0 to 3 in declaration order, which is also the order in which Write
        /// emits the properties; each index appears with its JSON name in Properties below.
        /// </summary>
        public const int MemberType_Index = 0;
        public const string MemberType_JsonName = "memberType";

        public const int MemberNativeDomainName_Index = 1;
        public const string MemberNativeDomainName_JsonName = "memberNativeDomainName";

        public const int MemberName_Index = 2;
        public const string MemberName_JsonName = "memberName";

        public const int ParentGroupGuid_Index = 3;
        public const string ParentGroupGuid_JsonName = "parentGroupGuid";
        
        /// <summary>
        /// A read-only table shared by every instance; a duplicate JSON name would make
        /// Dictionary.Add throw when the type is first used.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { AddMemberToGroupByFullnameRequest_Def.MemberType_JsonName, AddMemberToGroupByFullnameRequest_Def.MemberType_Index },
            { AddMemberToGroupByFullnameRequest_Def.MemberNativeDomainName_JsonName, AddMemberToGroupByFullnameRequest_Def.MemberNativeDomainName_Index },
            { AddMemberToGroupByFullnameRequest_Def.MemberName_JsonName, AddMemberToGroupByFullnameRequest_Def.MemberName_Index },
            { AddMemberToGroupByFullnameRequest_Def.ParentGroupGuid_JsonName, AddMemberToGroupByFullnameRequest_Def.ParentGroupGuid_Index },
        });
        
    }
    public class AddMemberToGroupByFullnameRequest: IStjSerializable
    {
        public virtual NullableStruct<AmMemberType> MemberType { get; set; }
        public virtual NullableStruct<string> MemberNativeDomainName { get; set; }
        public virtual NullableStruct<string> MemberName { get; set; }
        public virtual NullableStruct<Guid> ParentGroupGuid { get; set; }
        
        public AddMemberToGroupByFullnameRequest()
        {
        }
        
        public virtual string GetAlias()
        {
            return AddMemberToGroupByFullnameRequest_Def.Name;
        }
        
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AddMemberToGroupByFullnameRequest_Def.Properties;
        }
        
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            // Declared before the try so the catch sees the key in progress.
            string propName = null;
            try
            {
                // Any other token at entry, such as a JSON null, raises a JsonException, which the
                // catch forwards with a null property name.
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }
                reader.Read();
                
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    // Moves from the property name onto the first token of its value, where each
                    // deserializer call in the switch starts.
                    reader.Read();

                    // For {"memberName":"a","memberName":"b"} the loop runs twice and MemberName
                    // ends as "b". Keys that differ only in case, such as "MemberName", reach
                    // default and are skipped.
                    switch (propName)
                    {
                        case AddMemberToGroupByFullnameRequest_Def.MemberType_JsonName:
                        {
                            this.MemberType = context.DeserializeScalarEnum<AmMemberType>(ref reader);
                            break;
                        }
                        case AddMemberToGroupByFullnameRequest_Def.MemberNativeDomainName_JsonName:
                        {
                            this.MemberNativeDomainName = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        }
                        case AddMemberToGroupByFullnameRequest_Def.MemberName_JsonName:
                        {
                            this.MemberName = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        }
                        case AddMemberToGroupByFullnameRequest_Def.ParentGroupGuid_JsonName:
                        {
                            this.ParentGroupGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        }
                        default:
                        {
                            // Unknown keys are ignored, not rejected. Skip moves past a nested
                            // object or array to its closing token, so the read below lands on the
                            // next key.
                            reader.Skip();
                            break;
                        }
                    }
                    // Cleared before the next read, so a failure between properties is not blamed
                    // on the one just finished.
                    propName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Passes the exception, the type alias and the key being read to the context.
                context.RethrowException(ex, AddMemberToGroupByFullnameRequest_Def.Name, propName);
            }
        }
        
        /// <summary>
        /// Emits the four properties in index order. MemberType goes through WriteEnum and the
        /// other three through StjScalarRW.Write; each JSON name and index is passed separately
        /// from the value callback.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            context.SerializeProperty<AmMemberType>(writer, AddMemberToGroupByFullnameRequest_Def.MemberType_JsonName, AddMemberToGroupByFullnameRequest_Def.MemberType_Index, this.MemberType, (v) => StjScalarRW.WriteEnum<AmMemberType>(writer, context, v));
            context.SerializeProperty<string>(writer, AddMemberToGroupByFullnameRequest_Def.MemberNativeDomainName_JsonName, AddMemberToGroupByFullnameRequest_Def.MemberNativeDomainName_Index, this.MemberNativeDomainName, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty<string>(writer, AddMemberToGroupByFullnameRequest_Def.MemberName_JsonName, AddMemberToGroupByFullnameRequest_Def.MemberName_Index, this.MemberName, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty<Guid>(writer, AddMemberToGroupByFullnameRequest_Def.ParentGroupGuid_JsonName, AddMemberToGroupByFullnameRequest_Def.ParentGroupGuid_Index, this.ParentGroupGuid, (v) => StjScalarRW.Write(writer, context, v));
            writer.WriteEndObject();
        }
    }
}
