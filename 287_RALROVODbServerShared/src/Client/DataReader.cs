/*
 * Client-side helpers that pull complete result sets from an IHistoryAccess service, which hands
 * data back in pages. GetAllData and GetAllParticularData call the service repeatedly, feeding
 * each returned next offset into the following call until a negative offset ends the loop, and
 * merge records with matching keys into one record per variable. The shorter overloads only fill
 * in defaults and pass on to the full versions. GetDataNearestTo builds a time window around a
 * timestamp, fetches it through GetAllData and reduces each variable's values to the one nearest
 * that timestamp.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.Shared.Client
{
    /// <summary>
    /// Polled before each page request in GetAllData; returning true stops retrieval and hands back
    /// the records collected so far.
    /// </summary>
    public delegate bool InterruptDataRetrievalDelegate();

    public static class DataReader
    {
        public static List<MultipleValueRecord> GetAllData(IHistoryAccess dbAccess,
            Credentials credentials, List<KeyValuePair[]> variablesKey, DateTime utcFrom, DateTime utcTo, out string errorCode)
        {
            return GetAllData(dbAccess, credentials, variablesKey, utcFrom, utcTo, null, out errorCode);
        }

        public static List<MultipleValueRecord> GetAllData(IHistoryAccess dbAccess,
            Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime utcFrom, DateTime utcTo, InterruptDataRetrievalDelegate interruptCallback, out string errorCode)
        {
            // Defaults: up to 20 variables and 1000 values per service call.
            return GetAllData(dbAccess, credentials, variableKeys, utcFrom, utcTo, 20, 1000, interruptCallback, out errorCode);
        }

        public static List<MultipleValueRecord> GetAllData(IHistoryAccess dbAccess, Credentials credentials, List<KeyValuePair[]> variableKeys,
            DateTime utcFrom, DateTime utcTo, int variableCount, int valueCount, InterruptDataRetrievalDelegate interruptCallback, out string errorCode)
        {
            errorCode = null;

            List<MultipleValueRecord> valuesToReturn = new List<MultipleValueRecord>();

            const int valueOffset0 = 0;
            int valueOffset = valueOffset0;

            int variableOffset0 = 0;
            int variableOffset = variableOffset0;
            int nextVariableOffset;
            int nextValueOffset;
            // Both offsets start at 0; a negative offset from the service means no further pages,
            // so either offset going negative ends the loop.
            while (variableOffset >= 0 && valueOffset >= 0)
            {
                // Checked before every call, so an interrupt returns whatever earlier pages
                // produced, which may be an empty list.
                if (Equals(interruptCallback, null) == false && interruptCallback())
                {
                    return valuesToReturn;
                };

                List<MultipleValueRecord> values = dbAccess.GetData(credentials, variableKeys, utcFrom, utcTo, variableOffset, variableCount,
                    out nextVariableOffset, valueOffset, valueCount, out nextValueOffset, out errorCode);

                // A bad-parameter code ends paging quietly with the data gathered so far; any
                // other code except OK throws, the no-data code included.
                if (errorCode == "300;Bad parameter;")
                {
                    return valuesToReturn;
                }
                else if (errorCode != "0;OK;")
                {
                    throw new Exception("Error: " + errorCode);
                }

                // Pages can repeat a variable, so a record whose keys match one already collected
                // has its values appended to that record instead of being added again; each lookup
                // scans the whole result list, and the first match wins.
                foreach (MultipleValueRecord values2 in values)
                {
                    bool alreadyExists = false;
                    foreach (MultipleValueRecord existingValues in valuesToReturn)
                    {
                        if (KeyValuePair.Equals(values2.Keys, existingValues.Keys, true, false))
                        {
                            existingValues.Values.AddRange(values2.Values);
                            alreadyExists = true;
                            break;
                        }
                    }
                    if (alreadyExists == false)
                    {
                        valuesToReturn.Add(values2);
                    }
                }

                // When another variable chunk exists but the value offset is -1, the value offset
                // becomes 0 so the loop carries on at the first value of that chunk instead of
                // stopping.
                if (nextVariableOffset >= 0 && nextValueOffset == -1)
                {
                    nextValueOffset = 0;
                }
                variableOffset = nextVariableOffset;
                valueOffset = nextValueOffset;
            }
            return valuesToReturn;
        }

        public static List<MultipleValueRecord> GetAllParticularData(IHistoryAccess dbAccess,
            Credentials credentials, List<KeyValuePair[]> variablesKey, int variableChunkSize, DateTime? utcReferenceTime, ParticularDataSpecification dataSpecification,
            out string errorCode)
        {
            return GetAllParticularData(dbAccess, credentials, variablesKey, variableChunkSize, utcReferenceTime, dataSpecification, null, out errorCode);
        }

        public static List<MultipleValueRecord> GetAllParticularData(IHistoryAccess dbAccess, 
            Credentials credentials, List<KeyValuePair[]> variablesKey, int variableChunkSize, DateTime? utcReferenceTime, ParticularDataSpecification dataSpecification,
            InterruptDataRetrievalDelegate interruptCallback, out string errorCode)
        {
            errorCode = null;

            List<MultipleValueRecord> valuesToReturn = new List<MultipleValueRecord>();
            int variableOffsetReset = 0;
            int variableOffset = variableOffsetReset;

            int nextVariableOffset = variableOffsetReset;

            // The do-while always makes at least one call, starting at variable offset 0, and
            // repeats while the service reports a non-negative next variable offset; there is no
            // value paging here, and every non-OK code, bad parameter included, throws.
            do
            {
                variableOffset = nextVariableOffset;
                List<MultipleValueRecord> values = dbAccess.GetParticularData(credentials, variablesKey, utcReferenceTime, dataSpecification, variableOffset,
                    variableChunkSize, out nextVariableOffset, out errorCode);

                if (errorCode != "0;OK;")
                {
                    throw new Exception("Error: " + errorCode);
                }

                foreach (MultipleValueRecord values2 in values)
                {
                    bool additionalValues = false;
                    // This scan does not stop at the first match, so values are appended to every
                    // collected record whose keys match.
                    foreach (MultipleValueRecord existingValues in valuesToReturn)
                    {
                        if (KeyValuePair.Equals(values2.Keys, existingValues.Keys, true, false))
                        { 
                            existingValues.Values.AddRange(values2.Values);
                            additionalValues = true;
                        }
                    }
                    if (additionalValues == false)
                    {
                        valuesToReturn.Add(values2);
                    }
                }
            } while (nextVariableOffset >= 0);

            return valuesToReturn;
        }

        [Obsolete("Use GetParticularData()")]
        public static List<MultipleValueRecord> GetDataNearestTo(IHistoryAccess dbAccess,
            Credentials credentials, List<KeyValuePair[]> variablesKey, DateTime timestamp, int toleranceInMinutes, ToleranceType toleranceType,
            out string errorCode)
        {
            errorCode = null;

            List<MultipleValueRecord> valuesToReturn = new List<MultipleValueRecord>();

            // With NONE the window stays a single instant, from and to both equal to the
            // timestamp.
            DateTime toTime = timestamp;
            DateTime fromTime = timestamp;

            switch (toleranceType)
            {
                case ToleranceType.BEFORE:
                    // BEFORE with tolerance 10 gives from = timestamp - 10 minutes, so the window
                    // holds the 10 minutes up to the timestamp.
                    fromTime = timestamp.AddMinutes(-toleranceInMinutes);
                    break;
                case ToleranceType.AFTER:
                    toTime = timestamp.AddMinutes(toleranceInMinutes);
                    break;
                case ToleranceType.BEFOREANDAFTER:
                    fromTime = timestamp.AddMinutes(-toleranceInMinutes);
                    toTime = timestamp.AddMinutes(toleranceInMinutes);
                    break;
            }

            // errorCode comes from GetAllData, which throws on most failure codes before returning
            // here.
            List<MultipleValueRecord> values = GetAllData(dbAccess, credentials, variablesKey, fromTime, toTime, out errorCode);

            // Finds the closest value to timestamp
            for (int i = 0; i < values.Count; i++)
            {
                MultipleValueRecord values2 = values[i];
                // Records with no values are left out of the result.
                if (values2.Values.Count > 0)
                {
                    // Check if one of the values is defined for timestamp
                    ValueItem closestValue = null;
                    foreach (ValueItem currentValue in values2.Values)
                    {
                        // A value whose validity span strictly contains the timestamp wins
                        // outright and is returned with its timestamp moved to the requested one.
                        if ((currentValue.UtcTimeStamp < timestamp) && (timestamp < currentValue.GoodThrough))
                        {
                            closestValue = currentValue;
                            break;
                        }
                    }
                    if (closestValue != null)
                    {
                        closestValue.UtcTimeStamp = timestamp;
                        values2.Values.Clear();
                        values2.Values.Add(closestValue);
                        valuesToReturn.Add(values2);
                        continue;
                    }

                    // Find values closest to timestamp
                    double? closestDistance = null;
                    // Otherwise the nearest value is chosen by distance in seconds from the
                    // timestamp to either its start or its GoodThrough; ties keep the earlier
                    // item. Example: for 12:00, a value 11:50 to 11:55 scores 300 and one at 12:04
                    // valid to 12:10 scores 240, so the second wins.
                    foreach (ValueItem currentValue in values2.Values)
                    {
                        double distance = Math.Abs((currentValue.UtcTimeStamp - timestamp).TotalSeconds);
                        if (closestValue == null || distance < closestDistance.Value)
                        {
                            closestValue = currentValue;
                            closestDistance = distance;
                        }

                        // Check also valid until
                        distance = Math.Abs((currentValue.GoodThrough - timestamp).TotalSeconds);
                        if (distance < closestDistance)
                        {
                            closestValue = currentValue;
                            closestDistance = distance;
                        }
                    }

                    // Set timestamp to valid date if necessary
                    if (closestValue.GoodThrough < timestamp)
                    {
                        closestValue.UtcTimeStamp = closestValue.GoodThrough;
                    }

                    // The record and its ValueItem are the objects GetAllData returned and are
                    // changed in place.
                    values2.Values.Clear();
                    values2.Values.Add(closestValue);
                    valuesToReturn.Add(values2);
                }
            }

            return valuesToReturn;
        }

        /// <summary>
        /// Selects which side of the timestamp GetDataNearestTo widens by the tolerance in minutes.
        /// </summary>
        public enum ToleranceType
        {
            BEFORE,
            AFTER,
            BEFOREANDAFTER,
            NONE
        }

    }
}
