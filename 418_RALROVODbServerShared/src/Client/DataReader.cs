using System;
using System.Collections.Generic;

namespace RALROVO.Db.Server.Shared.Client
{
  /// <summary>
  /// Returning true from this callback stops the chunked read before the next server call, and the
  /// records gathered so far are returned as they are.
  /// </summary>
  public delegate bool InterruptDataRetrievalDelegate();

  /// Convenience class to read data in an easier (shorter) way
  public static class DataReader
  {
    /// Convenience method to read all data
    /// Database access client service to use
    ///  Credentials with which to gain access to the database
    ///  The specified variable key(s) identifying the variables for which to load data
    ///  Starting timestamp (UTC) to read (inclusive)
    ///  End timestamp (UTC); inclusive if a value in the past is specified; if a past timestamp lies in the "future", all known
    /// past data up to the actual time (up-to-the-second) is returned. Note, when a datafile being updated ongoingly by a logger is
    /// specified, the responding server only guarantees all data up-to-the-second preceding its proper clock (e.g. real time) time
    /// to be returned if any future timestamp is specified. "Future" does meaning here, that it lies (in the server's clock
    /// something/some seconds or minutes) ahead of the query's actual real system time.
    /// Returns the returned records (or multiple value records for a variable respectively)
    public static List<MultipleValueRecord> GetAllData(IHistoryAccess dbAccess, Credentials credentials, List<KeyValuePair[]> variablesKey, DateTime utcFrom, DateTime utcTo, out string errorCode)
    {
      // Passes no interrupt callback, so the read runs until the server reports that every
      // variable and value has been returned.
      return GetAllData(dbAccess, credentials, variablesKey, utcFrom, utcTo, null, out errorCode);
    }

    /// Convenience method to read all data
    /// Database access client service to use
    ///  Credentials with which to gain access to the database
    ///  The specified variable key(s) identifying the variables for which to load data
    ///  Starting timestamp (UTC) to read (inclusive)
    ///  End timestamp (UTC); inclusive if a value in the past is specified; if a past timestamp lies in the "future", all known
    /// past data up to the actual time (up-to-the-second) is returned. Note, when a datafile being updated ongoingly by a logger is
    /// specified, the responding server only guarantees all data up-to-the-second preceding its proper clock (e.g. real time) time
    /// to be returned if any future timestamp is specified. "Future" does meaning here, that it lies (in the server's clock
    /// something/some seconds or minutes) ahead of the query's actual real system time.
    /// Returns the returned records (or multiple value records for a variable respectively)
    public static List<MultipleValueRecord> GetAllData(IHistoryAccess dbAccess, Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime utcFrom, DateTime utcTo, InterruptDataRetrievalDelegate interruptCallback, out string errorCode)
    {
      // Uses default chunk sizes of 20 variables and 1000 values per server call.
      return GetAllData(dbAccess, credentials, variableKeys, utcFrom, utcTo, 20, 1000, interruptCallback, out errorCode);
    }

