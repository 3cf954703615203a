/*
 * Writes data point values as tab-separated text rows into history files whose names come from the
 * current UTC time and the configured period, and reads them back for a time range. SaveData
 * builds one row per save group, with the timestamp first and then one cell per configured value,
 * and adds a header row of the same column ids whenever the file or column set changes.
 * WriteFileHeader writes a header on its own. GetHistory picks files whose names fall into the
 * requested range, and GetHistoryFromFile finds the data point's column from the most recent
 * header in each file. Paging state is carried across files through ref counters. Writes and the
 * remembered last header share one lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Data.BasicDPProperties.FileHistory
{
    /// <summary>
    /// Instances keep the last header written, so one writer should serve each history folder to
    /// keep header detection consistent.
    /// </summary>
    internal class FileHistoryWriter
    {
        /// <summary>
        /// Guards both the file append and the m_LastHeaderFileName/m_LastHeader pair, so a header
        /// decision and its write cannot interleave with another save or WriteFileHeader.
        /// </summary>
        private readonly object m_FileInUseLock = new object();
        
        private bool m_ForceUseLocalTime;
        private string m_Path;
        private ProjectFileHistoryConfiguration.FileCreationPeriod m_FileCreationPeriod;
        private bool m_DataPointsLegacyIdentification;
        /// <summary>
        /// The file name and header text last written; together they decide whether SaveData must
        /// repeat the header.
        /// </summary>
        private string m_LastHeaderFileName;
        private string m_LastHeader;
        /// <summary>
        /// May be null when no logger factory is set up, hence the null-conditional calls on every
        /// use.
        /// </summary>
        private static ILogger m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<FileHistoryWriter>();

        public FileHistoryWriter(string path, bool forceUseLocalTime, ProjectFileHistoryConfiguration.FileCreationPeriod fileCreationPeriod)
        {
            // Leaves exactly one trailing separator whether the input had none or several, because
            // GetHistoryFileName appends file names by plain concatenation.
            m_Path = path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            m_ForceUseLocalTime = forceUseLocalTime;
            m_FileCreationPeriod = fileCreationPeriod;
        }

        /// <summary>
        /// Save data according to the requirements from the save group.
        /// All items from the save group should be available within the parameter with database data records. 
        /// </summary>
        /// <param name="records">Parameter with database data records.</param>
        /// <param name="group">Save group with requirements on data that should be saved within one file row.</param>
        public int SaveData(List<ValueRecord> records, SaveGroup group)
        {
            StringBuilder row = new StringBuilder();
            // The row timestamp uses local time when forced and UTC otherwise, in the same "ddMMyy
            // HH:mm:ss" format that GetHistoryFromFile parses back with ParseExact.
            row.Append(string.Format("{0}", m_ForceUseLocalTime ? DateTime.Now.ToString("ddMMyy HH:mm:ss") : DateTime.UtcNow.ToString("ddMMyy HH:mm:ss")));
            // Cells follow the order of group.ValuesToSave, which is the same order GetFileHeader
            // uses, so cell i lines up with header column i.
            foreach (FileHistorySettingsValueProperty saveValueProperty in group.ValuesToSave)
            {
                var savePropertyValue = saveValueProperty.GetTypedValue<FileHistorySettingsValue>();

                // A record matches when its first key equals the setting Id; Find returns the
                // first such record if several match.
                ValueRecord record = records.Find(n => n.Keys[0].Value == savePropertyValue.Id);
                if (record != null)
                {
                    switch (record.HistoryValueType)
                    {
                        case HistoryValueType.Boolean: row.Append(string.Format("\t{0}", record.BooleanValue)); break;
                        // Double and DateTime go through the invariant culture so the reader's
                        // invariant double.Parse accepts them; Boolean is written as True or
                        // False, which CreateValueItem maps back to 1 or 0.
                        case HistoryValueType.Double: row.Append(string.Format("\t{0}", Convert.ToString(record.DoubleValue, CultureInfo.InvariantCulture))); break;
                        case HistoryValueType.Int64: row.Append(string.Format("\t{0}", record.Int64Value)); break;
                        case HistoryValueType.DateTime: row.Append(string.Format("\t{0}", Convert.ToString(record.DateTimeValue, CultureInfo.InvariantCulture))); break;
                        case HistoryValueType.String: row.Append(string.Format("\t{0}", record.StringValue)); break;
                    }
                }
                else
                {
                    // A value with no record still gets an empty cell so the later columns keep
                    // their header positions; on reading, such a cell fails to parse as a number
                    // and yields no item.
                    row.Append(string.Format("\t"));
                }
            }

            if (!Directory.Exists(m_Path))
            {
                Directory.CreateDirectory(m_Path);
            }

            // The file name is taken once, and a header goes with the row when the file is new or
            // the group's columns differ from the header last written to that file.
            string fileName = GetHistoryFileName();
            string header = GetFileHeader(group);

            lock(m_FileInUseLock)
            {
                // A header is written when the file does not exist yet, when the period has rolled
                // over to a new file name, or when the group's column list changed since the last
                // header.
                bool writeHeader = !File.Exists(fileName) || fileName != m_LastHeaderFileName || header != m_LastHeader;
                // Append mode creates the file if needed; FileShare.Read lets GetHistoryFromFile,
                // which opens with ReadWrite sharing, read while a row is being written.
                using (StreamWriter f = new StreamWriter(new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.Read)))
                {
                    if (writeHeader)
                        f.WriteLine(header);
                    f.WriteLine(row.ToString());
                    f.Flush();
                }
                // Updated only after a successful write, so a failed append leaves the old values
                // and the header is attempted again next time.
                m_LastHeaderFileName = fileName;
                m_LastHeader = header;
            }
            
            // Returns the number of records passed in, whatever number of cells they filled;
            // SaveRecords in the engine compares it with its own count to decide success.
            return records.Count;
        }

        /// <summary>
        /// Returns file name for history saving. File name depends on m_FileCreationPeriod and current time.
        /// </summary>
        /// <returns></returns>
        private string GetHistoryFileName()
        {
            string name = "";
            // Hour gives YYYY_MM_DD_HH_long.txl, Day YYYY_MM_DD_long.txl, Month YYYY_MM_long.txl
            // and Year YYYY_long.txl, always from UTC; FileNameFallsIntoPeriod splits these names
            // on the underscore.
            switch (m_FileCreationPeriod)
            {
                case ProjectFileHistoryConfiguration.FileCreationPeriod.Day: name = string.Format("{0}{1:D4}_{2:D2}_{3:D2}_long.txl", m_Path, DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day); break;
                case ProjectFileHistoryConfiguration.FileCreationPeriod.Hour: name = string.Format("{0}{1:D4}_{2:D2}_{3:D2}_{4:D2}_long.txl", m_Path, DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, DateTime.UtcNow.Hour); break;
                case ProjectFileHistoryConfiguration.FileCreationPeriod.Month: name = string.Format("{0}{1:D4}_{2:D2}_long.txl", m_Path, DateTime.UtcNow.Year, DateTime.UtcNow.Month); break;
                case ProjectFileHistoryConfiguration.FileCreationPeriod.Year: name = string.Format("{0}{1:D4}_long.txl", m_Path, DateTime.UtcNow.Year); break;
            }
            return name;
        }

        /// <summary>
        /// Writes header into file history file. The file path is stored in variable m_Path.
        /// Parameter is save group with save group items.
        /// </summary>
        /// <param name="group"></param>
        internal void WriteFileHeader(SaveGroup group)
        {
            // Uses the same header text as SaveData, so after this call a SaveData with an
            // unchanged group into the same file adds no second header.
            string header = GetFileHeader(group);
            if (!Directory.Exists(m_Path))
            {
                Directory.CreateDirectory(m_Path);
            }

            lock (m_FileInUseLock)
            {
                // Unlike SaveData, the file name is taken inside the lock.
                string fileName = GetHistoryFileName();
                using (StreamWriter f = new StreamWriter(new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.Read)))
                {
                    f.WriteLine(header);
                    f.Flush();
                }
                m_LastHeaderFileName = fileName;
                m_LastHeader = header;
            }
        }

        private static string GetFileHeader(SaveGroup group)
        {
            // Produces "#DATE-TIME" followed by "#" plus each setting Id, tab-separated;
            // GetHistoryFromFile recognises headers by that first token and looks columns up as
            // "#" plus the data point id.
            StringBuilder headerRow = new StringBuilder();
            headerRow.Append("#DATE-TIME");
            foreach (var item in group.ValuesToSave)
            {
                var itemValue = item.GetTypedValue<FileHistorySettingsValue>();         
                headerRow.Append(string.Format("\t#{0}", itemValue.Id));
            }
            return headerRow.ToString();
        }

        /// <summary>
        /// Returns requested data from FileHistory.
        /// </summary>
        /// <param name="propertyWithHistory"></param>
        /// <param name="dataPointId"></param>
        /// <param name="utcFrom"></param>
        /// <param name="utcTo"></param>
        /// <param name="valueOffset"></param>
        /// <param name="valueCount"></param>
        /// <param name="nextValueOffset"></param>
        /// <returns></returns>
        public List<ValueItem> GetHistory(DPValueProperty propertyWithHistory, string dataPointId, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount, out int nextValueOffset)
        {
            // nextValueOffset starts at the caller's offset and grows by one per returned value,
            // so it points at the next page unless the end is reached.
            nextValueOffset = valueOffset;
            List<ValueItem> valueItems = new List<ValueItem>();
            int valuesCounter = 0;
            string fileNameSearch;
            switch (m_FileCreationPeriod)
            {
                // Every period uses the same pattern; the period is told apart only by parsing the
                // file name.
                default: fileNameSearch = "*.txl"; break;
            }

            if (Directory.Exists(m_Path))
            {
                var valueFiles = Directory.EnumerateFiles(m_Path, fileNameSearch, SearchOption.TopDirectoryOnly);
                if (valueFiles != null && valueFiles.Count() > 0)
                {
                    foreach (var file in valueFiles)
                    {
                        // Once valueCount reaches zero, later files are skipped; valueCount,
                        // nextValueOffset and valuesCounter are shared by ref across files so the
                        // offset spans the whole range, not each file.
                        if (FileNameFallsIntoPeriod(file, utcFrom, utcTo, false) && valueCount > 0)
                        {
                            valueItems.AddRange(GetHistoryFromFile(propertyWithHistory, file, dataPointId, utcFrom, utcTo, valueOffset, ref valueCount, ref nextValueOffset, ref valuesCounter));
                        }
                    }
                }
                else
                {
                    m_Logger?.LogWarning($"File history: No history files found in: {m_Path}");
                }
            }
            else
            {
                m_Logger?.LogWarning($"File history: Path not found: {m_Path}");
            }

            if (valueCount > 0)
            {
                // Fewer values than requested were found, so -1 marks that no further page exists.
                // Example: offset 10, count 5 and 12 matching values skips 10, returns 2, leaves
                // valueCount 3 and sets -1; with 20 matches it returns values 11 to 15 and
                // nextValueOffset stays 15.
                nextValueOffset = -1;
            }
            return valueItems;
        }

        /// <summary>
        /// Returns values from one file.
        /// </summary>
        /// <param name="propertyWithHistory"></param>
        /// <param name="fileName"></param>
        /// <param name="dataPointId"></param>
        /// <param name="utcFrom"></param>
        /// <param name="utcTo"></param>
        /// <param name="valueOffset"></param>
        /// <param name="valueCount"></param>
        /// <param name="nextValueOffset"></param>
        /// <param name="valuesCounter"></param>
        /// <returns></returns>
        private List<ValueItem> GetHistoryFromFile(DPValueProperty propertyWithHistory, string fileName, string dataPointId, DateTime utcFrom, DateTime utcTo, int valueOffset, ref int valueCount, ref int nextValueOffset, ref int valuesCounter)
        {
            List<ValueItem> valueItems = new List<ValueItem>();

            if (valueCount <= 0)
            {
                return valueItems;
            }

            // ReadWrite sharing lets the file be read while FileHistoryWriter keeps it open for
            // appending.
            using (var sr = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string fileRowLine;
                // Stays -1 until a header naming the data point is seen; rows under a header that
                // lacks the column are skipped until a later header brings it back.
                int dataColumn = -1;
                while ((fileRowLine = sr.ReadLine()) != null)
                {
                    // The try sits inside the loop, so a line that fails to parse is logged and
                    // skipped and reading goes on with the next line.
                    try
                    {
                        var fileRowItems = fileRowLine.Split('\t').ToList();
                        if (fileRowLine.StartsWith("#DATE-TIME"))
                        {
                            // Each header resets the column, because the column set may change
                            // partway through a file.
                            dataColumn = fileRowItems.IndexOf("#" + dataPointId);
                        }
                        else if (dataColumn > -1 && dataColumn < fileRowItems.Count)
                        {
                            var timeStamp = DateTime.ParseExact(fileRowItems[0], "ddMMyy HH:mm:ss", CultureInfo.InvariantCulture);
                            // ParseExact yields an unspecified Kind; the Kind is set to match how
                            // SaveData wrote the time so the range check below compares like with
                            // like.
                            timeStamp = new DateTime(timeStamp.Ticks, m_ForceUseLocalTime ? DateTimeKind.Local : DateTimeKind.Utc);
                            // In local mode the UTC bounds are converted to local time before
                            // comparing; otherwise the parsed UTC time is compared directly, with
                            // both bounds inclusive.
                            if ((m_ForceUseLocalTime && timeStamp >= utcFrom.ToLocalTime() && timeStamp <= utcTo.ToLocalTime()) || (!m_ForceUseLocalTime && timeStamp >= utcFrom && timeStamp <= utcTo))
                            {
                                var item = CreateValueItem(propertyWithHistory, fileRowItems[dataColumn], timeStamp);
                                if (item != null)
                                {
                                    // Only rows that produce an item count toward the offset, so
                                    // empty or unparsable cells do not use up paging positions.
                                    valuesCounter++;
                                    if (valuesCounter > valueOffset)
                                    {
                                        valueItems.Add(item);
                                        nextValueOffset++;
                                        valueCount--;
                                        if (valueCount <= 0)
                                        {
                                            // Leaves the file as soon as the page is full; the
                                            // remaining lines are not read.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        m_Logger?.LogWarning($"Exception when reading file history from: {fileName}\n{e.ToString()}");
                    }
                }
            }
            
            return valueItems;
        }

        /// <summary>
        /// Creates a value item from file data according to the value type the property accepts.
        /// </summary>
        /// <param name="propertyWithHistory"></param>
        /// <param name="data"></param>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        private ValueItem CreateValueItem(DPValueProperty propertyWithHistory, string data, DateTime timeStamp)
        {
            if (m_ForceUseLocalTime)
            {
                timeStamp = new DateTime(timeStamp.Ticks, DateTimeKind.Local);
            }
            else
            {
                timeStamp = new DateTime(timeStamp.Ticks, DateTimeKind.Utc);
            }

            ValueItem valueItem = null;
            // Numeric properties are tried first; a property accepting neither double nor string
            // gets no item.
            if (propertyWithHistory.CanSetType(typeof(double)))
            {
                try
                {
                    // Both timestamps are the UTC form of the row time; the 60 is passed as is.
                    // Boolean columns are written as True or False and read back as 1 or 0.
                    valueItem = new ValueItem(timeStamp.ToUniversalTime(), timeStamp.ToUniversalTime(), 60, bool.TryParse(data, out bool boolValue) ? (boolValue ? 1 : 0) : double.Parse(data, CultureInfo.InvariantCulture));
                }
                catch { }
            }
            else if (propertyWithHistory.CanSetType(typeof(string)))
            {
                try
                {
                    // Whitespace is trimmed, and an empty cell still yields an item with an empty
                    // string here, unlike the numeric branch.
                    valueItem = new ValueItem(timeStamp.ToUniversalTime(), timeStamp.ToUniversalTime(), 60, data.Trim());
                }
                catch { }
            }

            return valueItem;
        }

        /// <summary>
        /// Returns if file with name validates for period of time between utcFrom and utcTo.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="utcFrom"></param>
        /// <param name="utcTo"></param>
        /// <returns></returns>
        private bool FileNameFallsIntoPeriod(string fileName, DateTime utcFrom, DateTime utcTo, bool stickToFileCreationPeriod)
        {
            int year = -1;
            int month = -1;
            int day = -1;
            int hour = -1;
            // Example: a Day file name splits into year, month, day and "long.txl"; the fourth
            // part fails TryParse so hour stays -1. A Month file has only three parts, so parsing
            // the missing fourth throws, is caught, and the later parts stay -1.
            string[] nameParams = Path.GetFileName(fileName).Split('_');
            try
            {
                if (!int.TryParse(nameParams[0], out year))
                {
                    year = -1;
                }

                if (!int.TryParse(nameParams[1], out month))
                {
                    month = -1;
                }

                if (!int.TryParse(nameParams[2], out day))
                {
                    day = -1;
                }

                if (!int.TryParse(nameParams[3], out hour))
                {
                    hour = -1;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                DateTime fileDateFrom;
                DateTime fileDateTo;
                // GetHistory passes false, so the range comes from whichever name parts parsed;
                // the true branch instead derives the range from m_FileCreationPeriod.
                if (stickToFileCreationPeriod)
                {
                    switch (m_FileCreationPeriod)
                    {
                        case ProjectFileHistoryConfiguration.FileCreationPeriod.Day:
                            {
                                fileDateFrom = new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);
                                fileDateTo = new DateTime(year, month, day, 23, 59, 59, DateTimeKind.Utc);
                                break;
                            }
                        case ProjectFileHistoryConfiguration.FileCreationPeriod.Hour:
                            {
                                fileDateFrom = new DateTime(year, month, day, hour, 0, 0, DateTimeKind.Utc);
                                fileDateTo = new DateTime(year, month, day, hour, 59, 59, DateTimeKind.Utc);
                                break;
                            }
                        case ProjectFileHistoryConfiguration.FileCreationPeriod.Month:
                            {
                                int dateToYear;
                                int dateToMonth;
                                GetNextMonth(year, month, out dateToYear, out dateToMonth);
                                fileDateFrom = new DateTime(year, month, 1, 0, 0, 0, DateTimeKind.Utc);
                                // The month ends one second before the first day of the next
                                // month, as worked out by GetNextMonth, so month length and
                                // December need no special case.
                                fileDateTo = new DateTime(dateToYear, dateToMonth, 1, 0, 0, 0, DateTimeKind.Utc).Subtract(TimeSpan.FromSeconds(1));
                                break;
                            }
                        case ProjectFileHistoryConfiguration.FileCreationPeriod.Year:
                            {
                                fileDateFrom = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                                fileDateTo = new DateTime(year, 12, 31, 23, 59, 59, DateTimeKind.Utc);
                                break;
                            }
                        default:
                            return false;
                    }
                }
                else
                {
                    // Missing parts widen the range. A Day name gives 00:00:00 to 23:59:59 of that
                    // day; a Month name gives the 1st to the last day found by DaysInMonth; a Year
                    // name gives 1 Jan to 31 Dec. A name whose year does not parse falls back to
                    // the year 1970.
                    fileDateFrom = new DateTime((year > 0 ? year : 1970), (month > 0 ? month : 1), (day > 0 ? day : 1), (hour > -1 ? hour : 0), 0, 0);
                    fileDateTo = new DateTime((year > 0 ? year : 1970), (month > 0 ? month : 12), (day > 0 ? day : DateTime.DaysInMonth((year > 0 ? year : 1970), (month > 0 ? month : 12))), (hour > -1 ? hour : 23), 59, 59);
                }

                // When utcFrom is not after utcTo, the four clauses together are true exactly when
                // the file range and the requested range share at least one instant, touching ends
                // included; DateTime comparison uses ticks only, so the differing Kinds do not
                // matter.
                if ((fileDateFrom <= utcFrom && fileDateTo >= utcTo) ||
                    (fileDateFrom >= utcFrom && fileDateTo <= utcTo) ||
                    (fileDateFrom <= utcFrom && fileDateTo <= utcTo && fileDateTo >= utcFrom) ||
                    (fileDateFrom >= utcFrom && fileDateFrom <= utcTo && fileDateTo >= utcTo))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
            }

            // An invalid date built from the name, such as month 13, throws in the DateTime
            // constructor and lands here, so the file is skipped.
            return false;
        }

        /// <summary>
        /// Next month from year and month parameter.
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="nextYear"></param>
        /// <param name="nextMonth"></param>
        private static void GetNextMonth(int year, int month, out int nextYear, out int nextMonth)
        {
            // December rolls over to January of the following year; any other month just advances
            // by one.
            if (month == 12)
            {
                nextMonth = 1;
                nextYear = year + 1;
            }
            else
            {
                nextMonth = month + 1;
                nextYear = year;
            }
        }
    }
}
