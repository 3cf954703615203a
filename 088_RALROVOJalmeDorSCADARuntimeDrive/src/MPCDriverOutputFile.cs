/*
 * Describes one output file of the solver exchange and fills its text template with live values
 * before writing it. A template is either a database query marked by a DB2SCILAB: prefix, which is
 * exported as a binary table, or text holding {name} placeholders for single values and
 * placeholders such as {{a};{b}} for time series. ParseVariablesList sorts placeholders into these
 * two kinds. SolveTimeSeries expands each series template from TPG variables, weather forecasts or
 * database history, and SolveActualValues then substitutes current values. The output format
 * follows the driver's TimeSeriesExportType, and the parent driver must be set before Write runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.TorsaRix;
using RALROVO.AlvoTix.Engine.Shared.Configuration;

using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.RcWeather;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MPC
{
    //
    // This part of driver implemetetion contains just configuration and its supporting classes and methods

    // an class to describe one output file
    public class MPCDriverOutputFile
    {
        private String m_FileName;
        private String m_WriteTemplate;
        /// <summary>
        /// When true, Write adds to the end of an existing file; when false, it replaces the file's
        /// contents.
        /// </summary>
        private Boolean m_Append = false;

        public String WriteTemplate
        {
            get { return m_WriteTemplate; }
            set { m_WriteTemplate = value; }
        }

        public String FileName
        {
            get { return m_FileName; }
            set { m_FileName = value; }
        }

        public Boolean Append
        {
            get { return m_Append; }
            set { m_Append = value; }
        }

        /// <summary>
        /// Leaves the parent driver null, so SetParentDriver must be called before Write, which
        /// reads the parent's parameters.
        /// </summary>
        public MPCDriverOutputFile()
            : this(null)
        { }

        public MPCDriverOutputFile(MPCDriverImplementation parentDriver)
        {
            m_WriteTemplate = "{variable}";
            m_FileName = "unknown";
            m_ParentDriver = parentDriver;
        }

        /// <summary>
        /// Source of the prediction horizon, period, export type and weather and database
        /// parameters; they are read again on every Write.
        /// </summary>
        private MPCDriverImplementation m_ParentDriver;
        public void SetParentDriver(MPCDriverImplementation parentDriver)
        {
            m_ParentDriver = parentDriver;
        }

        /// <summary>
        /// Produces the file for one run. A DB2SCILAB: template sends the text after its
        /// 10-character prefix to the database as a history query and writes the result as a binary
        /// table. Otherwise, series placeholders are solved before single values, so whole series
        /// templates are gone before names are substituted one by one. Without driver parameters,
        /// series stay unresolved and single values use CSV form. Returns false only when the text
        /// file cannot be written; the binary path reports its own errors and returns true.
        /// </summary>
        public Boolean Write(VariablesStorage vStorage, MPCHwAddrParametersMain driverParams)
        {
            String text2write = m_WriteTemplate;
            MPCDriverParameters driverParameters = m_ParentDriver.DriverParameters as MPCDriverParameters;

            // handle "direct database export"
            if (text2write.StartsWith("DB2SCILAB:"))
            {
                if (driverParameters != null)
                {
                    List<Dictionary<DateTime, double>> dbVals = TorsaRixImplementation.GetHistoryData(driverParameters.DbParameters, text2write.Substring(10));
                    WriteDbValsToStringInScilabFormat(dbVals, m_FileName);
                }
            }
            else
            {
                // examine contents of the writing template, get lists of actual values and time series
                List<string>[] lists = ParseVariablesList(m_WriteTemplate);

                // get and replace time series variables
                if (driverParameters != null)
                    text2write = SolveTimeSeries(vStorage, text2write, lists[1], driverParameters.PredictionHorizon, driverParameters.Period, driverParameters.TSeriesExportType);

                // get and replace actual values variables
                text2write = SolveActualValues(vStorage, text2write, lists[0], driverParameters != null ? driverParameters.TSeriesExportType : MPCDriverOutputFile.TimeSeriesExportType.CSV);

                // try to write the string to the given file
                try
                {
                    // With m_Append false, the StreamWriter creates or truncates the file; with
                    // true, it writes after the existing content.
                    using (TextWriter sw = new StreamWriter(m_FileName, m_Append))
                    {
                        sw.Write(text2write);
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces each single-value placeholder whose variable is found. Names that match no
        /// variable stay in the text as {name}.
        /// </summary>
        private String SolveActualValues(VariablesStorage vStorage, String text2write, List<string> actValList, MPCDriverOutputFile.TimeSeriesExportType exportType)
        {
            foreach (string varName in actValList)
            {
                VariableItem vi = MPCDriverImplementation.FindVariable(vStorage, MPCDriverInputFile.TruncateVariablePrefix(varName));
                if (vi != null)
                {
                    text2write = ReplaceVaribleByItsValue(text2write, varName, VariableItemToString(vi), exportType);
                }
            }
            return text2write;
        }

        /// <summary>
        /// DateTime values use the current culture's default format. Everything else becomes a
        /// two-decimal invariant number, so 3.14159 turns into "3.14".
        /// </summary>
        private String VariableItemToString(VariableItem vi)
        {
            if (vi.EngineVariable.UnderlyingType == typeof(DateTime))
            {
                return vi.EngineVariable.GetValue().ToString();
            }
            else
            {
                return vi.EngineVariable.GetDoubleValue().ToString("F2", CultureInfo.InvariantCulture);
            }
        }

        private String ReplaceVaribleByItsValue(String source, String var, String val)
        {
            return ReplaceVaribleByItsValue(source, var, val, MPCDriverOutputFile.TimeSeriesExportType.CSV);
        }

        /// <summary>
        /// Replaces {var} with the value: as-is for CSV, or for YAML as a pair stamped with the
        /// current local time in round-trip format, e.g. [!!timestamp '&lt;now&gt;', 3.14]. The
        /// source is returned unchanged when the bare name does not occur in it.
        /// </summary>
        private String ReplaceVaribleByItsValue(String source, String var, String val, MPCDriverOutputFile.TimeSeriesExportType exportType)
        {
            if (source.Contains(var))
            {
                String target = String.Format("{{{0}}}", var);
                String result = source;

                switch (exportType)
                {
                    case TimeSeriesExportType.CSV:
                        result = source.Replace(target, val);
                        break;
                    case TimeSeriesExportType.YAML:
                        result = source.Replace(target, String.Format("[!!timestamp '{0}', {1}]", DateTime.Now.ToString("o"), val.ToString(CultureInfo.InvariantCulture)));
                        break;
                }

                return result;
            }

            return source;
        }

        /// <summary>
        /// Expands each series template. The template's inner placeholders are parsed as names,
        /// each name gets a series keyed by time, and the whole {template} is replaced by the
        /// rendered CSV lines or YAML list. Names ending in TPG_default use the TPG schedule, W:
        /// names use the weather service, and D: names use database history; unknown names get an
        /// empty series. A database name replaces the whole template at once with a tab-separated
        /// table, so the later replacement for that template has nothing left to match.
        /// </summary>
        private String SolveTimeSeries(VariablesStorage vStorage, String text2write, List<string> list, double horizon, double period, MPCDriverOutputFile.TimeSeriesExportType exportType)
        {
            // for all found variable template
            foreach (String varTemplate in list)
            {
                // divide variable template into individual variables
                List<String> vars = ParseVariablesList(varTemplate)[0];

                // for all variables collect its time series
                Dictionary<string, Dictionary<DateTime, double>> valsList = new Dictionary<string, Dictionary<DateTime, double>>();

                foreach (String var in vars)
                {
                    Dictionary<DateTime, double> vals = null;
                    MPCDriverParameters driverParameters = m_ParentDriver.DriverParameters as MPCDriverParameters;

                    switch (GetTimeSerieType(var))
                    {
                        case TimeSerieType.TPG:
                            VariableItem vi = MPCDriverImplementation.FindVariable(vStorage, MPCDriverInputFile.TruncateVariablePrefix(var));
                            if (vi != null)
                            {
                                vals = GetTimeSerieFromTPG(vi, horizon, period);
                            }
                            break;
                        case TimeSerieType.weather:
                            if ((m_ParentDriver != null) && (driverParameters != null) && (driverParameters.WeatherParameters != null))
                            {
                                int valuesCount = 0;
                                DateTime stamp = DateTime.Now;
                                Console.WriteLine("MPC  {0}  GetWeatherDataInterval requesting {1} with timeout {2}", DateTime.Now.ToString(), MPCDriverInputFile.TruncateVariablePrefix(var), RcWeatherImplementation.TimeOut.ToString());
                                // Requests values from now (UTC) to horizon hours ahead, with the
                                // step passed as period × 60. Period counts minutes, as in
                                // GetTimeSerieFromTPG, so a 15-minute period passes 900.
                                vals = RcWeatherImplementation.GetWeatherDataInterval(driverParameters.WeatherParameters, MPCDriverInputFile.TruncateVariablePrefix(var), DateTime.UtcNow, DateTime.UtcNow.AddHours(horizon), period * 60.0, out valuesCount);
                                Console.WriteLine("MPC  {0}  GetWeatherDataInterval - {2} values recieved in {1} ms", DateTime.Now.ToString(), (new TimeSpan(DateTime.Now.Ticks - stamp.Ticks)).Milliseconds, vals.Count);
                            }
                            break;
                        case TimeSerieType.database:
                            if ((driverParameters != null) && (driverParameters.DbParameters != null))
                            {
                                List<Dictionary<DateTime, double>> dbVals = TorsaRixImplementation.GetHistoryData(driverParameters.DbParameters,
                                    MPCDriverInputFile.TruncateVariablePrefix(var));
                                text2write = text2write.Replace(String.Format("{{{0}}}", varTemplate), WriteDbValsToString(dbVals));
                            }
                            break;

                        case TimeSerieType.unknown:
                        default:
                            vals = new Dictionary<DateTime, double>();
                            break;
                    }

                    // A name that appears twice in one template keeps its first series. Missing
                    // series are stored as empty, so the renderers find an entry for every name.
                    if (!valsList.ContainsKey(var))
                        valsList.Add(var, vals ?? new Dictionary<DateTime, double>());
                }

                // put the time series into output template
                String target = String.Format("{{{0}}}", varTemplate);
                String result = ReplaceVariablesByTimeSerie(varTemplate, vars, valsList, exportType);

                // put the results into output template
                text2write = text2write.Replace(target, result);
            }

            return text2write;
        }

        /// <summary>
        /// Returns the same 24 bytes whatever the argument; WriteDbValsToStringInScilabFormat
        /// writes them first as the table header.
        /// </summary>
        byte[] Str2Code(String s)
        {
            List<Byte> intl = new List<Byte> { 13, 10, 29, 10 };
            Byte[] cs = new Byte[24];
            for (int i = 0; i < 24; i++)
            {
                cs[i] = i < intl.Count ? intl[i] : (byte)40;
            }
            return cs;
        }

        /// <summary>
        /// Writes database history as a binary table. After the header come the Int32 values 1, the
        /// column count (one time column plus one per series), the row count and 0. Then each row
        /// holds the Unix seconds followed by each series' value, or NaN where a series has none at
        /// that time. FileMode.Create replaces an existing file. Errors are printed to the console
        /// and swallowed, so a partly written file can remain.
        /// </summary>
        private void WriteDbValsToStringInScilabFormat(List<Dictionary<DateTime, double>> vals, String fileName)
        {
            try
            {
                FileStream outFileStream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);

                double d = double.MinValue;
                double t;
                List<DateTime> allTimes = MergeTimes(vals);
                List<KeyValuePair<double, DateTime>> trimmedtimes = new List<KeyValuePair<double, DateTime>>();
                // The merged times are sorted, so keeping only strictly increasing whole-second
                // stamps drops any time that falls in an already used second. For example,
                // 10:00:00.2 and 10:00:00.7 give the same second and only the first is kept;
                // values stored only under the dropped time do not reach the file.
                foreach (DateTime time in allTimes)
                {
                    t = (ConvertToUnixTimestamp(time));
                    if (t > d)
                    {
                        trimmedtimes.Add(new KeyValuePair<double, DateTime>(t, time));
                    }
                    d = t;
                }
                Console.WriteLine("Values: {0}   Unique values: {1}   File 2 write 2: {2}", allTimes.Count, trimmedtimes.Count, fileName);
                using (BinaryWriter writer = new BinaryWriter(outFileStream))
                {
                    writer.Write(Str2Code("data"));
                    writer.Write((Int32)1);
                    writer.Write((Int32)(vals.Count + 1));
                    writer.Write((Int32)(trimmedtimes.Count));
                    writer.Write((Int32)(0));
                    foreach (KeyValuePair<double, DateTime> time in trimmedtimes)
                    {
                        writer.Write(((Double)time.Key));
                        foreach (Dictionary<DateTime, double> hist in vals)
                        {
                            if (hist.ContainsKey(time.Value))
                            {
                                writer.Write(hist[time.Value]);
                            }
                            else
                            {
                                writer.Write(double.NaN);
                            }
                        }
                    }
                }
                outFileStream.Close();
            }
            catch (Exception exc)
            {
                Console.WriteLine("{0}\n{1}", exc.Message, exc.StackTrace);
            }
        }

        /// <summary>
        /// Renders history as text with one line per merged time: the Unix seconds and a tab, then
        /// each series' value followed by a tab, leaving an empty field where a series lacks that
        /// time. For example, with two series of which only the first has a value, a line is
        /// "1700000000\t1.5\t\t\n". Times sharing a second are not merged here.
        /// </summary>
        private String WriteDbValsToString(List<Dictionary<DateTime, double>> vals)
        {
            List<DateTime> allTimes = MergeTimes(vals);
            string result = "";

            foreach (DateTime time in allTimes)
            {
                result += String.Format("{0}\t", ConvertToUnixTimestamp(time).ToString());
                foreach (Dictionary<DateTime, double> hist in vals)
                {
                    if (hist.ContainsKey(time))
                    {
                        result += (hist[time]).ToString();
                    }
                    result += "\t";
                }
                result += "\n";
            }

            return result;
        }

        /// <summary>
        /// Collects the distinct times of all series into one ascending list, which both database
        /// outputs use as their row axis.
        /// </summary>
        private static List<DateTime> MergeTimes(List<Dictionary<DateTime, double>> vals)
        {
            List<DateTime> result = new List<DateTime>();

            foreach (Dictionary<DateTime, double> hist in vals)
            {
                foreach (KeyValuePair<DateTime, double> time in hist)
                {
                    if (!result.Contains(time.Key))
                        result.Add(time.Key);
                }
            }
            result.Sort();

            return result;
        }

        /// <summary>
        /// Prefixes that GetTimeSerieType uses to choose the weather or database source for a
        /// series name.
        /// </summary>
        public static readonly String WeatherPrefix = "W:";
        public static readonly String SchemaPrefix = "S:";
        public static readonly String DatabasePrefix = "D:";

        private String ReplaceVariablesByTimeSerie(String tser, List<String> varsList, Dictionary<string, Dictionary<DateTime, double>> vals, MPCDriverOutputFile.TimeSeriesExportType exportType)
        {
            switch (exportType)
            {
                case TimeSeriesExportType.CSV:
                    return ReplaceVariablesByTimeSerieCVS(tser, varsList, vals);
                case TimeSeriesExportType.YAML:
                    return ReplaceVariablesByTimeSerieYAML(tser, varsList, vals);
                default:
                    return tser;
            }
        }

        /// <summary>
        /// Renders a series template as CSV lines. Line i is the template with each name's i-th
        /// value; names whose series has run out get "0"; the loop stops at the first index where
        /// every series has run out. For example, a with 3 values and b with 2 give three lines,
        /// and the third has b = 0. Series values use the current culture's default double format,
        /// unlike the two-decimal invariant single values.
        /// </summary>
        private String ReplaceVariablesByTimeSerieCVS(String tser, List<String> varsList, Dictionary<string, Dictionary<DateTime, double>> vals)
        {
            String result = "";
            bool finished = false;
            int i = 0;

            // prepare data - try to get a better performance
            Dictionary<string, double[]> data = new Dictionary<string, double[]>();

            foreach (String var in varsList)
            {
                double[] data_i = new double[vals[var].Count];
                vals[var].Values.CopyTo(data_i, 0);
                data.Add(var, data_i);
            }

            // put a list of time series into the template line by line
            while (!finished)
            {
                String result_line = tser;
                finished = true;
                foreach (String var in varsList)
                {
                    if (i < vals[var].Count)
                    {
                        result_line = ReplaceVaribleByItsValue(result_line, var, data[var][i].ToString());
                        finished = false;
                    }
                    else
                    {
                        result_line = ReplaceVaribleByItsValue(result_line, var, "0");
                    }
                }
                if (!finished)
                    result += result_line;
                i++;
            }

            return result;
        }

        /// <summary>
        /// Renders only the first name in varsList that occurs in the template. Its {name} becomes
        /// a comma-joined list of [!!timestamp 'time', value] pairs, and the whole result is
        /// wrapped in brackets, so template {name} with two points gives [[…],[…]]. Other names
        /// stay unsubstituted. Returns an empty string when no name occurs.
        /// </summary>
        private String ReplaceVariablesByTimeSerieYAML(String tser, List<String> varsList, Dictionary<string, Dictionary<DateTime, double>> vals)
        {
            foreach (string var in varsList)
            {
                if (tser.Contains(var))
                {
                    string target = String.Format("{{{0}}}", var);

                    String[] timeValPair = new string[vals[var].Count];

                    int i = 0;
                    foreach (KeyValuePair<DateTime, double> timeVal in vals[var])
                    {
                        timeValPair[i++] = String.Format("[!!timestamp '{0}', {1}]", timeVal.Key.ToString("o"), timeVal.Value.ToString(CultureInfo.InvariantCulture));
                    }

                    string result = String.Format("[{0}]", tser.Replace(target, String.Join(",", timeValPair)));

                    return result;
                }
            }
            return "";
        }

        /// <summary>
        /// The Kind is unspecified, and DateTime subtraction ignores Kind, so a local time is
        /// measured as if it were UTC.
        /// </summary>
        private static readonly DateTime UnixTimestampOrigin = new DateTime(1970, 1, 1, 0, 0, 0);

        /// <summary>
        /// Whole seconds since UnixTimestampOrigin, with the cast truncating the fraction: 1 minute
        /// 30.9 seconds after the origin gives 90.
        /// </summary>
        private static long ConvertToUnixTimestamp(DateTime date)
        {
            return (long)((date - UnixTimestampOrigin)).TotalSeconds;
        }


        /// <summary>
        /// Samples the TPG value from now (UTC) for horizon hours in steps of period minutes. The
        /// schedule is evaluated at local time, but the keys stay in UTC. For example, horizon 1
        /// and period 15 give four points at +0, +15, +30 and +45 minutes. A positive period is
        /// needed for the loop to advance.
        /// </summary>
        private Dictionary<DateTime, double> GetTimeSerieFromTPG(VariableItem vi, double horizon, double period)
        {
            Dictionary<DateTime, double> vals = new Dictionary<DateTime, double>();
            TPGValue tpg = (TPGValue)vi.EngineVariable.GetValue();
            DateTime horBegin = DateTime.Now.ToUniversalTime();

            for (DateTime step = horBegin; step < horBegin.AddHours(horizon); step = step.AddMinutes(period))
            {
                tpg.SetCurrentValues(step.ToLocalTime());
                vals.Add(step, tpg.CurrentValues.DoubleValue);
            }

            return vals;
        }

        private enum TimeSerieType { database, weather, TPG, unknown };
        public enum TimeSeriesExportType { CSV, YAML }
        /// <summary>
        /// Checks the weather prefix first, then the database prefix, then the TPG_default suffix,
        /// so "W:x_TPG_default" counts as weather.
        /// </summary>
        private TimeSerieType GetTimeSerieType(string var)
        {
            if (var.StartsWith(MPCDriverOutputFile.WeatherPrefix))
            {
                return TimeSerieType.weather;
            }

            if (var.StartsWith(MPCDriverOutputFile.DatabasePrefix))
            {
                return TimeSerieType.database;
            }

            if (var.EndsWith("TPG_default"))
            {
                return TimeSerieType.TPG;
            }

            return TimeSerieType.unknown;
        }

        // Separates the template into individual variables
        private List<string>[] ParseVariablesList(String text2parse)
        {
            // At each "{", the first alternative takes a brace-free name up to "}" as a single
            // value. Otherwise the greedy second alternative takes everything up to the last "}"
            // on that line as a series template, because "." does not cross newlines. So "a={x}
            // b={{y};{z}}" gives the single name x and the series template "{y};{z}", and a single
            // placeholder after a series on the same line is taken into that series. Index 0 of
            // the result holds the single names and index 1 the series templates.
            Regex varsRegEx = new Regex(@"{(?:(?<actval>[^{}]*)|(?<timeser>.*))}", RegexOptions.Multiline);
            MatchCollection matches = varsRegEx.Matches(text2parse);

            var actValsList = new List<String>();       // actual values
            var tserList = new List<String>();          // time series

            foreach (Match match in matches)
            {
                if (match.Groups["actval"].Success && match.Groups["actval"].Captures[0] != null)
                {
                    actValsList.Add(match.Groups["actval"].Captures[0].Value);
                }

                if (match.Groups["timeser"].Success && match.Groups["timeser"].Captures[0] != null)
                {
                    tserList.Add(match.Groups["timeser"].Captures[0].Value);
                }
            }

            return new List<String>[2] { actValsList, tserList };
        }

        public override string ToString()
        {
            return m_FileName;
        }

        /// <summary>
        /// Copies the settings into a new object that shares the same parent driver.
        /// </summary>
        public MPCDriverOutputFile Clone()
        {
            MPCDriverOutputFile clone = new MPCDriverOutputFile(m_ParentDriver);
            clone.Append = this.Append;
            clone.FileName = this.FileName;
            clone.WriteTemplate = this.WriteTemplate;

            return clone;
        }
    }
}
