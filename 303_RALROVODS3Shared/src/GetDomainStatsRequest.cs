/*
 * Defines a request with no fields. Its _Def table is empty, and HasAnySubValue is false, so
 * Reduce yields NoValue unless a subclass overrides it. Write emits an empty JSON object, and Read
 * consumes an object while discarding every property in it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Service.Shared.Rest.V3;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Core.Extensions;

namespace RALROVO.DS3.Shared
{
    public static class GetDomainStatsRequest_Def
    {
        public const string Name = "GetDomainStatsRequest";

        /// <summary>
        /// An empty table: no property name maps to an index.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
        });
    }

    public class GetDomainStatsRequest 
        : IStjSerializable
        , IReducible<GetDomainStatsRequest>
    {
        #region IReducible

        public virtual bool HasAnySubValue => false;

        public virtual NullableStruct<GetDomainStatsRequest> Reduce()
        {
            // HasAnySubValue is fixed at false here, so the branch that creates an object is
            // reached only through an override.
            return HasAnySubValue
                ? new GetDomainStatsRequest
                {
                }
                : NullableStruct<GetDomainStatsRequest>.NoValue;
        }

        #endregion

        #region IStjSerializable

        public virtual string GetAlias()
        {
            return GetDomainStatsRequest_Def.Name;
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetDomainStatsRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");

                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    // The name is still captured so that a failure while skipping its value is
                    // reported with that name.
                    propName = reader.GetString();
                    reader.Read();
                    // Discards every value whole, including nested objects and arrays, and leaves
                    // the reader on the value's last token.
                    reader.Skip();

                    propName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, GetDomainStatsRequest_Def.Name, propName);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // The output is always the empty object {}.
            writer.WriteEndObject();
        }

        #endregion
    }
}
