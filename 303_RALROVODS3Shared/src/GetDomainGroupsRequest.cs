/*
 * Serializes a request carrying one optional domain Guid under the JSON name "domainGuid" at index
 * 0. Read matches that name through the _Def constant and skips every other member, and Write
 * sends the same name and index to the write context.
 */
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared
{
    public static class GetDomainGroupsRequest_Def
    {
        public const string Name = "GetDomainGroupsRequest";
        
        /// <summary>
        /// Must match the 0 stored for "domainGuid" in Properties, since Write sends this index
        /// while GetDefinition exposes the table.
        /// </summary>
        public const int DomainGuid_Index = 0;

        /// <summary>
        /// Declared const so Read can use it as a switch label. It is also repeated as a literal in
        /// Properties and in Write.
        /// </summary>
        public const string DomainGuid_JsonName = "domainGuid";
        
        public readonly static ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(
            new Dictionary<string, int>
            {
                { "domainGuid", 0 }
            });
    }

    public class GetDomainGroupsRequest : IStjSerializable
    {
        /// <summary>
        /// Keeps its default when "domainGuid" is missing. If the name repeats, the last value
        /// wins.
        /// </summary>
        public virtual NullableStruct<System.Guid> DomainGuid { get; set; }
        
        public GetDomainGroupsRequest()
        {
        }
        
        public virtual string GetAlias()
        {
            return $"GetDomainGroupsRequest";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetDomainGroupsRequest_Def.Properties;
        }
                                                                        
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propName = null;
            try {
                if (reader.TokenType != JsonTokenType.StartObject) {
                    throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
                }
            
                reader.Read();
            
                // Runs once per member. The closing Read moves to the next name or to EndObject,
                // which ends the loop.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    reader.Read();
            
                    switch (propName)
                    {
                        case GetDomainGroupsRequest_Def.DomainGuid_JsonName:
                            // Read as a scalar Guid. Malformed input fails here and is reported
                            // under "domainGuid".
                            DomainGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        default:
                            // Other names, including "DomainGuid" with a capital D, are skipped
                            // because the comparison is exact.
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
                // Passes the type name and the member being read, or null if the failure came from
                // the start-token check.
                context.RethrowException(ex, "GetDomainGroupsRequest", propName);
            }
        }
        
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            
            // The literal name equals DomainGuid_JsonName, so the member Write emits is the one
            // Read recognizes.
            context.SerializeProperty(writer, "domainGuid", GetDomainGroupsRequest_Def.DomainGuid_Index, DomainGuid, v => StjScalarRW.Write(writer, context, v));
        
            
            writer.WriteEndObject();
        }
    }
}
