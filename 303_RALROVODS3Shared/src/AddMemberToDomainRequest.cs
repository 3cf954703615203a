/*
 * Reads and writes a request carrying a member type, a member Guid and a domain Guid as one JSON
 * object, using System.Text.Json's Utf8JsonReader and Utf8JsonWriter. The static _Def class holds
 * the type alias, each property's JSON name and index, and a table from name to index. The request
 * class returns these through GetAlias and GetDefinition and uses the same constants in Read and
 * Write, so a renamed JSON key changes everywhere at once.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
    public static class AddMemberToDomainRequest_Def
    {
        public const string Name = "AddMemberToDomainRequest";
        
        public const int MemberType_Index = 0;
        public const string MemberType_JsonName = "memberType";

        public const int MemberGuid_Index = 1;
        public const string MemberGuid_JsonName = "memberGuid";

        public const int DomainGuid_Index = 2;
        public const string DomainGuid_JsonName = "domainGuid";
        
        /// <summary>
        /// Built once on first use and shared by every instance through GetDefinition. The
        /// initializer calls Dictionary.Add, so two properties with the same JSON name would throw
        /// while the type initializes.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { AddMemberToDomainRequest_Def.MemberType_JsonName, AddMemberToDomainRequest_Def.MemberType_Index },
            { AddMemberToDomainRequest_Def.MemberGuid_JsonName, AddMemberToDomainRequest_Def.MemberGuid_Index },
            { AddMemberToDomainRequest_Def.DomainGuid_JsonName, AddMemberToDomainRequest_Def.DomainGuid_Index },
        });
        
    }
    public class AddMemberToDomainRequest: IStjSerializable
    {
        public virtual NullableStruct<AmMemberType> MemberType { get; set; }
        public virtual NullableStruct<Guid> MemberGuid { get; set; }
        public virtual NullableStruct<Guid> DomainGuid { get; set; }
        
        public AddMemberToDomainRequest()
        {
        }
        
        public virtual string GetAlias()
        {
            return AddMemberToDomainRequest_Def.Name;
        }
        
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AddMemberToDomainRequest_Def.Properties;
        }
        
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            // Declared outside the try so the catch can report which key was being read; it is
            // null while the opening token or the step between properties fails.
            string propName = null;
            try
            {
                // The caller must leave the reader on the object's opening brace; a JSON null or
                // an array fails here.
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }
                reader.Read();
                
                // Exits on EndObject and leaves the reader there for the caller; for {} the loop
                // never runs and no property is set.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    reader.Read();

                    // Matching is exact and case-sensitive, so "MemberGuid" does not match
                    // "memberGuid" and falls to default. A repeated key overwrites the earlier
                    // value, and a missing key leaves its property as it was before Read.
                    switch (propName)
                    {
                        case AddMemberToDomainRequest_Def.MemberType_JsonName:
                        {
                            this.MemberType = context.DeserializeScalarEnum<AmMemberType>(ref reader);
                            break;
                        }
                        case AddMemberToDomainRequest_Def.MemberGuid_JsonName:
                        {
                            this.MemberGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        }
                        case AddMemberToDomainRequest_Def.DomainGuid_JsonName:
                        {
                            this.DomainGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        }
                        default:
                        {
                            // Skips the whole value, a nested object or array included, and stops
                            // on its last token, the position every case above must also end on.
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
                context.RethrowException(ex, AddMemberToDomainRequest_Def.Name, propName);
            }
        }
        
        /// <summary>
        /// Emits the three properties in index order, handing each name, index and value to
        /// context.SerializeProperty with a callback that writes only the value.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            context.SerializeProperty<AmMemberType>(writer, AddMemberToDomainRequest_Def.MemberType_JsonName, AddMemberToDomainRequest_Def.MemberType_Index, this.MemberType, (v) => StjScalarRW.WriteEnum<AmMemberType>(writer, context, v));
            context.SerializeProperty<Guid>(writer, AddMemberToDomainRequest_Def.MemberGuid_JsonName, AddMemberToDomainRequest_Def.MemberGuid_Index, this.MemberGuid, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty<Guid>(writer, AddMemberToDomainRequest_Def.DomainGuid_JsonName, AddMemberToDomainRequest_Def.DomainGuid_Index, this.DomainGuid, (v) => StjScalarRW.Write(writer, context, v));
            writer.WriteEndObject();
        }
    }
}
