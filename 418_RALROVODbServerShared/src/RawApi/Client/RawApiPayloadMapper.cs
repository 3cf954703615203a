using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Db.Server.Shared.RawApi.Client;

/// <summary>
/// Maps between value records and the raw transfer payload, for both read requests and save
/// requests.
/// </summary>
public class RawApiPayloadMapper
{
    private const string HeaderVersion = "1";

    private readonly RawApiDataReducer m_Reducer = new();

    /// <summary>
    /// Builds one request body whose records each carry the id keys and keys of one variable, in
    /// list order, with full mode, ISO time format and the given paging window.
    /// </summary>
    public RawPayload PrepareGetDataRawPayload(Credentials credentials, List<KeyValuePair[]> variablesKey,
        DateTime utcFrom, DateTime utcTo, int variableOffset, int variableCount, int valueOffset, int valueCount)
    {
        // prepare payload body
        var payloadBuilder = new RawApiPayloadBuilder();
        // Done() closes the request metadata and returns to the body, so AddRawData() attaches
        // data to the same body.
        var rawDataBuilder = payloadBuilder.AddBody()
            .AddGetDataRequestMetadata()
            .AddCredentials(credentials)
            .SetGetMode(GetDataRequest.GetMode.Full)
            .SetTimeFormat(GetDataRequest.GetTimeFormat.Iso)
            .SetFrom(utcFrom)
            .SetTo(utcTo)
            .SetVariableOffset(variableOffset)
            .SetVariableCount(variableCount)
            .SetValueOffset(valueOffset)
            .SetValueCount(valueCount)
            .Done() // get data rq
            .AddRawData();

        // An empty key list still yields a valid body with metadata and no records.
        foreach (var variableKey in variablesKey)
        {
            (var idKeys, var keys) = RawApiHelper.SplitIdKeysAndKeys(variableKey);

            rawDataBuilder.AddRecord()
                .AddIdKeys(idKeys, true)
                .AddKeys(keys);
        }

        return payloadBuilder.Build();
    }

    /// <summary>
    /// Returns false with code "100;Unknown error;" and offsets of -1 when there are no bodies or
    /// any body lacks GetDataResponse metadata; records mapped before that stay in result.Data.
    /// </summary>
    public bool TryMapGetDataResponse(RawPayload getDataResponsePayload, out GetDataAsyncResult result)
    {
        // These hold the header keys of the body being read and are reset for each body.
        List<KeyValuePair> idKeys = [];
        List<KeyValuePair> keys = [];
        result = new GetDataAsyncResult { Data = [] };

        result.NextValueOffset = -1;
        result.NextVariableOffset = -1;
        result.ReturnCode = "100;Unknown error;";

        if (getDataResponsePayload.Bodies == null || getDataResponsePayload.Bodies.Count == 0)
        {
            result.NextValueOffset = -1;
            result.NextVariableOffset = -1;
            result.ReturnCode = "100;Unknown error;";
                
            return false;
        }

        foreach (var rawBody in getDataResponsePayload.Bodies)
        {
            if (rawBody.Metadata is not GetDataResponse metadata)
            {
                result.NextValueOffset = -1;
                result.NextVariableOffset = -1;
                result.ReturnCode = "100;Unknown error;";
                    
                return false;
            }
            // With several bodies, the paging offsets and return code come from the last body
            // read.
            result.NextValueOffset = metadata.NextValueOffset;
            result.NextVariableOffset = metadata.NextVariableOffset;
            result.ReturnCode = "0;OK;";

            idKeys.Clear();
            keys.Clear();
            idKeys.AddRange(MapToKeyValuePairs(metadata.IdKeys, true));
            keys.AddRange(MapToKeyValuePairs(metadata.Keys, false));

            foreach (var rawRecord in rawBody.Data.Records)
            {
                // Key order per record is header id keys, record id keys, header keys, record
                // keys.
                var recordKeys = new List<KeyValuePair>();
                recordKeys.AddRange(idKeys);
                recordKeys.AddRange(MapToKeyValuePairs(rawRecord.IdKeys, true));
                recordKeys.AddRange(keys);
                recordKeys.AddRange(MapToKeyValuePairs(rawRecord.Keys, false));

                var record = new MultipleValueRecord(recordKeys.ToArray());
                record.Values = RawApiHelper.MapToValueItems(rawRecord);

                result.Data.Add(record);
            }
        }

        return true;
    }

