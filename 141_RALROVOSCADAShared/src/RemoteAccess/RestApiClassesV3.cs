/*
 * Defines the JSON request and response shapes for datapoint history over the REST API. A request
 * lists series, each naming a provider by project, data point and optional property, and shares
 * one time range across them. A request can report the project ids it uses and can be copied down
 * to the series of chosen projects. Partial responses are merged by appending their history
 * entries and adding up their counts. HistoryData is written and read by its own converter, which
 * keeps the order clientReference, provider, meta, values and takes the value type of every "v"
 * from meta.type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core2.Rest;
using RALROVO.SCADA.Shared.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Represent a request for datapoint history values.
    /// </summary>
    public class GetHistoryRequestV3 : ProjectIdsIncludedRequest, ISimpleValidatable
    {
        public GetHistoryRequestV3()
        {
        }

        public CommonSeriesHistoryParameters CommonSeriesParameters { get; set; }
        public List<HistoryRecord> Series { get; set; }

        /// <summary>
        /// Builds a new request that shares this request's CommonSeriesParameters object and keeps
        /// only the series whose provider project id is in projectIds. A series with no provider,
        /// no parameters or no project id is dropped. Only these two properties are set on the
        /// copy. Example: series for projects A and B plus one with no project, filtered by [A],
        /// leave only the A series.
        /// </summary>
        public override ProjectIdsIncludedRequest GetFilteredRequestByProject<T>(List<Guid> projectIds)
        {
            return new GetHistoryRequestV3
            {
                CommonSeriesParameters = this.CommonSeriesParameters,
                Series = this.Series.Where(o => o?.Provider?.Parameters?.ProjectId != null && projectIds.Contains(o.Provider.Parameters.ProjectId.Value)).ToList()
            };
        }

        /// <summary>
        /// Collects the project id of each series that has one, in series order. Duplicates are
        /// kept, so two series of project A yield A twice, and series without a project id add
        /// nothing.
        /// </summary>
        public override List<Guid> GetProjectIdsFromData()
        {
            return this.Series
                .Where(o => o?.Provider?.Parameters?.ProjectId != null)
                .Select(o => o.Provider.Parameters.ProjectId.Value)
                .ToList();
        }

        /// <summary>
        /// Both checks run independently, so a single call can add both messages to the validator.
        /// A From equal to To passes, and only a From strictly later than To is reported.
        /// </summary>
        public void SimpleValidate(string path, SimpleValidator validator)
        {
            if (this.CommonSeriesParameters.From > this.CommonSeriesParameters.To)
                validator.Add($"Date 'From' cannot be greater than date 'To'.");

            if(this.Series == null || this.Series.Count == 0)
                validator.Add("Series cannot be null or empty");
        }
    }

    public class CommonSeriesHistoryParameters
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
    }

    public class HistoryRecord
    {
        /// <summary>
        /// Mapped to the JSON name seriesParameters rather than a name derived from the property.
        /// </summary>
        [JsonProperty(PropertyName = "seriesParameters")]
        public CommonSeriesHistoryParameters SeriesHistoryParameters { get; set; }
        public string ClientReference { get; set; }
        public HistoryProvider Provider { get; set; }
    }

    public class HistoryProvider
    {
        /// <summary>
        /// Left out of the output when null, so a provider given only by its parameters carries no
        /// id field.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? Id { get; set; }
        public HistoryProviderParameters Parameters { get; set; }

        public class HistoryProviderParameters
        {
            public Guid? ProjectId { get; set; }
            public Guid? DataPointId { get; set; }
            /// <summary>
            /// Left out of the output when null, as Id is.
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string PropertyName { get; set; }
        }
    }

    /// <summary>
    /// Represent a REST API response for history requests
    /// </summary>
    public class GetHistoryResponseV3 : BaseResponseDataCompletionV3
    {
        /// <summary>
        /// Exposed in JSON as historyData.
        /// </summary>
        [JsonProperty("historyData")]
        public List<HistoryData> HistoriesData { get; set; }

        public GetHistoryResponseV3()
        {
            this.HistoriesData = new List<HistoryData>();
        }

        /// <summary>
        /// Merges one partial response into this one by appending the part's entries after the
        /// current ones and adding the part's Count. A part of any other type changes nothing.
        /// </summary>
        public override void SetExpandedResult<TRespDataV3>(TRespDataV3 partResult)
        {
            if (partResult is GetHistoryResponseV3)
            {
                this.HistoriesData.AddRange((partResult as GetHistoryResponseV3).HistoriesData);

                // A null Count is first set to 0 so that the sum starts from a number. Example:
                // with Count null, a part with Count 5 gives 5, and a following part with a null
                // Count leaves it at 5.
                if (this.Count == null)
                    this.Count = 0;

                if (partResult.Count != null)
                    this.Count += partResult.Count;
            }
        }

        /// <summary>
        /// Json.NET uses HistoryValueJsonConverter for HistoryData, so the property names and order
        /// written below come from the converter and not from attributes on these properties.
        /// </summary>
        [JsonConverter(typeof(HistoryValueJsonConverter))]
        public class HistoryData
        {
            public string ClientReference { get; set; }
            public HistoryProvider Provider { get; set; }
            public HistoryMetaData Meta { get; set; }
            public List<HistoryValue> Values { get; set; }

            /// <summary>
            /// Never written as a property of its own. When it holds a non-empty history, WriteJson
            /// builds meta and values from it in place of Meta and Values.
            /// </summary>
            [JsonIgnore]
            public DPValueProperty OriginalHistoryValue { get; set; }

            public class HistoryMetaData
            {
                public string Type { get; set; }
                public string Unit { get; set; }
                public TimeSpan Interval { get; set; }
            }

            public class HistoryValue
            {
                /// <summary>
                /// The converter reads and writes these same short names, ts, gt, i and v, by hand.
                /// </summary>
                [JsonProperty(PropertyName = "ts")]
                public DateTime TimeStamp { get; set; }
                [JsonProperty(PropertyName = "gt")] 
                public DateTime? GoodThrough { get; set; }
                [JsonProperty(PropertyName = "i")] 
                public TimeSpan? Interval { get; set; }
                [JsonProperty(PropertyName = "v")] 
                public object Value { get; set; }
            }
            
            /// <summary>
            /// Reads and writes HistoryData with a fixed property order: clientReference, provider,
            /// meta, values. Input in any other order is read back in that order.
            /// </summary>
            public class HistoryValueJsonConverter : JsonConverter
            {
                /// <summary>
                /// Returns true for any type, while ReadJson rejects every type except HistoryData
                /// with a FormatException.
                /// </summary>
                public override bool CanConvert(Type objectType)
                {
                    return true;
                }

                public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                    JsonSerializer serializer)
                {
                    if (objectType != typeof(HistoryData))
                        throw new FormatException($"HistoryData deserializer cannot deserialize type of '{objectType.FullName}'");

                    HistoryData obj = new HistoryData();

                    // The object is loaded whole and its properties are read back in the fixed
                    // order below; a missing property is read as null.
                    JObject loaded = JObject.Load(reader);
                    JObject ordered = new JObject();
                    // Copies the four known properties into a fresh object so the positional
                    // checks below match them. Any other property of the input is not copied and
                    // is therefore ignored.
                    foreach (string name in new[] { "clientReference", "provider", "meta", "values" })
                        ordered[name] = loaded[name] ?? JValue.CreateNull();
                    reader = ordered.CreateReader();
                    // A reader made from the copy starts before the first token, so this Read
                    // moves it onto StartObject and the next Read lands on clientReference.
                    reader.Read();

                    // Each step reads the next property name and only matches it at its exact
                    // position.
                    if (reader.Read() &&
                        reader.TokenType == JsonToken.PropertyName &&
                        ((string) reader.Value) == "clientReference" &&
                        reader.Read())
                        obj.ClientReference = serializer.Deserialize<string>(reader);

                    if (reader.Read() &&
                        reader.TokenType == JsonToken.PropertyName &&
                        ((string) reader.Value) == "provider" &&
                        reader.Read())
                        obj.Provider = serializer.Deserialize<HistoryProvider>(reader);

                    // Because the copy always contains provider, a provider that is absent or null
                    // in the input comes through as JSON null and stops deserialization here.
                    if (obj.Provider == null)
                        throw new Exception("Cannot find or deserialize 'provider' object.");

                    if (reader.Read() &&
                        reader.TokenType == JsonToken.PropertyName &&
                        ((string) reader.Value) == "meta" &&
                        reader.Read())
                        obj.Meta = serializer.Deserialize<HistoryMetaData>(reader);

                    // Meta must exist and name a type, because meta.type decides how every "v"
                    // below is read. Example: meta {"type": ""} throws here before any value is
                    // read.
                    if (obj.Meta == null || string.IsNullOrEmpty(obj.Meta.Type))
                        throw new Exception("Cannot find or deserialize 'meta' object or meta.type.");

                    if (reader.Read() &&
                        reader.TokenType == JsonToken.PropertyName &&
                        ((string) reader.Value) == "values")
                    {
                        // If values is not an array, as when a missing values was copied as null,
                        // the token is skipped and Values stays null.
                        if (reader.Read() &&
                            reader.TokenType == JsonToken.StartArray)
                        {
                            obj.Values = new List<HistoryValue>();
                            HistoryValue historyValue = null;

                            // Each object in the values array becomes one HistoryValue. A new
                            // instance is created for each object, so "v", "i", "ts" and "gt"
                            // may come in any order.
                            while (reader.Read() && reader.TokenType == JsonToken.StartObject)
                            {
                                historyValue = new HistoryValue();
                                // The inner loop ends on the EndObject of a value object and the
                                // outer loop ends on the EndArray of values. An unknown property
                                // name has its value skipped.
                                while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
                                {
                                    if (((string) reader.Value) == "v" &&
                                        reader.Read())
                                    {
                                        object value;
                                        // The value is read according to meta.type. A value the
                                        // helper cannot read as that type throws instead of being
                                        // stored.
                                        if (RALROVODynamicJsonHelper.TryReadJsonValue(reader, serializer, obj.Meta.Type, out value))
                                        {
                                            historyValue.Value = value;
                                        }
                                        else
                                            throw new Exception("Not supported a deserialized type of history value");
                                    }
                                    else if (((string) reader.Value) == "i" &&
                                             reader.Read())
                                        historyValue.Interval = serializer.Deserialize<TimeSpan?>(reader);
                                    else if (((string) reader.Value) == "ts" &&
                                             reader.Read())
                                        historyValue.TimeStamp = serializer.Deserialize<DateTime>(reader);
                                    else if (((string) reader.Value) == "gt" &&
                                             reader.Read())
                                        historyValue.GoodThrough = serializer.Deserialize<DateTime?>(reader);
                                    else
                                        reader.Skip();
                                }

                                // An object without "v" adds a value whose Value is null.
                                obj.Values.Add(historyValue);
                            }
                        }
                        else
                            reader.Skip();
                    }

                    // Moves the copy past the end of its object; the outer reader already stands
                    // on the end of the HistoryData object.
                    reader.Read();

                    return obj;
                }

                /// <summary>
                /// Writes clientReference and provider first. Meta and values then come from
                /// OriginalHistoryValue when it holds at least one history entry, and from Meta and
                /// Values otherwise. Both paths share the closing of the values array and of the
                /// object at the end.
                /// </summary>
                public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
                {
                    HistoryData historyData = value as HistoryData;

                    if (historyData == null)
                        throw new FormatException("Cannot serialize null history");

                    writer.WriteStartObject();

                    writer.WritePropertyName("clientReference");
                    serializer.Serialize(writer, historyData.ClientReference);

                    writer.WritePropertyName("provider");
                    serializer.Serialize(writer, historyData.Provider);

                    // The null-conditional chain makes this false when OriginalHistoryValue or its
                    // HistoryEnvironment is null, and an empty history also gives false. All of
                    // those cases take the Meta and Values branch.
                    if (historyData.OriginalHistoryValue?.HistoryEnvironment?.History.Count > 0)
                    {
                        // The first match decides meta.type, checked in the order float or double,
                        // then string, DateTime, bool and TimeSpan, and float is reported as
                        // double. Example: a value that supports both double and string is written
                        // with the double type name. A value that supports none of these throws.
                        if (historyData.OriginalHistoryValue.SupportedGetTypes.Contains(typeof(float)) || 
                            historyData.OriginalHistoryValue.SupportedGetTypes.Contains(typeof(double)))
                        {
                            WriteMetaToJson(serializer, writer, typeof(double), 
                                historyData.OriginalHistoryValue.Unit, 
                                historyData.OriginalHistoryValue.HistoryEnvironment.Interval
                            );
                        }
                        else if (historyData.OriginalHistoryValue.SupportedGetTypes.Contains(typeof(string)))
                        {
                            WriteMetaToJson(serializer, writer, typeof(string), 
                                historyData.OriginalHistoryValue.Unit, 
                                historyData.OriginalHistoryValue.HistoryEnvironment.Interval
                            );
                        }
                        else if (historyData.OriginalHistoryValue.SupportedGetTypes.Contains(typeof(DateTime)))
                        {
                            WriteMetaToJson(serializer, writer, typeof(DateTime), 
                                historyData.OriginalHistoryValue.Unit, 
                                historyData.OriginalHistoryValue.HistoryEnvironment.Interval
                            );
                        }
                        else if (historyData.OriginalHistoryValue.SupportedGetTypes.Contains(typeof(bool)))
                        {
                            WriteMetaToJson(serializer, writer, typeof(bool), 
                                historyData.OriginalHistoryValue.Unit, 
                                historyData.OriginalHistoryValue.HistoryEnvironment.Interval
                            );
                        }
                        else if (historyData.OriginalHistoryValue.SupportedGetTypes.Contains(typeof(TimeSpan)))
                        {
                            WriteMetaToJson(serializer, writer, typeof(TimeSpan), 
                                historyData.OriginalHistoryValue.Unit, 
                                historyData.OriginalHistoryValue.HistoryEnvironment.Interval
                            );
                        }
                        else
                            throw new NotSupportedException("This history format is not supported in json response format");
                        
                        // Values come from the original history entries. Unlike the other branch,
                        // each v here is written by the serializer directly and not through the
                        // type helper.
                        writer.WritePropertyName("values");
                        writer.WriteStartArray();

                        foreach (var item in historyData.OriginalHistoryValue.HistoryEnvironment.History)
                        {
                            writer.WriteStartObject();

                            writer.WritePropertyName("v");
                            serializer.Serialize(writer, item.Value);

                            writer.WritePropertyName("ts");
                            serializer.Serialize(writer, item.TimeStamp);

                            // gt is written only when it differs from ts. Example: with ts and gt
                            // both at the same instant no gt is written, and ReadJson then leaves
                            // GoodThrough null.
                            if(item.GoodThrough != item.TimeStamp)
                            {
                                writer.WritePropertyName("gt");
                                serializer.Serialize(writer, item.GoodThrough);
                            }

                            // i appears only when the entry has an interval.
                            if(item.Interval != null)
                            {
                                writer.WritePropertyName("i");
                                serializer.Serialize(writer, item.Interval.Value);
                            }

                            writer.WriteEndObject();
                        }
                    }
                    else
                    {
                        // Without a non-empty original history, meta is written from Meta with
                        // type, unit and interval in that order, which matches what
                        // WriteMetaToJson produces.
                        writer.WritePropertyName("meta");

                        writer.WriteStartObject();
                        writer.WritePropertyName("type");
                        serializer.Serialize(writer, historyData.Meta.Type);
                        writer.WritePropertyName("unit");
                        serializer.Serialize(writer, historyData.Meta.Unit);
                        writer.WritePropertyName("interval");
                        serializer.Serialize(writer, historyData.Meta.Interval);
                        writer.WriteEndObject();

                        writer.WritePropertyName("values");
                        writer.WriteStartArray();

                        // Each stored HistoryValue becomes one object in the values array, with v
                        // and ts always present.
                        foreach (var item in historyData.Values)
                        {
                            writer.WriteStartObject();

                            writer.WritePropertyName("v");
                            // The dynamic cast lets the helper overload be picked by the runtime
                            // type of the value, and meta.type is passed along. A value the helper
                            // does not write for that type throws.
                            if (!RALROVODynamicJsonHelper.TryWriteJsonValue((dynamic)item.Value,
                                historyData.Meta.Type, writer, serializer))
                                throw new NotSupportedException("This history format is not supported in json response format");
                            
                            writer.WritePropertyName("ts");
                            serializer.Serialize(writer, item.TimeStamp);

                            // gt is left out when GoodThrough is null or equals TimeStamp.
                            if (item.GoodThrough != null)
                            {
                                if (item.GoodThrough != item.TimeStamp)
                                {
                                    writer.WritePropertyName("gt");
                                    serializer.Serialize(writer, item.GoodThrough.Value);
                                }
                            }

                            if (item.Interval != null)
                            {
                                writer.WritePropertyName("i");
                                serializer.Serialize(writer, item.Interval.Value);
                            }

                            writer.WriteEndObject();
                        }
                    }

                    // Shared closing for both branches, which ends the values array and then the
                    // HistoryData object.
                    writer.WriteEndArray();
                    writer.WriteEndObject();
                }

                /// <summary>
                /// Writes the meta object with type, unit and interval. The CLR type is turned into
                /// its JSON type name by the helper, and a type with no mapping throws.
                /// </summary>
                private void WriteMetaToJson(JsonSerializer serializer, JsonWriter writer, Type type, string unit, TimeSpan interval)
                {
                    writer.WritePropertyName("meta");

                    writer.WriteStartObject();
                    writer.WritePropertyName("type");
                    if(!RALROVODynamicJsonHelper.ValueTypeToString(type, out var typeString))
                        throw new Exception("Not supported type format in history");
                    serializer.Serialize(writer, typeString);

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