    /// Convenience method to read all data
    /// Database access client service to use
    ///  Credentials with which to gain access to the database
    ///  The specified variable key(s) identifying the variables for which to load data
    ///  Starting timestamp (UTC) to read (inclusive)
    ///  End timestamp (UTC); inclusive if a value in the past is specified; if a past timestamp lies in the "future", all known
    /// past data up to the actual time (up-to-the-second) is returned. Note, when a datafile being updated ongoingly by a logger is
    /// specified, the responding server only guarantees all data up-to-the-second preceding its proper clock (e.g. real time) time
    /// to be returned if any future timestamp is specified. "Future" does meaning here, that it lies (in the server's clock
    /// something/some seconds or minutes) ahead of the query's actual real system time.
    ///  Specifies the number of variables to retrieve per chunk
    ///  Specifies the number of values to retrieve per chunk
    /// Returns the returned records (or multiple value records for a variable respectively)
    public static List<MultipleValueRecord> GetAllData(IHistoryAccess dbAccess, Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime utcFrom, DateTime utcTo, int variableCount, int valueCount, InterruptDataRetrievalDelegate interruptCallback, out string errorCode)
    {
      // Stays null only if the loop is interrupted before the first call; every other return
      // leaves the server's code here.
      errorCode = null;
      List<MultipleValueRecord> results = new List<MultipleValueRecord>();
      // The server writes its continuation offsets back into these variables, and -1 in either of
      // them ends the loop. With 45 variables and 20 per chunk, the variable offset goes 0, 20, 40
      // and then -1.
      for (int variableOffset = 0, valueOffset = 0; variableOffset >= 0 && valueOffset >= 0; )
      {
        // We must also interrupt loading when calling this method
        if (interruptCallback != null && interruptCallback())
          return results;

        // Both offsets are overwritten by this call, so each pass continues exactly where the
        // server stopped.
        List<MultipleValueRecord> chunk = dbAccess.GetData(credentials, variableKeys, utcFrom, utcTo, variableOffset, variableCount, out variableOffset, valueOffset, valueCount, out valueOffset, out errorCode);

        // The server will return with bad parameter if the supplied keys for the variables are not known
        if (errorCode == ReturnCodes.BadParam)
          return results;
        // Any code other than OK or BadParam throws, and the records gathered in earlier passes
        // are dropped.
        if (errorCode != ReturnCodes.OK)
          throw new Exception("Error: " + errorCode);

        // There may be multiple entries for the same variable due to multiple value chunk operation. Therefore, check if the key already exists and merge results
        // in such case. This is probably NOT the most performant solution (using a hashset would be better, but it is easier to be sure all variables are sorted in
        // the same manner).
        foreach (MultipleValueRecord newRecord in chunk)
        {
          // A variable whose values are split over several value chunks comes back as one record
          // per chunk. Its values are appended to the first record in the order the chunks arrive.
          bool isNewKey = true;
          foreach (MultipleValueRecord existingRecord in results)
          {
            // Each new record is compared with every collected record, so merging grows with the
            // product of chunk size and total variables.
            if (KeyValuePair.Equals(newRecord.Keys, existingRecord.Keys, true, false))
            {
              // The first record is extended in place, so the record objects returned from the
              // first chunk are the ones handed back to the caller.
              existingRecord.Values.AddRange(newRecord.Values);
              isNewKey = false;
              // Stops at the first match, so each new record is merged into at most one collected
              // record.
              break;
            }
          }

          // If the key didn't exist yet, we can simply add it
          if (isNewKey)
            results.Add(newRecord);
        }

        // The current variable's values are finished, but more variables remain. Resetting the
        // value offset to 0 starts the next variable from its first value and keeps the -1 from
        // ending the loop.
        if (variableOffset >= 0 && valueOffset == -1)
          valueOffset = 0;
      }
      // Holds one record per distinct key, in the order the keys first appeared.
      return results;
    }

    /// Convenience method to read all particular data
    /// Database access client service to use
    ///  Credentials with which to gain access to the database
    ///  The specified variable key(s) identifying the variables for which to load data
    ///  Specifies the number of variables to retrieve per chunk
    ///  Trigger time for the specification
    ///  Specification to use  
    /// Returns the returned records (or multiple value records for a variable respectively)
    public static List<MultipleValueRecord> GetAllParticularData(IHistoryAccess dbAccess, Credentials credentials, List<KeyValuePair[]> variablesKey, int variableChunkSize, DateTime? utcReferenceTime, ParticularDataSpecification dataSpecification, out string errorCode)
    {
      // Passes no interrupt callback. The overload below never checks its callback anyway.
      return GetAllParticularData(dbAccess, credentials, variablesKey, variableChunkSize, utcReferenceTime, dataSpecification, null, out errorCode);
    }

    /// Convenience method to read all particular data
    /// Database access client service to use
    ///  Credentials with which to gain access to the database
    ///  The specified variable key(s) identifying the variables for which to load data
    ///  Specifies the number of variables to retrieve per chunk
    ///  Trigger time for the specification
    ///  Specification to use  
    /// Returns the returned records (or multiple value records for a variable respectively)
    public static List<MultipleValueRecord> GetAllParticularData(IHistoryAccess dbAccess, Credentials credentials, List<KeyValuePair[]> variablesKey, int variableChunkSize, DateTime? utcReferenceTime, ParticularDataSpecification dataSpecification, InterruptDataRetrievalDelegate interruptCallback, out string errorCode)
    {
      // After a normal return this holds OK, because every other code throws.
      errorCode = null;
      List<MultipleValueRecord> results = new List<MultipleValueRecord>();
      // Only nextVariableOffset is written by the server; variableOffset holds the offset that was
      // sent for the current chunk.
      int variableOffset;
      int nextVariableOffset = 0;
      do
      {
        // The first pass starts at 0, and each later pass starts at the offset the server
        // returned.
        variableOffset = nextVariableOffset;
        // No value offset is passed, so each call is expected to return the complete values of the
        // variables in that chunk.
        List<MultipleValueRecord> chunk = dbAccess.GetParticularData(credentials, variablesKey, utcReferenceTime, dataSpecification, variableOffset, variableChunkSize, out nextVariableOffset, out errorCode);
        // Every non-OK code throws here, BadParam included, so records already collected are
        // discarded.
        if (errorCode != ReturnCodes.OK)
          throw new Exception("Error: " + errorCode);

        foreach (MultipleValueRecord newRecord in chunk)
        {
          // No break follows a match, so a new record that matches several collected records has
          // its values appended to each of them.
          bool isNewKey = true;
          foreach (MultipleValueRecord existingRecord in results)
          {
            if (KeyValuePair.Equals(newRecord.Keys, existingRecord.Keys, true, false))
            {
              // Appends the values to the collected record in place.
              existingRecord.Values.AddRange(newRecord.Values);
              isNewKey = false;
            }
          }

          // If the key didn't exist yet, we can simply add it
          if (isNewKey)
            results.Add(newRecord);
        }


      } while (nextVariableOffset >= 0);

      // The loop continues until the server reports -1 as the next variable offset.
      return results;
    }