    /// <summary>
    /// The headerVersion argument is not read here; grouping and header layout come from the
    /// reducer.
    /// </summary>
    public RawPayload PrepareSaveDataRawPayload(Credentials credentials, IEnumerable<ValueRecord> data, string headerVersion = HeaderVersion)
    {
        // 1. build and map request
        var payloadBuilder = new RawApiPayloadBuilder();
        m_Reducer.ReduceSaveDataRequest(data, payloadBuilder);
        // Credentials go on after reduction so they reach every body the reducer created.
        payloadBuilder.AddCredentialsToAll(credentials);

        return payloadBuilder.Build();
    }

    /// <summary>
    /// Always a single strict-mode body; throws when data is empty because values.Values.First()
    /// has nothing to return.
    /// </summary>
    [Obsolete]
    public RawPayload PrepareSaveDataRawPayloadOriginal(Credentials credentials, List<ValueRecord> data, string headerVersion = HeaderVersion)
    {
        var savePayload = new RawPayload
        {
            Header = new RawHeader(headerVersion)
        };

        var rawBody = new RawBody();

        savePayload.Bodies.Add(rawBody);


        var saveDataRequest = new SaveDataRequest();
        rawBody.Metadata = saveDataRequest;
        saveDataRequest.Mode = SaveDataRequest.SaveMode.Strict;
        AddCredentials(saveDataRequest, credentials);

        // preprocess data (splitting id keys and keys)
        // analysing data - can we simplify request? All values have equal interval? Has it all equal id value keys? Has it all same ..?
        PreProcessValues(data, out var values, out var valuesInfo);

        // only one 'dataset key' is supported - batch saving/updating is supported only with one slave
        // the behavior cannot be surely predicted and it depends on storage conditions - no policy is defined
        ProcessGlobals(saveDataRequest, values.Values.First()[0], valuesInfo);
        // ProcessGlobals must run first: homogeneous id keys, keys and interval are written once
        // on the request and left off the records.
        ProcessValues(rawBody, values, valuesInfo);

        return savePayload;
    }
        
    public void Serialize(RawPayload rawPayload, IContent content)
    {
        var writeContext = new WriteContext(content);
        rawPayload.WriteTo(writeContext);
    }

    /// <summary>
    /// One group per distinct id-key cache key; fully homogeneous groups collapse into one record
    /// holding only values.
    /// </summary>
    private void ProcessValues(RawBody rawBody, Dictionary<string, List<ProcessedValueRecord>> values, DatasetInfo info)
    {
        rawBody.Data = new RawData();

        // this is next iteration of data simplification ...
        // the data contains the values from different slave models (keys) 
        // it should NOT be packed to records, but to data packets in body
        // and ofc with checking the interval
        foreach (var dataPacket in values)
        {
            if (info.IdKeysHomogeneous && info.KeysHomogeneous && info.IntervalHomogeneous)
            {
                // note: maximal data simplification


                var record = new RawRecord
                {
                    Values = SimpleMapToRawValues(dataPacket.Value).ToArray()
                };

                rawBody.Data.Records.Add(record);
            }
            else
            {
                rawBody.Data.Records.AddRange(MapToRawRecords(dataPacket.Value, info));
            }
        }
    }

