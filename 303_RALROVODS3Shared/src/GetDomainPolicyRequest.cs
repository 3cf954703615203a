/*
 * Serializes a request holding an optional code type enum at index 0 and an optional code string
 * at index 1 as a JSON object. The _Def constants supply both the names Read switches on and the
 * name-index pairs Write sends. Members may arrive in any order, and each one not present keeps
 * its default.
 */
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared
{
    public static class GetDomainPolicyRequest_Def
    {
        public const string Name = "GetDomainPolicyRequest";
        
        /// <summary>
        /// Must match the 0 stored for "codeType" in Properties. Write passes it together with the
        /// name.
        /// </summary>
        public const int CodeType_Index = 0;

        public const string CodeType_JsonName = "codeType";
        
        /// <summary>
        /// Must match the 1 stored for "code" in Properties.
        /// </summary>
        public const int Code_Index = 1;

        public const string Code_JsonName = "code";
        
        /// <summary>
        /// The keys must stay equal to CodeType_JsonName and Code_JsonName, which Read uses as case
        /// labels.
        /// </summary>
        public readonly static ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(
            new Dictionary<string, int>
            {
                { "codeType", 0 },
                { "code", 1 }
            });
    }

    public class GetDomainPolicyRequest : IStjSerializable
    {
        /// <summary>
        /// Read through the enum helper and written with WriteEnum, so both directions use the same
        /// AmLinkCodeType encoding.
        /// </summary>
        public virtual NullableStruct<AmLinkCodeType> CodeType { get; set; }
        
        /// <summary>
        /// Read with the nullable string helper and written with the plain scalar writer.
        /// </summary>
        public virtual NullableStruct<string> Code { get; set; }
        
        public GetDomainPolicyRequest()
        {
        }
        
        public virtual string GetAlias()
        {
            return $"GetDomainPolicyRequest";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetDomainPolicyRequest_Def.Properties;
        }
                                                                        
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propName = null;
            try {
                if (reader.TokenType != JsonTokenType.StartObject) {
                    throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
                }
            
                reader.Read();
            
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    reader.Read();
            
                    // Both names are matched exactly, and each is handled on its own. For
                    // {"code":"x"}, only Code is set and CodeType keeps its default.
                    switch (propName)
                    {
                        case GetDomainPolicyRequest_Def.CodeType_JsonName:
                            CodeType = context.DeserializeScalarEnum<AmLinkCodeType>(ref reader);
                            break;
                        case GetDomainPolicyRequest_Def.Code_JsonName:
                            Code = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        default:
                            // Any other member is skipped, including nested objects or arrays.
                            reader.Skip();
                            break;
                    }
                
                    propName = null;
                    //read into next prop name or end of this object

                    reader.Read();
                }
            }
                        
            catch (Exception ex)
            {
                // The member name is passed along, so an invalid code type is reported against
                // "codeType".
                context.RethrowException(ex, "GetDomainPolicyRequest", propName);
            }
        }
        
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            
            // Written before "code" to follow index order. The enum value goes through WriteEnum.
            context.SerializeProperty(writer, "codeType", GetDomainPolicyRequest_Def.CodeType_Index, CodeType, v => StjScalarRW.WriteEnum(writer, context, v));
        
            context.SerializeProperty(writer, "code", GetDomainPolicyRequest_Def.Code_Index, Code, v => StjScalarRW.Write(writer, context, v));
        
            
            writer.WriteEndObject();
        }
    }
}
