/*
 * Appends timestamped, tab-separated rows of history values to text files, and reads one data
 * point's values back from them. File names follow the UTC clock and a day, hour, month or year
 * period. SaveData writes one column per group entry, in the order GetFileHeader names them. It
 * writes a header line before the row whenever the target file or the column set changes.
 * GetHistory picks files by name and lets FileNameFallsIntoPeriod test each against the query
 * range. GetHistoryFromFile then finds the column through the latest header line and turns cells
 * into ValueItem objects, with paging state passed between them by reference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using RALROVO.AlarmServer.Shared;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Utilities;
using RALROVO.Core.Simulation;
using RALROVO.SCADA.Backend.Shared;
using RALROVO.SCADA.Backend.Shared.Utility;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.AlarmSystem;
using RALROVO.SCADA.Shared.Automation;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.MathFormulas;
using RALROVO.Db.Server.Shared;
using System.Collections.Concurrent;

namespace RALROVO.SCADA.Data.BasicDPProperties.FileHistory
{
    class FileHistoryWriter
    {
        /// <summary>
        /// Held while appending to a file and while reading or updating the last-written header
        /// pair, so for concurrent SaveData calls the header decision and the write happen as one
        /// step.
        /// </summary>
        private object m_FileInUseLock = new object();
        /// <summary>
        /// When true, row timestamps are written and read back in local time; file names and file
        /// period ranges still use UTC.
        /// </summary>
        private bool m_ForceUseLocalTime;
        private string m_Path;
        private ProjectFileHistoryConfiguration.FileCreationPeriod m_FileCreationPeriod;
        private bool m_DataPointsLegacyIdentification;
        /// <summary>
        /// Together with m_LastHeader, records the file and header last written by SaveData. Both
        /// start null, so the first call in a process writes a header even into an existing file;
        /// the reader copes because every header line resets its column lookup.
        /// </summary>
        private string m_LastHeaderFileName;
        private string m_LastHeader;


        public FileHistoryWriter(string path, bool forceUseLocalTime, ProjectFileHistoryConfiguration.FileCreationPeriod fileCreationPeriod)
        {
            // TrimEnd strips every trailing separator before one is appended, so names can be
            // joined by plain concatenation; a path ending in two separators ends in exactly one
            // afterwards.
            m_Path = path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            m_ForceUseLocalTime = forceUseLocalTime;
            m_FileCreationPeriod = fileCreationPeriod;
        }


        /// <summary>
        /// Builds the whole row before touching the disk. The result is the number of records
        /// passed in, not the number of columns that received a value.
        /// </summary>
        public int SaveData(List<ValueRecord> records, SaveGroup group)
        {
            StringBuilder sb = new StringBuilder();
            // First column; the format "ddMMyy HH:mm:ss" must match the ParseExact pattern in
            // GetHistoryFromFile.
            sb.Append(string.Format("{0}", m_ForceUseLocalTime ? DateTime.Now.ToString("ddMMyy HH:mm:ss") : DateTime.UtcNow.ToString("ddMMyy HH:mm:ss")));

            foreach (FileHistorySettingsValueProperty property in group.ValuesToSave)
            {
                FileHistorySettingsValue fileHistorySettingsValue = property.GetTypedValue<FileHistorySettingsValue>();
                // A record is matched to a column by its first key's value; if several records
                // share that id, only the first in the list is written.
                ValueRecord record = records.Find(n => n.Keys[0].Value == fileHistorySettingsValue.Id);
                if (record != null)
                {
                    switch (record.HistoryValueType)
                    {
                        case HistoryValueType.Boolean:
                            // A Boolean column is written as True or False, which CreateValueItem
                            // reads back as 1 or 0 for a property that accepts double.
                            sb.Append(string.Format("\t{0}", record.BooleanValue));
                            break;
                        case HistoryValueType.Double:
                            // Invariant culture keeps '.' as the decimal separator, which
                            // ParseHistoryDouble expects when reading back.
                            sb.Append(string.Format("\t{0}", Convert.ToString(record.DoubleValue, CultureInfo.InvariantCulture)));
                            break;
                        case HistoryValueType.Int64:
                            sb.Append(string.Format("\t{0}", record.Int64Value));
                            break;
                        case HistoryValueType.DateTime:
                            sb.Append(string.Format("\t{0}", Convert.ToString(record.DateTimeValue, CultureInfo.InvariantCulture)));
                            break;
                        case HistoryValueType.XmlDocument:
                        case HistoryValueType.String:
                        case HistoryValueType.Guid:
                            sb.Append(string.Format("\t{0}", record.StringValue));
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // A group entry without a record still gets its tab, so later columns stay
                    // aligned with the header; reading that empty cell back fails to parse and the
                    // value is dropped.
                    sb.Append(string.Format("\t", new object[0]));
                }
            }

            if (!Directory.Exists(m_Path))
                Directory.CreateDirectory(m_Path);

            // The file name is taken once, and a header is written with the row when the file is
            // new or the group columns differ from the header last written to that file.
            string fileName = GetHistoyFileName();
            string header = GetFileHeader(group);

            lock (m_FileInUseLock)
            {
                // Example: two calls in the same period with the same group write the header once.
                // Switching to a group with a different column list, or crossing into a new period
                // file, writes a fresh header first.
                bool writeHeader = !File.Exists(fileName) || fileName != m_LastHeaderFileName || header != m_LastHeader;
                // FileMode.Append creates the file when it is missing; FileShare.Read lets readers
                // open it while it is being appended to.
                using (StreamWriter sr = new StreamWriter(new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.Read)))
                {
                    if (writeHeader)
                        sr.WriteLine(header);
                    sr.WriteLine(sb.ToString());
                }
                // Updated only after the row is written and still inside the lock, so the next
                // caller compares against what is really in the file.
                m_LastHeaderFileName = fileName;
                m_LastHeader = header;
            }
            return records.Count;
        }

        /// <summary>
        /// Builds the path plus a name of four-digit year and two-digit month, day and hour joined
        /// by underscores and ending "_long.txl"; an Hour period gives "yyyy_MM_dd_HH_long.txl". It
        /// always reads UTC, even with m_ForceUseLocalTime set, so the file a row lands in follows
        /// the UTC clock while the row's own timestamp may be local. A period outside the four
        /// cases yields an empty name.
        /// </summary>
        private string GetHistoyFileName()
        {
            string fileName = "";
            switch (m_FileCreationPeriod)
            {
                case ProjectFileHistoryConfiguration.FileCreationPeriod.Day:
                    fileName = String.Format("{0}{1:D4}_{2:D2}_{3:D2}_long.txl", m_Path,
                            DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day);
                    break;
                case ProjectFileHistoryConfiguration.FileCreationPeriod.Hour:
                    fileName = String.Format("{0}{1:D4}_{2:D2}_{3:D2}_{4:D2}_long.txl", m_Path,
                            DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, DateTime.UtcNow.Hour);
                    break;
                case ProjectFileHistoryConfiguration.FileCreationPeriod.Month:
                    fileName = String.Format("{0}{1:D4}_{2:D2}_long.txl", m_Path,
                        DateTime.UtcNow.Year, DateTime.UtcNow.Month);
                    break;
                case ProjectFileHistoryConfiguration.FileCreationPeriod.Year:
                    fileName = String.Format("{0}{1:D4}_long.txl", m_Path,
                        DateTime.UtcNow.Year);
                    break;
            }

            return fileName;
        }

        /// <summary>
        /// Writes the same line GetFileHeader builds to the current period file, unconditionally.
        /// It does not update m_LastHeaderFileName or m_LastHeader, so a following SaveData still
        /// makes its own header decision.
        /// </summary>
        internal void WriteFileHeader(SaveGroup group)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("#DATE-TIME");

            foreach (FileHistorySettingsValueProperty property in group.ValuesToSave)
            {
                FileHistorySettingsValue fileHistorySettingsValue = property.GetTypedValue<FileHistorySettingsValue>();
                sb.Append(string.Format("\t#{0}", fileHistorySettingsValue.Id));
            }

            if (!Directory.Exists(m_Path))
                Directory.CreateDirectory(m_Path);



            lock (m_FileInUseLock)
            {
                using (StreamWriter sr = new StreamWriter(new FileStream(GetHistoyFileName(), FileMode.Append, FileAccess.Write, FileShare.Read)))
                {
                    sr.WriteLine(sb.ToString());
                }
            }
        }

        /// <summary>
        /// Returns up to valueCount values of one data point inside the inclusive range, skipping
        /// the first valueOffset matches across all files. nextValueOffset ends as valueOffset plus
        /// the number returned when the request was filled, or -1 when fewer values existed.
        /// Example: offset 10, count 5, with 5 found gives 15; with 3 found gives -1. A count of
        /// zero reads no file and returns the offset unchanged.
        /// </summary>
        public List<ValueItem> GetHistory(DPValueProperty propertyWithHistory, string dataPointId, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount, out int nextValueOffset)
        {
            nextValueOffset = valueOffset;
            List<ValueItem> retList = new List<ValueItem>();
            string filePattern;
            // Each '?' stands for one character of the name GetHistoyFileName creates for the
            // configured period.
            switch (m_FileCreationPeriod)
            {
                case ProjectFileHistoryConfiguration.FileCreationPeriod.Day:
                    filePattern = "????_??_??_long.txl";
                    break;
                case ProjectFileHistoryConfiguration.FileCreationPeriod.Hour:
                    filePattern = "????_??_??_??_long.txl";
                    break;
                case ProjectFileHistoryConfiguration.FileCreationPeriod.Month:
                    filePattern = "????_??_long.txl";
                    break;
                case ProjectFileHistoryConfiguration.FileCreationPeriod.Year:
                    filePattern = "????_long.txl";
                    break;
                default:
                    filePattern = "*.txl";
                    break;
            }
            int valuesCounter = 0;
            // Files are processed in the order the directory enumeration returns them, with no
            // sorting here. valuesCounter is shared by all files, so the offset skip spans file
            // boundaries.
            foreach (var file in Directory.EnumerateFiles(m_Path, filePattern, SearchOption.TopDirectoryOnly))
            {
                if (FileNameFallsIntoPeriod(file, utcFrom, utcTo) && valueCount > 0)
                    retList.AddRange(GetHistoryFromFile(propertyWithHistory, file, dataPointId, utcFrom, utcTo, valueOffset, ref valueCount, ref nextValueOffset, ref valuesCounter));
            }
            if (valueCount > 0)
                nextValueOffset = -1;
            return retList;
        }

        /// <summary>
        /// Decrements valueCount and advances nextValueOffset for each value it adds, and stops
        /// reading the file as soon as valueCount reaches zero.
        /// </summary>
        private List<ValueItem> GetHistoryFromFile(DPValueProperty propertyWithHistory, string fileName, string dataPointId, DateTime utcFrom, DateTime utcTo, int valueOffset, ref int valueCount, ref int nextValueOffset, ref int valuesCounter)
        {
            var retList = new List<ValueItem>();

            if (valueCount > 0)
            {
                using (StreamReader sr = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {

                    string line;
                    int idIndex = -1;

                    while ((line = sr.ReadLine()) != null)
                    {
                        var items = line.Split('\t').ToList();
                        // Every header line resets the column index for the rows below it, so a
                        // file holding several headers with different column sets is read
                        // correctly. A header without "#"+dataPointId sets the index to -1, and
                        // the rows under it are skipped, as are rows before any header.
                        if (line.StartsWith("#DATE-TIME"))
                        {
                            idIndex = items.IndexOf("#" + dataPointId);
                        }
                        else
                        {
                            // A row shorter than the header, such as one written for a smaller
                            // group, is skipped.
                            if (idIndex > -1 && idIndex < items.Count)
                            {
                                DateTime timeStamp = DateTime.ParseExact(items[0], "ddMMyy HH:mm:ss", CultureInfo.InvariantCulture);
                                // Gives the parsed time the kind SaveData wrote it in.
                                timeStamp = new DateTime(timeStamp.Ticks, m_ForceUseLocalTime ? DateTimeKind.Local : DateTimeKind.Utc);

                                // Bounds are inclusive. In local mode the UTC bounds are converted
                                // to local time, so both sides of each comparison use the same
                                // clock.
                                if ((m_ForceUseLocalTime ? (timeStamp >= utcFrom.ToLocalTime() && timeStamp <= utcTo.ToLocalTime()) : (timeStamp >= utcFrom && timeStamp <= utcTo)))
                                {
                                    ValueItem val = CreateValueItem(propertyWithHistory, items[idIndex], timeStamp);

                                    if (val != null)
                                    {
                                        valuesCounter++;
                                        // Matches whose running count is at or below valueOffset
                                        // are counted but not returned, which is how earlier pages
                                        // are skipped.
                                        if (valuesCounter > valueOffset)
                                        {
                                            retList.Add(val);
                                            nextValueOffset++;
                                            valueCount--;

                                            if (valueCount <= 0)
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return retList;
        }

        /// <summary>
        /// Chooses the representation from what the property accepts, trying double before string,
        /// and returns null when it accepts neither. Both ValueItem timestamps are the row time in
        /// UTC. A Utc-kind time passes through ToUniversalTime unchanged, while a Local one is
        /// converted with the machine's time zone.
        /// </summary>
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

            ValueItem retVal = null;
            if (propertyWithHistory.CanSetType(typeof(double)))
            {
                try
                {
                    // The interval is fixed at 60. A value that does not parse as an
                    // invariant-culture double or as True or False is dropped.
                    retVal = new ValueItem(timeStamp.ToUniversalTime(), timeStamp.ToUniversalTime(), 60, ParseHistoryDouble(data));
                }
                catch
                {
                }
            }
            else if (propertyWithHistory.CanSetType(typeof(string)))
            {
                try
                {
                    // Any text is kept, trimmed of surrounding whitespace.
                    retVal = new ValueItem(timeStamp.ToUniversalTime(), timeStamp.ToUniversalTime(), 60, data.Trim());
                }
                catch
                {
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads year, month, day and hour from the underscore-separated name and tests whether the
        /// file's UTC range overlaps the query range. For a Month name "yyyy_MM_long.txl", the part
        /// "long.txl" fails TryParse and sets day to 0. The missing fourth part throws, and the
        /// empty catch swallows it; the Month case reads only year and month. Numbers that form no
        /// valid date make the DateTime constructor throw, and the file is rejected.
        /// </summary>
        private bool FileNameFallsIntoPeriod(string fileName, DateTime utcFrom, DateTime utcTo)
        {
            int year = -1;
            int month = -1;
            int day = -1;
            int hour = -1;
            string[] fileNameParts = Path.GetFileName(fileName).Split('_');
            try
            {
                Int32.TryParse(fileNameParts[0], out year);
                Int32.TryParse(fileNameParts[1], out month);
                Int32.TryParse(fileNameParts[2], out day);
                Int32.TryParse(fileNameParts[3], out hour);
            }
            catch
            { }

            try
            {
                DateTime fileTimeFrom;
                DateTime fileTimeTo;
                switch (m_FileCreationPeriod)
                {
                    case ProjectFileHistoryConfiguration.FileCreationPeriod.Day:
                        fileTimeFrom = new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);
                        fileTimeTo = new DateTime(year, month, day, 23, 59, 59, DateTimeKind.Utc);
                        break;
                    case ProjectFileHistoryConfiguration.FileCreationPeriod.Hour:
                        fileTimeFrom = new DateTime(year, month, day, hour, 0, 0, DateTimeKind.Utc);
                        fileTimeTo = new DateTime(year, month, day, hour, 59, 59, DateTimeKind.Utc);
                        break;
                    case ProjectFileHistoryConfiguration.FileCreationPeriod.Month:
                        int nm;
                        int ny;
                        GetNextMonth(year, month, out ny, out nm);
                        fileTimeFrom = new DateTime(year, month, 1, 0, 0, 0, DateTimeKind.Utc);
                        // The first second of the following month minus one second is the last
                        // second of this month; GetNextMonth rolls December into January of the
                        // next year.
                        fileTimeTo = new DateTime(ny, nm, 1, 0, 0, 0, DateTimeKind.Utc).Subtract(TimeSpan.FromSeconds(1));
                        break;
                    case ProjectFileHistoryConfiguration.FileCreationPeriod.Year:
                        fileTimeFrom = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        fileTimeTo = new DateTime(year, 12, 31, 23, 59, 59, DateTimeKind.Utc);
                        break;
                    default:
                        return false;
                }

                // Taken together, the four tests accept exactly the files whose range shares at
                // least one instant with the query range, both ends inclusive.
                if (
                    (fileTimeFrom <= utcFrom && fileTimeTo >= utcTo) || //file fully covers the actual period
                    (fileTimeFrom >= utcFrom  && fileTimeTo <= utcTo)    || //period fully covers the actual file
                    (fileTimeFrom <= utcFrom && fileTimeTo <= utcTo && fileTimeTo >= utcFrom) || //period is starting within the file
                    (fileTimeFrom >= utcFrom && fileTimeFrom <= utcTo && fileTimeTo >= utcTo)    //period is ending within the file
                )
                    return true;
                else
                    return false;
            }
            catch
            { 
                return false;
            }
        }

        /// <summary>
        /// Boolean.TryParse accepts "True" or "False" in any letter case, which is what SaveData
        /// writes for Boolean columns, and maps them to 1 and 0. Anything else goes to Double.Parse
        /// with the invariant culture, which throws on an empty or non-numeric cell;
        /// CreateValueItem catches that and drops the value.
        /// </summary>
        private static double ParseHistoryDouble(string data)
        {
            bool boolValue;
            if (Boolean.TryParse(data, out boolValue))
                return boolValue ? 1 : 0;
            return Double.Parse(data, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Example: entries with ids A and B give "#DATE-TIME\t#A\t#B", so B's value sits at index
        /// 2 of each row split on tabs, the index GetHistoryFromFile finds with IndexOf.
        /// </summary>
        private static string GetFileHeader(SaveGroup group)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("#DATE-TIME");
            foreach (FileHistorySettingsValueProperty property in group.ValuesToSave)
            {
                FileHistorySettingsValue fileHistorySettingsValue = property.GetTypedValue<FileHistorySettingsValue>();
                sb.Append(string.Format("\t#{0}", fileHistorySettingsValue.Id));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only December changes the year: month 12 of year y gives month 1 of y + 1.
        /// </summary>
        private static void GetNextMonth(int year, int month, out int nextYear, out int nextMonth)
        {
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