    /// <summary>
    /// Groups one id-key group by KeysCacheString into one record each, keeping first-seen order;
    /// only properties that differ across the dataset are set per record.
    /// </summary>
    private List<RawRecord> MapToRawRecords(List<ProcessedValueRecord> values, DatasetInfo info)
    {
        var data = new Dictionary<string, RawRecord>();
        var tmpVals = new Dictionary<string, List<RawValue>>();

        // we should always have same keys identifying the wide dataset (variables)
        // simple identification is based on these three values
        //    IdKeysHomogeneous ... point
        //    KeysHomogeneous   ... parameter/substance
        //    IntervalHomogeneous ... value intervals, frequency?
        // the combination of these three says, that we could create one uniform table of continuous values for 
        //    point(s), continuous timestamps, parameters/substances and single interval
        //
        // other case is that we have multiple points or parameters/substances in the "homogeneous definition dataset"
        // this is uniform description of values in this packet

        // data packet structure:
        //   packet in general
        //      id keys (point(s), homogeneous only)
        //      keys (parameter/subst, homogeneous only)
        //      interval (homogeneous only)

        //   packet body - records with values
        //   
        //   cached values - group them via values.KeysCacheString

        foreach (var processedValueRecord in values)
        {
            // A record already exists for these keys, so only the value is appended.
            if (data.TryGetValue(processedValueRecord.KeysCacheString, out var rawRecord))
            {
                if (tmpVals.TryGetValue(processedValueRecord.KeysCacheString, out var rawVals))
                {
                    rawVals.Add(RawApiHelper.MapToRawValue(processedValueRecord.ValueRecord));
                }
                else
                {
                    tmpVals.Add(processedValueRecord.KeysCacheString,
                        new List<RawValue> { RawApiHelper.MapToRawValue(processedValueRecord.ValueRecord) });
                }

                continue;
            }

            var newRecord = new RawRecord();

            if (!info.IdKeysHomogeneous)
                newRecord.IdKeys = RawApiHelper.MapToRawKeys(processedValueRecord.IdKeys);
            if (!info.KeysHomogeneous)
                newRecord.Keys = RawApiHelper.MapToRawKeys(processedValueRecord.Keys);
            // Interval is in seconds, e.g. 900 becomes a 15-minute TimeSpan.
            if (!info.IntervalHomogeneous)
                newRecord.Interval = TimeSpan.FromSeconds(processedValueRecord.ValueRecord.Interval);

            data.Add(processedValueRecord.KeysCacheString, newRecord);

            if (tmpVals.TryGetValue(processedValueRecord.KeysCacheString, out var vals))
            {
                vals.Add(RawApiHelper.MapToRawValue(processedValueRecord.ValueRecord));
            }
            else
            {
                tmpVals.Add(processedValueRecord.KeysCacheString,
                    new List<RawValue> { RawApiHelper.MapToRawValue(processedValueRecord.ValueRecord) });
            }
        }

        foreach (var kvp in data)
        {
            if (tmpVals.TryGetValue(kvp.Key, out var vals))
                kvp.Value.Values = vals.ToArray();
        }

        return data.Select((kvp) => kvp.Value).ToList();
    }

    /// <summary>
    /// The template is the first record of the first group; a flag being true means it matches
    /// every record.
    /// </summary>
    private void ProcessGlobals(SaveDataRequest saveDataRequest, ProcessedValueRecord template, DatasetInfo info)
    {
        if (info.IntervalHomogeneous) 
            saveDataRequest.Interval = TimeSpan.FromSeconds(template.ValueRecord.Interval);

        if (info.IdKeysHomogeneous) 
            saveDataRequest.IdKeys = RawApiHelper.MapToRawKeys(template.IdKeys);
        if (info.KeysHomogeneous) 
            saveDataRequest.Keys = RawApiHelper.MapToRawKeys(template.Keys);
    }

    /// <summary>
    /// Null keys give an empty list rather than throwing.
    /// </summary>
    private List<KeyValuePair> MapToKeyValuePairs(RawKeys keys, bool isIdKeys)
    {
        List<KeyValuePair> result = [];
        if (keys != null)
        {
            foreach (var keyValuePair in keys)
            {
                result.Add(new KeyValuePair(isIdKeys, key: keyValuePair.Key, value: keyValuePair.Value));
            }
        }

        return result;
    }


