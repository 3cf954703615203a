/*
 * Reads historical values for a set of variables from the SOAP history service and returns one
 * timestamp-to-value map per variable. GetKeys turns the identification string into key arrays and
 * a time window. GetHistoryData then requests pages of up to 1000 records through
 * HistoryDbAccessService and expands each record into values spaced by its interval. It repeats
 * the request from the earliest last timestamp until no result array fills a page.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.TorsaRix.HistoryReference;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.TorsaRix
{
    public class TorsaRixImplementation
    {
        /// <summary>
        /// Entries are separated by '|' and their parts by ';'. An entry starting with "#DEF#" sets
        /// the window from "from"/"to" parts given in hours relative to now, e.g.
        /// "#DEF#;from=-24;to=0" spans the last day. Any other entry with two or more parts becomes
        /// one key array.
        /// </summary>
        private static HistoryReference.KeyValuePair[][] GetKeys(string idsString,
           out DateTime from,
           out DateTime to)
        {
            // Without a #DEF# entry, both bounds stay at the current time.
            from = DateTime.UtcNow;
            to = DateTime.UtcNow;
            string[] ids = idsString.Split('|');
            List<List<HistoryReference.KeyValuePair>> variablesIds = new List<List<HistoryReference.KeyValuePair>>();
            foreach (string id in ids)
            {
                string[] current = id.Split(';');
                if (id.StartsWith("#DEF#"))
                {
                    double val = 0;
                    foreach (string idprop in current)
                    {
                        if (idprop.StartsWith("from"))
                        {
                            // If the value does not parse, TryParse sets val to 0, so the bound
                            // falls back to now; the "???" returned for a malformed part ends the
                            // same way.
                            double.TryParse(GetPropValue(idprop), out val);
                            from = DateTime.UtcNow.AddHours(val);
                        }
                        if (idprop.StartsWith("to"))
                        {
                            double.TryParse(GetPropValue(idprop), out val);
                            to = DateTime.UtcNow.AddHours(val);
                        }
                    }
                }
                else if (current != null && current.Length >= 2)
                {
                    List<HistoryReference.KeyValuePair> vari = new List<HistoryReference.KeyValuePair>();
                    // The first part is skipped, so "temp;Name=T1;Unit=C" yields the two pairs
                    // Name/T1 and Unit/C.
                    for (int j = 1; j < current.Length; j++)
                    {
                        string[] prop = current[j].Split('=');
                        if (prop != null && prop.Length == 2)
                        {
                            vari.Add(new HistoryReference.KeyValuePair() { IsKey = true, IsKeySpecified = true, Key = prop[0], Value = prop[1] });
                        }
                    }
                    // An entry with no valid pair still adds an empty array, so positions keep
                    // following the entry order.
                    variablesIds.Add(vari);
                }
            }
            HistoryReference.KeyValuePair[][] variables = new HistoryReference.KeyValuePair[variablesIds.Count][];
            for (int i = 0; i < variablesIds.Count; i++)
            {
                variables[i] = new HistoryReference.KeyValuePair[variablesIds[i].Count];
                variablesIds[i].CopyTo(variables[i]);
            }
            return variables;
        }

        /// <summary>
        /// Element j of the returned list holds the values for key array j of the parsed
        /// identification string.
        /// </summary>
        public static List<Dictionary<DateTime, double>> GetHistoryData(TorsaRixParameters dbParams, string dataIdentification)
        {
            DateTime start = DateTime.UtcNow.AddDays(-1);
            DateTime end = DateTime.UtcNow;

            // GetKeys always assigns its out parameters, so the defaults above are replaced by the
            // window parsed from the string.
            HistoryReference.KeyValuePair[][] variables = GetKeys(dataIdentification, out start, out end);

            bool moreDataAvailable = true;
            bool moreDataAvailableSpecified;
            DateTime from = start;
            long read = 0;

            HistoryDbAccessService das = new HistoryDbAccessService();
            das.Url = dbParams.ServerAddress;
            List<Dictionary<DateTime, double>> values = new List<Dictionary<DateTime, double>>();
            // Result array j is stored in values[j], so result arrays are matched to key arrays by
            // position.
            for (int i = 0; i < variables.Length; i++)
            {
                values.Add(new Dictionary<DateTime, double>());
            }
            while (moreDataAvailable)
            {
                HistoryReference.ValueRecord[][] records = null;
                try
                {
                    Console.WriteLine("TorsaRix request - {0} variables", variables.Length);
                    foreach (var v in variables)
                    {
                        foreach (var pair in v)
                        {
                            Console.Write("key:{0}, value:{1}; ",pair.Key.ToString(), pair.Value.ToString());
                        }
                        Console.WriteLine();
                    }
                    Console.WriteLine("server: {0}\nname: {1}", dbParams.ServerAddress, dbParams.Credentials.Name);
                    // Offset stays 0 and count is 1000 with every Specified flag set, so each
                    // value is sent; later pages move forward by changing from instead. The
                    // moreDataAvailable returned here is replaced below.
                    records = das.GetVariablesArrayData(dbParams.Credentials, variables, from, true, end, true, 0, true, 1000, true, out moreDataAvailable, out moreDataAvailableSpecified);
                }
                catch (Exception e2)
                {
                    // After logging, the exception is rethrown, so one failed page aborts the
                    // whole read and no partial values are returned.
                    Console.WriteLine("\n\nDB2SCILAB\n\n{0}\n\n{1}\n\n{2}", e2.Message, e2.StackTrace, e2.Source);
                    throw;
                }

                // MaxValue marks that no array asked for another page.
                DateTime nextFrom = DateTime.MaxValue;
                if (records != null)
                {
                    for (int j = 0; j < records.Length; j++)
                    {
                        // Reset for each array, so the page-size test below counts only that
                        // array's records.
                        read = 0;
                        DateTime last = from;
                        ValueRecord[] rec = records[j];
                        Dictionary<DateTime, double> vals = values[j];
                        if (rec.Length > 0)
                        {
                            foreach (ValueRecord rc in rec)
                            {
                                read++;
                                // Each page restarts at a timestamp already read, so a
                                // record whose start time is already stored is skipped. A record
                                // at 10:00:00 good through 10:00:05 with Interval 1 adds five
                                // values, 10:00:00 to 10:00:04.
                                if (!vals.ContainsKey(rc.UtcTimeStamp))
                                    for (DateTime d = rc.UtcTimeStamp; d < rc.GoodThrough; d = d.AddSeconds(rc.Interval))
                                    {
                                        vals.Add(d, rc.DoubleValue);
                                    }
                                if (last < rc.UtcTimeStamp)
                                {
                                    last = rc.UtcTimeStamp;
                                }
                            }
                        }
                        // With arrays of 1000 records ending at 12:00 and 11:30, and a third of
                        // 400, the next request starts at 11:30.
                        if (read > 0 && read % 1000 == 0 && last < nextFrom)
                        {
                            nextFrom = last;
                        }
                    }
                }
                // Another request is made only when some result array holds a nonzero multiple of
                // the page size of 1000; it starts at the earliest last timestamp among those arrays.
                moreDataAvailable = nextFrom != DateTime.MaxValue; //we have alredy read all records for this moment, moveon
                if (moreDataAvailable)
                {
                    from = nextFrom;
                }
            }

            return values;
        }

        /// <summary>
        /// Returns the text after a single '=', so "from=-2" gives "-2". A part with no '=' or with
        /// several gives "???", which does not parse as a number.
        /// </summary>
        private static string GetPropValue(string prop)
        {
            string[] podelems = prop.Split('=');
            if (podelems != null && podelems.Length == 2)
            {
                return podelems[1];
            }
            return "???";
        }

    }
}
