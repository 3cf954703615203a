/*
 * Converts a group rename request to and from JSON. The request holds a Guid and a new name. It
 * uses the same JSON names and readers as RenameDomainRequest, so one body reads into either type
 * with the same field values. RenameGroupRequest_Def holds index 0 for "guid" and index 1 for
 * "newName". Write emits the fields in that order.
 */
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared
{
    /// <summary>Def aka JsonName lookup for type RenameGroupRequest</summary>
    public static class RenameGroupRequest_Def
    {
        public const string Name = "RenameGroupRequest";
        public const int Guid_Index = 0; public const string Guid_JsonName = "guid";
        public const int NewName_Index = 1; public const string NewName_JsonName = "newName";
        /// <summary>
        /// Keys repeat Guid_JsonName and NewName_JsonName as literals with their indices;
        /// GetDefinition returns this instance.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            {"guid", 0}
            ,
            {"newName", 1}
        });
    }

    public class RenameGroupRequest
        : IStjSerializable
    {
        /// <summary>
        /// The type argument is spelled System.Guid because the property carries the same name. In
        /// this class, the bare Guid in Read and Write means the property.
        /// </summary>
        public virtual NullableStruct<System.Guid> Guid { get; set; }
        public virtual NullableStruct<string> NewName { get; set; }

        #region Constructors
        public RenameGroupRequest()
        {
        }
        #endregion

        public virtual string GetAlias()
        {
            return "RenameGroupRequest";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return RenameGroupRequest_Def.Properties;
        }
        /// <summary>
        /// Expects StartObject and stops on the first token that is not a property name. A repeated
        /// "guid" overwrites the earlier value, and absent names leave their properties unchanged.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string? currentPropertyName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    currentPropertyName = reader.GetString()!;
                    reader.Read();
                    switch (currentPropertyName)
                    {
                        case RenameGroupRequest_Def.Guid_JsonName: Guid = context.DeserializeScalarGuid(ref reader); break;
                        case RenameGroupRequest_Def.NewName_JsonName: NewName = context.DeserializeScalarStringNullable(ref reader); break;
                        default: reader.Skip(); break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Failures are passed to the context with the alias and the current property name,
                // null outside a value.
                context.RethrowException(ex, "RenameGroupRequest", currentPropertyName);
            }
        }
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // Both fields are written through StjScalarRW.Write in index order, guid first and
            // then newName.
            context.SerializeProperty(writer, RenameGroupRequest_Def.Guid_JsonName, RenameGroupRequest_Def.Guid_Index, Guid, (v) => { StjScalarRW.Write(writer, context, v);});
            context.SerializeProperty(writer, RenameGroupRequest_Def.NewName_JsonName, RenameGroupRequest_Def.NewName_Index, NewName, (v) => { StjScalarRW.Write(writer, context, v);});
            writer.WriteEndObject();
        }
    }
}