    /// <summary>
    /// Analyse the value records data. Split id keys and keys and save as cache string.
    /// Analyses the datasets structure
    /// </summary>
    /// <param name="data">list of value records from dataset</param>
    /// <param name="result"></param>
    /// <param name="info"></param>
    private void PreProcessValues(List<ValueRecord> data, out Dictionary<string, List<ProcessedValueRecord>> result, out DatasetInfo info)
    {
        result = new Dictionary<string, List<ProcessedValueRecord>>();
        info = new DatasetInfo();


        // splitting id keys from all the keys - they both could be written to one raw keys collection, but they should be separated (validation, model creation?)
        string firstCacheKey = null;
        // -1 marks "not yet set"; this assumes intervals are never negative.
        double firstInterval = -1;

        foreach (var valueRecord in data)
        {
            var processedValueRecord = new ProcessedValueRecord(valueRecord);

            var (idKeys, keys) = RawApiHelper.SplitIdKeysAndKeys(valueRecord.Keys);
            processedValueRecord.IdKeys = idKeys;
            processedValueRecord.Keys = keys;

            // Groups by id keys only, while KeysCacheString covers the other keys and decides key
            // homogeneity.
            string key = KeyValuePair.GetSimpleCacheKey(processedValueRecord.IdKeys.ToArray());
            processedValueRecord.KeysCacheString = RawApiHelper.GetSimpleCacheKeyUnfiltered(processedValueRecord.Keys);

            firstCacheKey ??= processedValueRecord.KeysCacheString;
            // Homogeneity is checked against the first record, e.g. intervals 60, 60, 900 make
            // IntervalHomogeneous false.
            if (firstInterval < 0) firstInterval = valueRecord.Interval;

            // the dataset is not homogeneous (variety of subjects) - cannot be optimized/simplified to one common interval, key and model
            if (info.KeysHomogeneous && !firstCacheKey.Equals(processedValueRecord.KeysCacheString))
                info.KeysHomogeneous = false;
            if (info.IntervalHomogeneous && !firstInterval.Equals(valueRecord.Interval))
                info.IntervalHomogeneous = false;

            AddValueRecord(result, processedValueRecord, key);
        }

        // Id keys are homogeneous only when exactly one id-key group exists.
        if (result.Count != 1)
            info.IdKeysHomogeneous = false;
    }

    /// <summary>
    /// Groups value records by ... principal keys (id keys)
    /// </summary>
    /// <param name="records"></param>
    /// <param name="valueRecord"></param>
    /// <param name="cacheKey"></param>
    private void AddValueRecord(Dictionary<string, List<ProcessedValueRecord>> records, ProcessedValueRecord valueRecord, string cacheKey)
    {
        if (records.TryGetValue(cacheKey, out var groupRecords))
        {
            groupRecords.Add(valueRecord);
        }
        else
        {
            List<ProcessedValueRecord> newGroupRecords = [];
            newGroupRecords.Add(valueRecord);
            records.Add(cacheKey, newGroupRecords);
        }
    }

    private void AddCredentials(SaveDataRequest saveDataRequest, Credentials credentials)
    {
        saveDataRequest.Credentials = new RawKeys
        {
            { "Name", credentials.Name },
            { "Password", credentials.Password }
        };
    }

    /// <summary>
    /// A struct copy, so fields must be set on the local before it is stored in the list.
    /// </summary>
    private struct ProcessedValueRecord
    {
        public readonly ValueRecord ValueRecord;

        public List<KeyValuePair> IdKeys;
        public List<KeyValuePair> Keys;

        public string KeysCacheString;

        public ProcessedValueRecord(ValueRecord valueRecord, string keysCacheString = null, List<KeyValuePair> primaryKeys = null, List<KeyValuePair> nonPrimaryKeys = null)
        {
            ValueRecord = valueRecord;

            KeysCacheString = keysCacheString;
            IdKeys = primaryKeys;
            Keys = nonPrimaryKeys;
        }
    }

    private struct DatasetInfo
    {
        public bool IdKeysHomogeneous;
        public bool KeysHomogeneous;
        public bool IntervalHomogeneous;

        /// <summary>
        /// All flags start true and are only ever cleared during analysis.
        /// </summary>
        public DatasetInfo()
        {
            IdKeysHomogeneous = true;
            KeysHomogeneous = true;
            IntervalHomogeneous = true;
        }
    }

    private List<RawValue> SimpleMapToRawValues(List<ProcessedValueRecord> data)
    {
        List<RawValue> results = [];

        foreach (var processedValueRecord in data)
        {
            results.Add(RawApiHelper.MapToRawValue(processedValueRecord.ValueRecord));
        }

        return results;
    }
}
