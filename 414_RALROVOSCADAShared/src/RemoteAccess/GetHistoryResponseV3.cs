/*
 * Holds the V3 history response and the custom JSON format for each series' history.
 * SetExpandedResult merges partial responses into one by appending their histories and summing
 * their counts. HistoryValueJsonConverter reads a series from JSON into Meta and Values, using
 * meta.type to decide how each value is parsed. It writes a series either from its original
 * DPValueProperty history or, when that has no items, from Meta and Values. The reader expects
 * properties in the order the writer emits them: clientReference, provider, meta, values.
 */
using RALROVODynamicJsonHelper = RALROVO.Core2.Rest.RALROVODynamicJsonHelper;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.Core2.Rest.Utils;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public class GetHistoryResponseV3 : BaseResponseDataCompletionV3
    {
        /// <summary>
        /// HistoriesData starts empty so SetExpandedResult can append to it without a null check.
        /// </summary>
        public GetHistoryResponseV3() : base() { HistoriesData = new List<HistoryData>(); }

        [JsonProperty("historyData")]
        public List<HistoryData> HistoriesData { get; set; }

        public override void SetExpandedResult<TRespDataV3>(TRespDataV3 partResult)
        {
            // Parts of any other type are ignored. Counts add up, with a null Count here treated
            // as zero: a null Count plus a part with 5 gives 5, a further part with 3 gives 8, and
            // a part with a null Count leaves the total unchanged.
            if (partResult is GetHistoryResponseV3)
            {
                HistoriesData.AddRange((partResult as GetHistoryResponseV3).HistoriesData);
                if (this.Count == null)
                    this.Count = 0;
                if (partResult.Count != null)
                    this.Count = this.Count + partResult.Count;
            }
        }

        /// <summary>
        /// The attribute sends every serialization of HistoryData, including the items of
        /// HistoriesData, through HistoryValueJsonConverter.
        /// </summary>
        [JsonConverter(typeof(HistoryValueJsonConverter))]
        public class HistoryData
        {
            public string ClientReference { get; set; }

            public HistoryProvider Provider { get; set; }

            public HistoryMetaData Meta { get; set; }

            public List<HistoryValue> Values { get; set; }

            /// <summary>
            /// The serializer ignores this property and ReadJson never sets it, so a deserialized
            /// item is written back from Meta and Values.
            /// </summary>
            [JsonIgnore]
            public DPValueProperty OriginalHistoryValue { get; set; }

            public class HistoryMetaData
            {
                public string Type { get; set; }
                public string Unit { get; set; }
                public TimeSpan Interval { get; set; }
            }

            /// <summary>
            /// One history sample with short JSON keys.
            /// </summary>
            public class HistoryValue
            {
                [JsonProperty(PropertyName = "ts")]
                public DateTime TimeStamp { get; set; }

                [JsonProperty(PropertyName = "gt")]
                public DateTime? GoodThrough { get; set; }

                [JsonProperty(PropertyName = "i")]
                public TimeSpan? Interval { get; set; }

                /// <summary>
                /// Read as whatever TryReadJsonValue returns for meta.type, and written back
                /// through TryWriteJsonValue with the same type string.
                /// </summary>
                [JsonProperty(PropertyName = "v")]
                public dynamic Value { get; set; }
            }

            public class HistoryValueJsonConverter : JsonConverter
            {
                public override bool CanConvert(System.Type objectType)
                {
                    // Always true; the attribute on HistoryData is what attaches the converter,
                    // and ReadJson still rejects any other type.
                    return true;
                }

                public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
                {
                    if (objectType != typeof(HistoryData))
                        throw new FormatException("HistoryData deserializer cannot deserialize type of '" + objectType.FullName + "'");

                    var result = new HistoryData();

                    // Each check below advances the reader first, so a property is consumed even
                    // when its name does not match. A missing or reordered clientReference leaves
                    // the next read on a value instead of the provider name, Provider stays null,
                    // and the exception below fires.
                    if (reader.Read() && reader.TokenType == JsonToken.PropertyName && reader.Value as string == "clientReference")
                    {
                        if (reader.Read())
                        {
                            result.ClientReference = serializer.Deserialize<string>(reader);
                        }
                    }
                    if (reader.Read() && reader.TokenType == JsonToken.PropertyName && reader.Value as string == "provider")
                    {
                        if (reader.Read())
                        {
                            result.Provider = serializer.Deserialize<HistoryProvider>(reader);
                        }
                    }
                    if (result.Provider == null)
                        throw new Exception("Cannot find or deserialize 'provider' object.");
                    if (reader.Read() && reader.TokenType == JsonToken.PropertyName && reader.Value as string == "meta")
                    {
                        if (reader.Read())
                        {
                            result.Meta = serializer.Deserialize<HistoryMetaData>(reader);
                        }
                    }
                    // Meta.Type is required because it selects how every v value below is parsed.
                    if (result.Meta == null || string.IsNullOrEmpty(result.Meta.Type))
                        throw new Exception("Cannot find or deserialize 'meta' object or meta.type.");
                    if (reader.Read() && reader.TokenType == JsonToken.PropertyName && reader.Value as string == "values")
                    {
                        // A values property that is not an array is skipped, which leaves Values
                        // null.
                        if (reader.Read() && reader.TokenType == JsonToken.StartArray)
                        {
                            result.Values = new List<HistoryValue>();
                            // The item is declared outside the loop and created only when a v key
                            // is met. So in each value object, v must come before ts, gt and i for
                            // them to land on the new item.
                            HistoryValue historyValueItem = null;
                            // The outer loop ends at the first token that is not an object start,
                            // normally the end of the array.
                            while (reader.Read() && reader.TokenType == JsonToken.StartObject)
                            {
                                while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
                                {
                                    if (reader.Value as string == "v")
                                    {
                                        if (reader.Read())
                                        {
                                            // TryReadJsonValue parses the token according to the
                                            // meta type string; a value it cannot parse aborts the
                                            // whole read.
                                            if (RALROVODynamicJsonHelper.TryReadJsonValue(reader, serializer, result.Meta.Type, out dynamic value))
                                            {
                                                historyValueItem = new HistoryValue();
                                                historyValueItem.Value = value;
                                            }
                                            else
                                            {
                                                throw new Exception("Not supported a deserialized type of history value");
                                            }
                                        }
                                    }
                                    else if (reader.Value as string == "i")
                                    {
                                        if (reader.Read())
                                        {
                                            // Interval and GoodThrough are read as nullable types,
                                            // so a JSON null leaves them unset.
                                            historyValueItem.Interval = serializer.Deserialize<TimeSpan?>(reader);
                                        }
                                    }
                                    else if (reader.Value as string == "ts")
                                    {
                                        if (reader.Read())
                                        {
                                            historyValueItem.TimeStamp = serializer.Deserialize<DateTime>(reader);
                                        }
                                    }
                                    else if (reader.Value as string == "gt")
                                    {
                                        if (reader.Read())
                                        {
                                            historyValueItem.GoodThrough = serializer.Deserialize<DateTime?>(reader);
                                        }
                                    }
                                    else
                                    {
                                        // Unknown keys are skipped together with their values.
                                        reader.Skip();
                                    }
                                }
                                result.Values.Add(historyValueItem);
                            }
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }
                    // After the values array this moves the reader onto the closing brace of the
                    // HistoryData object, where Json.NET expects a converter to leave it.
                    reader.Read();
                    return result;
                }

                public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
                {
                    var item = value as HistoryData;
                    if (item == null)
                        throw new FormatException("Cannot serialize null history");

                    writer.WriteStartObject();

                    writer.WritePropertyName("clientReference");
                    // clientReference and provider are always written first, even when null, in
                    // the order ReadJson expects.
                    serializer.Serialize(writer, item.ClientReference);
                    writer.WritePropertyName("provider");
                    serializer.Serialize(writer, item.Provider);

                    // The original history is used only when it has at least one item. When there
                    // is no DPValueProperty, or its history is empty, the Meta and Values branch
                    // below runs.
                    if (item.OriginalHistoryValue?.HistoryEnvironment?.History.Count > 0)
                    {
                        // The meta type is the first match in this order: Single or Double gives
                        // double, then string, DateTime, Boolean and TimeSpan. A value that
                        // supports both Double and string is therefore reported as double, and any
                        // other set of types throws.
                        if (item.OriginalHistoryValue.SupportedGetTypes.Contains(typeof(Single)) || item.OriginalHistoryValue.SupportedGetTypes.Contains(typeof(Double)))
                        {
                            WriteMetaToJson(serializer, writer, typeof(double), item.OriginalHistoryValue.Unit, item.OriginalHistoryValue.HistoryEnvironment.Interval);
                        }
                        else if (item.OriginalHistoryValue.SupportedGetTypes.Contains(typeof(string)))
                        {
                            WriteMetaToJson(serializer, writer, typeof(string), item.OriginalHistoryValue.Unit, item.OriginalHistoryValue.HistoryEnvironment.Interval);
                        }
                        else if (item.OriginalHistoryValue.SupportedGetTypes.Contains(typeof(DateTime)))
                        {
                            WriteMetaToJson(serializer, writer, typeof(DateTime), item.OriginalHistoryValue.Unit, item.OriginalHistoryValue.HistoryEnvironment.Interval);
                        }
                        else if (item.OriginalHistoryValue.SupportedGetTypes.Contains(typeof(Boolean)))
                        {
                            WriteMetaToJson(serializer, writer, typeof(Boolean), item.OriginalHistoryValue.Unit, item.OriginalHistoryValue.HistoryEnvironment.Interval);
                        }
                        else if (item.OriginalHistoryValue.SupportedGetTypes.Contains(typeof(TimeSpan)))
                        {
                            WriteMetaToJson(serializer, writer, typeof(TimeSpan), item.OriginalHistoryValue.Unit, item.OriginalHistoryValue.HistoryEnvironment.Interval);
                        }
                        else
                        {
                            throw new NotSupportedException("This history format is not supported in json response format");
                        }

                        writer.WritePropertyName("values");
                        writer.WriteStartArray();
                        // The foreach casts each item to ValuePropertyHistoryItem, so any other
                        // item type in History throws at run time.
                        foreach (ValuePropertyHistoryItem historyItem in item.OriginalHistoryValue.HistoryEnvironment.History)
                        {
                            writer.WriteStartObject();
                            writer.WritePropertyName("v");
                            serializer.Serialize(writer, historyItem.Value);
                            writer.WritePropertyName("ts");
                            serializer.Serialize(writer, historyItem.TimeStamp);
                            // gt is written only when it differs from ts, and i only when it is
                            // set. A reader then sees GoodThrough as null wherever it equalled
                            // TimeStamp.
                            if (historyItem.GoodThrough != historyItem.TimeStamp)
                            {
                                writer.WritePropertyName("gt");
                                serializer.Serialize(writer, historyItem.GoodThrough);
                            }
                            if (historyItem.Interval != null)
                            {
                                writer.WritePropertyName("i");
                                serializer.Serialize(writer, historyItem.Interval);
                            }
                            writer.WriteEndObject();
                        }
                        writer.WriteEndArray();
                    }
                    else
                    {
                        // Round-trips a deserialized item: meta is copied as read, so Meta must be
                        // set on this path.
                        writer.WritePropertyName("meta");
                        writer.WriteStartObject();
                        writer.WritePropertyName("type");
                        serializer.Serialize(writer, item.Meta.Type);
                        writer.WritePropertyName("unit");
                        serializer.Serialize(writer, item.Meta.Unit);
                        writer.WritePropertyName("interval");
                        serializer.Serialize(writer, item.Meta.Interval);
                        writer.WriteEndObject();

                        writer.WritePropertyName("values");
                        writer.WriteStartArray();
                        foreach (var historyItem in item.Values)
                        {
                            writer.WriteStartObject();
                            writer.WritePropertyName("v");
                            // Each value is written according to Meta.Type, the same string
                            // ReadJson used to parse it. A value the helper cannot write for that
                            // type aborts serialization.
                            if (!RALROVODynamicJsonHelper.TryWriteJsonValue(historyItem.Value, item.Meta.Type, writer, serializer))
                            {
                                throw new NotSupportedException("This history format is not supported in json response format");
                            }
                            writer.WritePropertyName("ts");
                            serializer.Serialize(writer, historyItem.TimeStamp);
                            // Same omission rules as the branch above: gt only when present and
                            // different from ts, i only when present.
                            if (historyItem.GoodThrough != null)
                            {
                                if (historyItem.GoodThrough.Value != historyItem.TimeStamp)
                                {
                                    writer.WritePropertyName("gt");
                                    serializer.Serialize(writer, historyItem.GoodThrough.Value);
                                }
                            }
                            if (historyItem.Interval != null)
                            {
                                writer.WritePropertyName("i");
                                serializer.Serialize(writer, historyItem.Interval.Value);
                            }
                            writer.WriteEndObject();
                        }
                        writer.WriteEndArray();
                    }
                    writer.WriteEndObject();
                }

                /// <summary>
                /// Throws when the type has no string name in RALROVODynamicJsonHelper.
                /// </summary>
                private void WriteMetaToJson(JsonSerializer serializer, JsonWriter writer, Type type, string unit, TimeSpan interval)
                {
                    // Writes the meta object with the same keys as the Meta branch of WriteJson,
                    // turning the CLR type into its type string through the helper.
                    writer.WritePropertyName("meta");
                    writer.WriteStartObject();
                    writer.WritePropertyName("type");
                    if (!RALROVODynamicJsonHelper.ValueTypeToString(type, out string sType))
                        throw new Exception("Not supported type format in history");
                    serializer.Serialize(writer, sType);
                    writer.WritePropertyName("unit");
                    serializer.Serialize(writer, unit);
                    writer.WritePropertyName("interval");
                    serializer.Serialize(writer, interval);
                    writer.WriteEndObject();
                }
            }
        }
    }
}
