/*
 * Serializes a user-list request with two optional group Guid filters, "mustBeChildOfGroupByGuid"
 * at index 0 and "mustBeDirectChildOfGroupByGuid" at index 1. The _Def constants drive both
 * directions: Read switches on the JSON names, and Write passes each name with its index. Either
 * filter, both filters or neither may be present, and each one absent from the JSON keeps its
 * default.
 */
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared
{
    public static class GetAllUsersRequest_Def
    {
        public const string Name = "GetAllUsersRequest";
        
        /// <summary>
        /// Must match the 0 stored for this name in Properties. Write sends it together with the
        /// name.
        /// </summary>
        public const int MustBeChildOfGroupByGuid_Index = 0;

        /// <summary>
        /// Declared const so Read can use it as a case label. The JSON names of the two filters
        /// differ only in the word "Direct".
        /// </summary>
        public const string MustBeChildOfGroupByGuid_JsonName = "mustBeChildOfGroupByGuid";
        
        /// <summary>
        /// Must match the 1 stored in Properties for the direct-child filter.
        /// </summary>
        public const int MustBeDirectChildOfGroupByGuid_Index = 1;

        public const string MustBeDirectChildOfGroupByGuid_JsonName = "mustBeDirectChildOfGroupByGuid";
        
        /// <summary>
        /// The keys repeat the _JsonName constants as literals, so a rename has to change both
        /// places.
        /// </summary>
        public readonly static ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(
            new Dictionary<string, int>
            {
                { "mustBeChildOfGroupByGuid", 0 },
                { "mustBeDirectChildOfGroupByGuid", 1 }
            });
    }

    public class GetAllUsersRequest : IStjSerializable
    {
        /// <summary>
        /// Read and written as a scalar Guid. It keeps its default when the JSON does not include
        /// it.
        /// </summary>
        public virtual NullableStruct<System.Guid> MustBeChildOfGroupByGuid { get; set; }
        
        /// <summary>
        /// Set independently of the other filter, so a request can carry one filter, both filters
        /// or neither.
        /// </summary>
        public virtual NullableStruct<System.Guid> MustBeDirectChildOfGroupByGuid { get; set; }
        
        public GetAllUsersRequest()
        {
        }
        
        public virtual string GetAlias()
        {
            return $"GetAllUsersRequest";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetAllUsersRequest_Def.Properties;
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
            
                    // Each name is matched exactly, so member order does not matter. For example,
                    // {"mustBeDirectChildOfGroupByGuid":g} sets only the second property and
                    // leaves the first at its default.
                    switch (propName)
                    {
                        case GetAllUsersRequest_Def.MustBeChildOfGroupByGuid_JsonName:
                            MustBeChildOfGroupByGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case GetAllUsersRequest_Def.MustBeDirectChildOfGroupByGuid_JsonName:
                            MustBeDirectChildOfGroupByGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        default:
                            // Names outside the two filters, including differently cased versions
                            // of them, are skipped.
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
                // Gets the name of the member being read when the failure happened, so an invalid
                // Guid is reported against the filter that held it.
                context.RethrowException(ex, "GetAllUsersRequest", propName);
            }
        }
        
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            
            // The two filters are written in index order, 0 and then 1.
            context.SerializeProperty(writer, "mustBeChildOfGroupByGuid", GetAllUsersRequest_Def.MustBeChildOfGroupByGuid_Index, MustBeChildOfGroupByGuid, v => StjScalarRW.Write(writer, context, v));
        
            context.SerializeProperty(writer, "mustBeDirectChildOfGroupByGuid", GetAllUsersRequest_Def.MustBeDirectChildOfGroupByGuid_Index, MustBeDirectChildOfGroupByGuid, v => StjScalarRW.Write(writer, context, v));
        
            
            writer.WriteEndObject();
        }
    }
}