    /// Returns the nearest datapoint to the specisifed timestamp. This allows some sort of manual interpolation
    /// Database access client service to use
    ///  Credentials with which to gain access to the database
    ///  List of key-value pairs identifying the variables to read data from
    ///  The center timestamp for interpolation. This can also be used to read first values of a variable
    ///  time in minutes before and/or after the specified timestamp to include when searching for the datapoint. This sets a limit for the lookup time
    ///  Controls if the tolerance applies before and/or after the timestamp
    [Obsolete("Use GetParticularData()")]
    public static List<MultipleValueRecord> GetDataNearestTo(IHistoryAccess dbAccess, Credentials credentials, List<KeyValuePair[]> variablesKey, DateTime timestamp, int toleranceInMinutes, ToleranceType toleranceType, out string errorCode)
    {

      // This is overwritten by the GetAllData call below.
      errorCode = null;
      List<MultipleValueRecord> result = new List<MultipleValueRecord>();

      // from and to both start at the timestamp, so NONE leaves the range at a single instant.
      DateTime from = timestamp;
      DateTime to = timestamp;
      // The arithmetic runs in whole minutes. For BEFOREANDAFTER with a tolerance of 10 at 12:00,
      // to becomes 11:50 and from becomes 12:10.
      switch (toleranceType)
      {
        case ToleranceType.BEFORE:
          // For BEFORE, only to moves, to the timestamp minus the tolerance.
          to = timestamp.AddMinutes(-toleranceInMinutes);
          break;
        case ToleranceType.AFTER:
          from = timestamp.AddMinutes(toleranceInMinutes);
          break;
        case ToleranceType.BEFOREANDAFTER:
          to = timestamp.AddMinutes(-toleranceInMinutes);
          from = timestamp.AddMinutes(toleranceInMinutes);
          break;
      }

      // The earlier bound, held in to, is passed as the start and from as the end. This call can
      // throw, as GetAllData can.
      List<MultipleValueRecord> data = GetAllData(dbAccess, credentials, variablesKey, to, from, out errorCode);
      for (int i = 0; i < data.Count; i++)
      {
        MultipleValueRecord multipleValueRecord = data[i];
        // Variables that have no values in the range are left out of the result entirely.
        if (multipleValueRecord.Values.Count <= 0) continue;

        // Try to find a valid datapoint at first
        ValueItem match = null;
        foreach (ValueItem value in multipleValueRecord.Values)
        {
          // A value counts as valid only if the timestamp lies strictly between its start and its
          // GoodThrough; equality at either end does not qualify.
          if (value.UtcTimeStamp < timestamp && timestamp < value.GoodThrough)
          {
            match = value;
            break;
          }
        }

        if (match != null)
        {
          // The returned item is changed in place, so it carries the requested timestamp instead
          // of its stored one.
          match.UtcTimeStamp = timestamp;
        }

        else
        {
          // If no valid value was found, just return the value that has the smallest difference to the timestamp
          double? min = null;
          // The else branch runs only when the first pass found nothing, so this match is already
          // null.
          match = null;
          foreach (ValueItem value in multipleValueRecord.Values)
          {
            // Check the utc timestamp
            double diff = Math.Abs((value.UtcTimeStamp - timestamp).TotalSeconds);
            // min is null only for the first item; comparing a double with a null double? is
            // always false, so the match == null check is what picks the first item.
            if (match == null || diff < min)
            {
              match = value;
              min = diff;
            }

            // In addition, also the validity may be important
            diff = Math.Abs((value.GoodThrough - timestamp).TotalSeconds);
            // An item can win on its GoodThrough distance as well as on its start, so a value that
            // ended close to the timestamp can be chosen.
            if (diff < min)
            {
              match = value;
              min = diff;
            }
          }

          // The chosen value ended before the timestamp, so its timestamp is moved to the end of
          // its validity.
          if (match.GoodThrough < timestamp)
            match.UtcTimeStamp = match.GoodThrough;
        }

        // Each returned record is cut down to its single chosen value, and the record object from
        // GetAllData is reused.
        multipleValueRecord.Values.Clear();
        multipleValueRecord.Values.Add(match);
        result.Add(multipleValueRecord);
      }

      return result;
    }

    /// <summary>
    /// NONE leaves the read range at the exact timestamp.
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
