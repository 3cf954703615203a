/*
 * Packs a batch of ValueRecords into a raw API save-data payload, writing each pair shared by
 * several records only once. GetFrequentKeys keeps the key=value pairs seen at least twice.
 * GetGroups groups records by the sorted set of those pairs. Groups of two or more records each
 * get a body, and all one-record groups share one final body. In each body, the pairs common to
 * every record go into metadata, and records with matching leftover keys share one RawRecord that
 * collects their values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensions;

namespace RALROVO.Db.Server.Shared.RawApi.Client;

public class RawApiDataReducer
{
    /// <summary>
    /// Used both as the minimum count for a pair to be frequent and as the minimum size for a group
    /// to get its own body.
    /// </summary>
    private const int MinGroupSize = 2;
    private static readonly IgnoreIsIdComparer DefaultIgnoreIdComparer = new();

    /// <summary>
    /// Data is enumerated twice, once by GetFrequentKeys and again by GetGroups, so it must yield
    /// the same records both times. A builder that is passed in is added to and then returned.
    /// </summary>
    public RawApiPayloadBuilder ReduceSaveDataRequest(IEnumerable<ValueRecord> data, RawApiPayloadBuilder builder = null)
    {
        if (builder == null) builder = new RawApiPayloadBuilder();
        var frequentKeys = GetFrequentKeys(data);
        var groups = GetGroups(data, frequentKeys);

        ProcessGroups(groups, builder);
        return builder;
    }

    private void ProcessGroups(List<IGrouping<string, ValueRecord>> groups, RawApiPayloadBuilder builder)
    {
        // One-record groups are collected here so that together they cost a single body, and that
        // body comes after all the others.
        var singletonRecords = new List<ValueRecord>();

        foreach (var grouping in groups)
        {
            var recordsGroup = grouping.ToList();
            if (recordsGroup.Count >= MinGroupSize)
                ProcessGroup(builder, recordsGroup);
            else
                singletonRecords.AddRange(recordsGroup);
        }

        if (singletonRecords.Count > 0) ProcessGroup(builder, singletonRecords);
    }

    /// <summary>
    /// A pair repeated inside one record counts twice. Example: {site=1, tag=x} and {site=1, tag=y}
    /// give site=1:2, tag=x:1 and tag=y:1, so only "site=1" is kept.
    /// </summary>
    private HashSet<string> GetFrequentKeys(IEnumerable<ValueRecord> data)
    {
        var keyCountMap = new Dictionary<string, int>();

        foreach (var record in data)
            foreach (var keyValuePair in record.Keys)
            {
                var combinedKey = keyValuePair.Key + "=" + keyValuePair.Value;
                if (keyCountMap.TryGetValue(combinedKey, out var count))
                    keyCountMap[combinedKey] = ++count;
                else
                    keyCountMap.Add(combinedKey, 1);
            }

        return new HashSet<string>(
            keyCountMap.Where(kv => kv.Value >= MinGroupSize).Select(kv => kv.Key));
    }

    private List<IGrouping<string, ValueRecord>> GetGroups(IEnumerable<ValueRecord> data,
        HashSet<string> frequentKeys)
    {
        //Group (multiple) records by keys, that occur more often than once. Order the keys, and combine them back into one string for grouping
        var groups = data.GroupBy(row =>
        {
            // In the example above, both records get the group key "site=1". Every record with no
            // frequent pairs gets the empty key, so all such records share one group.
            var orderedCombinedKeys = row.Keys
                .Select(kv => new { kv.Key, kv.Value, Combined = kv.Key + "=" + kv.Value }) // Pre-compute Combined key
                .Where(kv => frequentKeys.Contains(kv.Combined))
                .OrderBy(kv => kv.Key)
                .Select(kv => kv.Combined);

            return string.Join("|", orderedCombinedKeys);
        }).ToList();
        return groups;
    }

    private void ProcessGroup(RawApiPayloadBuilder builder, List<ValueRecord> recordsGroup)
    {
        // recordsGroup is never empty, which FindCommonKeys relies on when it reads records[0].
        var (idKeys, keys) = FindCommonKeys(recordsGroup);

        var bodyBuilder = builder.AddBody();
        var metadataBuilder = bodyBuilder.AddSaveDataRequestMetadata();
        metadataBuilder.AddIdKeys(idKeys, reusableSource: true).AddKeys(keys);
        var rawDataBuilder = bodyBuilder.AddRawData();

        //each record can have different idKeys or keys or both
        //build a dictionary with these RawKeys and add Values to it
        //that way we can assign the interval only to groups that share it
        var keysValuesMap = new Dictionary<string, RawRecord>();
        var distinctInterval = -1d;
        var hasDistinctInterval = true;

        foreach (var record in recordsGroup)
        {
            var (recordIdKeys, recordKeys) = RawApiHelper.SplitIdKeysAndKeys(record.Keys);
            recordIdKeys.RemoveRange(idKeys);
            recordKeys.RemoveRange(keys);
            // Records whose leftover keys give the same text share one RawRecord, and only the
            // first of them sets its keys, Type and Interval.
            var key = RawApiHelper.GetSimpleCacheKeyUnfiltered(recordIdKeys) +
                      RawApiHelper.GetSimpleCacheKeyUnfiltered(recordKeys);

            if (!keysValuesMap.TryGetValue(key, out var rawRecord))
            {
                rawRecord = new RawRecord();
                rawRecord.IdKeys = RawApiHelper.MapToRawKeys(recordIdKeys);
                rawRecord.Keys = RawApiHelper.MapToRawKeys(recordKeys);
                rawRecord.Type = RawApiHelper.ConvertToRawValueType(record.HistoryValueType);
                rawRecord.Interval = TimeSpan.FromSeconds(record.Interval);

                // Only the interval of each new RawRecord is compared. Trace for 60, 60, 30: the
                // first sets 60, the second matches, and the third clears hasDistinctInterval, so
                // the metadata gets no interval.
                if (hasDistinctInterval && distinctInterval.Equals(-1) && !distinctInterval.Equals(record.Interval))
                    distinctInterval = record.Interval;
                else if (hasDistinctInterval && !distinctInterval.Equals(record.Interval)) hasDistinctInterval = false;

                rawRecord.Values = new List<RawValue>();
                keysValuesMap.Add(key, rawRecord);
                rawDataBuilder.AddRecord(rawRecord);
            }

            rawRecord.Values.Add(RawApiHelper.MapToRawValue(record));
        }

        if (hasDistinctInterval) metadataBuilder.AddInterval(TimeSpan.FromSeconds(distinctInterval));
    }

    private (List<KeyValuePair>, List<KeyValuePair>) FindCommonKeys(List<ValueRecord> records)
    {
        // Keeps the first record's pairs and drops any pair missing from a later record.
        // EnsureNonNullKvpValues writes into the pair objects themselves.
        var (idKeys, keys) = RawApiHelper.SplitIdKeysAndKeys(records[0].Keys);
        RawApiHelper.EnsureNonNullKvpValues(idKeys);
        RawApiHelper.EnsureNonNullKvpValues(keys);
        //search all records for matches, since we only want to include keys
        //in our metadata lists, that will be included in the data for every record

        foreach (var record in records.Skip(1))
        {
            var (innerIdKeys, innerKeys) = RawApiHelper.SplitIdKeysAndKeys(record.Keys);
            RawApiHelper.EnsureNonNullKvpValues(innerIdKeys);
            RawApiHelper.EnsureNonNullKvpValues(innerKeys);
            var innerIdKeysSet = new HashSet<KeyValuePair>(innerIdKeys, DefaultIgnoreIdComparer);
            var innerKeysSet = new HashSet<KeyValuePair>(innerKeys, DefaultIgnoreIdComparer);

            // {site=1, tag=x} and {site=1, tag=y} leave [site=1], so each record keeps its own tag
            // as leftover keys.
            idKeys.RemoveAll(key => !innerIdKeysSet.Contains(key));
            keys.RemoveAll(key => !innerKeysSet.Contains(key));
        }

        return (idKeys, keys);
    }
}
