/*
 * Reads and writes a request carrying a member type, a member Guid and a parent group Guid. Names,
 * indices and the name-to-index table come from the static _Def class, which Read, Write and
 * GetDefinition all share. Read accepts keys in any order and ignores unknown ones, and Write
 * emits the properties in index order.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Holds only constants and one static table, so it needs no instance and every request object
    /// sees the same values.
    /// </summary>
    public static class AddMemberToGroupRequest_Def
    {
        public const string Name = "AddMemberToGroupRequest";
        
        public const int MemberType_Index = 0;
        public const string MemberType_JsonName = "memberType";

        public const int MemberGuid_Index = 1;
        public const string MemberGuid_JsonName = "memberGuid";

        public const int ParentGroupGuid_Index = 2;
        public const string ParentGroupGuid_JsonName = "parentGroupGuid";
        
        /// <summary>
        /// Maps memberType to 0, memberGuid to 1 and parentGroupGuid to 2. A repeated name would
        /// make the initializer's Dictionary.Add throw when the type first loads.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { AddMemberToGroupRequest_Def.MemberType_JsonName, AddMemberToGroupRequest_Def.MemberType_Index },
            { AddMemberToGroupRequest_Def.MemberGuid_JsonName, AddMemberToGroupRequest_Def.MemberGuid_Index },
            { AddMemberToGroupRequest_Def.ParentGroupGuid_JsonName, AddMemberToGroupRequest_Def.ParentGroupGuid_Index },
        });
        
    }
    public class AddMemberToGroupRequest: IStjSerializable
    {
        public virtual NullableStruct<AmMemberType> MemberType { get; set; }
        public virtual NullableStruct<Guid> MemberGuid { get; set; }
        public virtual NullableStruct<Guid> ParentGroupGuid { get; set; }
        
        public AddMemberToGroupRequest()
        {
        }
        
        public virtual string GetAlias()
        {
            return AddMemberToGroupRequest_Def.Name;
        }
        
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AddMemberToGroupRequest_Def.Properties;
        }
        
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            // Tracks the key in progress so the catch can report it.
            string propName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }
                // Steps off the opening brace to the first property name, or straight to EndObject
                // for {}.
                reader.Read();
                
                // Each pass handles one key and its value and ends with the reader on the token
                // after that value; the loop exits on EndObject.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    reader.Read();

                    // Cases run in the JSON's key order: for {"parentGroupGuid":…,"memberType":…}
                    // ParentGroupGuid is set first, then MemberType, and MemberGuid keeps whatever
                    // value it had.
                    switch (propName)
                    {
                        case AddMemberToGroupRequest_Def.MemberType_JsonName:
                        {
                            this.MemberType = context.DeserializeScalarEnum<AmMemberType>(ref reader);
                            break;
                        }
                        case AddMemberToGroupRequest_Def.MemberGuid_JsonName:
                        {
                            this.MemberGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        }
                        case AddMemberToGroupRequest_Def.ParentGroupGuid_JsonName:
                        {
                            this.ParentGroupGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        }
                        default:
                        {
                            // Consumes the whole unknown value, so the next reader.Read lands on
                            // the next key and not inside a nested object.
                            reader.Skip();
                            break;
                        }
                    }
                    propName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Forwards the exception with this type's alias and the failing key, or null if no
                // key was in progress.
                context.RethrowException(ex, AddMemberToGroupRequest_Def.Name, propName);
            }
        }
        
        /// <summary>
        /// Writes the opening brace, the three properties in index order and the closing brace; the
        /// callbacks write only the value, because the name and index are passed separately.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            context.SerializeProperty<AmMemberType>(writer, AddMemberToGroupRequest_Def.MemberType_JsonName, AddMemberToGroupRequest_Def.MemberType_Index, this.MemberType, (v) => StjScalarRW.WriteEnum<AmMemberType>(writer, context, v));
            context.SerializeProperty<Guid>(writer, AddMemberToGroupRequest_Def.MemberGuid_JsonName, AddMemberToGroupRequest_Def.MemberGuid_Index, this.MemberGuid, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty<Guid>(writer, AddMemberToGroupRequest_Def.ParentGroupGuid_JsonName, AddMemberToGroupRequest_Def.ParentGroupGuid_Index, this.ParentGroupGuid, (v) => StjScalarRW.Write(writer, context, v));
            writer.WriteEndObject();
        }
    }
}
