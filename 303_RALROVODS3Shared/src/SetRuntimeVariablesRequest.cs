/*
 * Carries an optional readOnlyMode flag to and from JSON. SetRuntimeVariablesRequest_Def holds the
 * JSON name, its index and a name-to-index table. Read matches incoming names against the name
 * constant, Write emits the property with the same name and index, and GetDefinition returns the
 * table. The index constant and the table entry must stay equal, both 0, or the two lookups
 * disagree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.DS3.Shared
{
    public static class SetRuntimeVariablesRequest_Def
    {
        public const string Name = "SetRuntimeVariablesRequest";
        
        public const int ReadOnlyMode_Index = 0;
        public const string ReadOnlyMode_JsonName = "readOnlyMode";
        
        /// <summary>
        /// The inner dictionary has no other reference, so this table cannot change after type
        /// initialization, and every GetDefinition call returns this same instance.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            { "readOnlyMode" , 0 }
        });
    }

    public class SetRuntimeVariablesRequest: IStjSerializable
    {
        public virtual NullableStruct<bool> ReadOnlyMode { get; set; }
        public SetRuntimeVariablesRequest()
        {
        }

        public virtual string GetAlias()
        {
            return "SetRuntimeVariablesRequest";
        }
        
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return SetRuntimeVariablesRequest_Def.Properties;
        }

        /// <summary>
        /// Fills ReadOnlyMode from a JSON object that starts at the reader's current StartObject
        /// token. Failures at any step, including a wrong starting token, go to RethrowException
        /// together with the property being read at that moment.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propertyName = null;

            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");

                reader.Read();

                // Each pass consumes one name and its value. Well-formed JSON yields either
                // another PropertyName or the closing EndObject here, so the loop ends with the
                // reader on EndObject.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propertyName = reader.GetString();
                    reader.Read();

                    switch(propertyName)
                    {
                        case SetRuntimeVariablesRequest_Def.ReadOnlyMode_JsonName:
                            // A repeated readOnlyMode keeps its last value. If the property is
                            // absent, ReadOnlyMode is left as it was before Read.
                            ReadOnlyMode = context.DeserializeScalarBool(ref reader);
                            break;

                        default:
                            // Unknown names are ignored rather than rejected, for example
                            // "extra":[1,2] is skipped from StartArray to EndArray.
                            reader.Skip();
                            break;
                    }

                    // Cleared before advancing, so an error in the following Read is not reported
                    // against the property just finished.
                    propertyName = null;
                    reader.Read();
                }
            }
            catch (Exception exception)
            {
                context.RethrowException(exception, "SetRuntimeVariablesRequest", propertyName);
            }   
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            context.SerializeProperty(writer, SetRuntimeVariablesRequest_Def.ReadOnlyMode_JsonName, SetRuntimeVariablesRequest_Def.ReadOnlyMode_Index,
                    ReadOnlyMode, (v) => StjScalarRW.Write(writer, context, v));

            writer.WriteEndObject();
        }
    }
}
