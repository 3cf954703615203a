/*
 * Holds the index and bookkeeping types for permanent files. PermanentFileIndex keeps per-timeline
 * collections of region indexes plus whole-file header fields. It answers IDataFileIndex queries
 * such as regions in range, min-timestamp and max-good-through values, and disk space read from
 * the header. It is written as a "pfi" collection followed by the header and read back in the same
 * order. PermanentFileItem ties a PermanentFile to its current index, its state and a modification
 * tracker stored beside it, using one index factory per process chosen from application settings.
 * ReadChunkInfo is a byte range [start, stop), and ModificationRecord describes a data deletion
 * over a time range.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using RALROVO.Core.Configuration;
using RALROVO.Db.Server.Infrastructure;
using RALROVO.Db.Server.Infrastructure.FileBackend;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
    /// <summary>
    /// Описывает корректный диапазон для чтения.
    /// </summary>
    internal struct ReadChunkInfo
    {
        /// <summary>
        /// Start offset for reading (inclusive)
        /// </summary>
        public long StartOffset;

        /// <summary>
        /// Stop offset for reading (exclusive)
        /// </summary>
        public long StopOffset;

        public ReadChunkInfo(long startOffset, long stopOffset)
        {
            StartOffset = startOffset;
            StopOffset = stopOffset;
        }

        /// <summary>
        /// Для отладки
        /// </summary>
        public override string ToString()
        {
            // Uses the invariant culture so offsets read the same on every locale.
            return string.Format(CultureInfo.InvariantCulture, "Start ofs: {0}, Stop ofs: {1}", StartOffset, StopOffset);
        }
    }

    /// <summary>
    /// Класс для хранения и обновления индексов фиксированного файла
    /// </summary>
    public class PermanentFileIndex : IDataFileIndex
    {
        /// <summary>
        /// Can be replaced through the setter, as VariablePermanentFileAssignment.UpdateHeader does
        /// after rewriting the file header.
        /// </summary>
        private HeaderFields m_PermFileHeaderFields;

        // ключ -- ИД таймлайна, значение - индексы
        private Dictionary<string, TimeLineRegionIndexCollection> m_RegionIndexes;

        /// <summary>
        /// Поля заголовка для файла в целом (присутствует далеко не в любом индексе!)
        /// </summary>
        public HeaderFields PermFileHeaderFields
        {
            get { return m_PermFileHeaderFields; }
            set { m_PermFileHeaderFields = value; }
        }

        /// <summary>
        /// Both arguments are required; the dictionary is stored, not copied, so Clear acts on the
        /// caller's instance.
        /// </summary>
        internal PermanentFileIndex(HeaderFields permFileHeader, Dictionary<string, TimeLineRegionIndexCollection> regionIndexes)
        {
            if (permFileHeader == null)
            {
                throw new ArgumentNullException("permFileHeader");
            }

            if (regionIndexes == null)
            {
                throw new ArgumentNullException("regionIndexes");
            }

            m_PermFileHeaderFields = permFileHeader;
            m_RegionIndexes = regionIndexes;
        }

        /// <summary>
        /// The whole-file index reports the full DateTime range, matching IsTimeOverlap, which
        /// returns true for any query.
        /// </summary>
        DateTime IDataFileIndex.MinTimestamp { get { return DateTime.MinValue; } }
        DateTime IDataFileIndex.MaxGoodThrough { get { return DateTime.MaxValue; } }

        bool IDataFileIndex.IsTimeOverlap(DateTime seekFrom, DateTime seekTo)
        {
            // полнофайловый индекс существует всегда
            return true;
        }

        /// <summary>
        /// Все переменные в собранном виде
        /// </summary>
        internal IEnumerable<TimeLineRegionIndexCollection> AllVariables { get { return m_RegionIndexes.Values; } }

        /// <summary>
        /// Returns the live key collection of the dictionary, so later changes such as Clear are
        /// visible through it.
        /// </summary>
        ICollection<string> IDataFileIndex.VariableNames { get { return m_RegionIndexes.Keys; } }

        ITimeLineVariable IDataFileIndex.this[string name]
        {
            // Uses the Dictionary indexer, so an unknown name throws KeyNotFoundException, unlike
            // GetRegions, which returns an empty list.
            get { return m_RegionIndexes[name]; }
        }

        /// <summary>
        /// Количество переменных (таймлайнов) в индексе
        /// </summary>
        public int VariableCount
        {
            get { return m_RegionIndexes.Count; }
        }

        IList<IDataRegion> IDataFileIndex.GetRegions(string timeLineId)
        {
            TimeLineRegionIndexCollection res;
            if (m_RegionIndexes.TryGetValue(timeLineId, out res))
            {
                return ((ITimeLineVariable)res).Regions;
            }

            // An unknown timeline gives an empty array rather than null.
            return new IDataRegion[0];
        }

        IList<IDataRegion> IDataFileIndex.GetRegions(string timeLineId, DateTime from, DateTime to)
        {
            List<IDataRegion> allInRange = new List<IDataRegion>();

            // A null id means every timeline; matching regions are appended in dictionary
            // enumeration order.
            if (timeLineId == null)
            {
                foreach (TimeLineRegionIndexCollection collection in m_RegionIndexes.Values)
                {
                    collection.FillRegions(allInRange, from, to);
                }
            }
            else
            {
                TimeLineRegionIndexCollection @var;
                if (m_RegionIndexes.TryGetValue(timeLineId, out @var))
                {
                    @var.FillRegions(allInRange, from, to);
                }
            }

            return allInRange;
        }

        bool IDataFileIndex.ContainsTimeLine(string timeLineId, DateTime from, DateTime to)
        {
            if (timeLineId == null)
            {
                // A null id returns false here, whereas GetRegions treats null as all timelines.
                return false;
            }

            TimeLineRegionIndexCollection @var;
            return m_RegionIndexes.TryGetValue(timeLineId, out @var) && @var.ContainsInterval(from, to);
        }

        /// <summary>
        /// Keeps the MinTsValues of the region or regions whose first value has the smallest
        /// timestamp, and appends on ties. Example: regions whose first stamps are 10:05, 10:00 and
        /// 10:00 give [10:05 values], then those are replaced by the first 10:00 set, then the
        /// second 10:00 set is appended. Only element 0 of each array is compared.
        /// </summary>
        public IList<StoredValue> GetMinTimestampValues(string timeLineId)
        {
            return GetMinMaxValue(timeLineId, delegate(IDataRegion idx, List<StoredValue> result)
            {
                if (idx.MinTsValues != null && idx.MinTsValues.Length > 0)
                {
                    if (result.Count > 0 && result[0].Timestamp == idx.MinTsValues[0].Timestamp)
                    {
                        result.AddRange(idx.MinTsValues);
                    }
                    else if (result.Count == 0 || result[0].Timestamp > idx.MinTsValues[0].Timestamp)
                    {
                        result.Clear();
                        result.AddRange(idx.MinTsValues);
                    }
                }
            });
        }

        /// <summary>
        /// The mirror of GetMinTimestampValues: keeps the MaxGtValues with the largest GoodThrough
        /// of element 0 and appends on equal values.
        /// </summary>
        public IList<StoredValue> GetMaxGoodThroughValues(string timeLineId)
        {
            return GetMinMaxValue(timeLineId, delegate(IDataRegion idx, List<StoredValue> result)
            {
                if (idx.MaxGtValues != null && idx.MaxGtValues.Length > 0)
                {
                    if (result.Count > 0 && result[0].GoodThrough == idx.MaxGtValues[0].GoodThrough)
                    {
                        result.AddRange(idx.MaxGtValues);
                    }
                    else if (result.Count == 0 || result[0].GoodThrough < idx.MaxGtValues[0].GoodThrough)
                    {
                        result.Clear();
                        result.AddRange(idx.MaxGtValues);
                    }
                }
            });
        }

        /// <summary>
        /// Produces at most one fictive value carrying the largest GoodThrough; a tie adds nothing,
        /// because the fictive value already carries that time.
        /// </summary>
        public IList<StoredValue> GetMaxGoodThroughAsValue(string timeLineId)
        {
            return GetMinMaxValue(timeLineId, delegate(IDataRegion idx, List<StoredValue> result)
            {
                if (idx.MaxGtValues != null && idx.MaxGtValues.Length > 0)
                {
                    if (result.Count == 0 || result[0].GoodThrough < idx.MaxGtValues[0].GoodThrough)
                    {
                        StoredValue item = StoredValue.CreateFictive(idx.MaxGtValues[0].GoodThrough);
                        result.Clear();
                        result.Add(item);
                    }
                }
            });
        }

        /// <summary>
        /// A null or empty id throws, an unknown id returns an empty list, and otherwise the action
        /// folds every region into the shared result in region order.
        /// </summary>
        private IList<StoredValue> GetMinMaxValue(string timeLineId, Action<IDataRegion, List<StoredValue>> action)
        {
            List<StoredValue> result = new List<StoredValue>();

            if (string.IsNullOrEmpty(timeLineId))
            {
                throw new ArgumentNullException("timeLineId");
            }

            TimeLineRegionIndexCollection variable;
            if (m_RegionIndexes.TryGetValue(timeLineId, out variable))
            {
                foreach (IDataRegion region in ((ITimeLineVariable)variable).Regions)
                {
                    action(region, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Очищает все переменные.
        /// </summary>
        internal void Clear()
        {
            m_RegionIndexes.Clear();
        }

        #region Serialization

        /// <summary>
        /// Возвращает false, потому что нужно пройти до конца
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="version"></param>
        /// <param name="fullIndexRegions"></param>
        /// <returns></returns>
        private static bool DeserializeIndexVariable(Stream stream, byte version, Dictionary<string, TimeLineRegionIndexCollection> fullIndexRegions)
        {
            // A 40-byte scratch buffer is passed by ref to TimeLineRegionIndex.Read, which may
            // replace it.
            byte[] buffer = new byte[40];

            // название переменной
            string variable = PersistenceHelpers.ReadStringFromStream(stream);

            // количество регионов
            stream.Read(buffer, 0, 4);
            // Record layout: timeline name, a 32-bit region count, then that many region records,
            // the same order SerializeIndexVariable writes.
            int regionsCount = PersistenceHelpers.ReadInt32FromBuffer(buffer, 0);

            // регионы
            List<TimeLineRegionIndex> regions = new List<TimeLineRegionIndex>(regionsCount);
            for (int j = 0; j < regionsCount; j++)
            {
                TimeLineRegionIndex timeLineRegionIndex = TimeLineRegionIndex.Read(variable, stream, ref buffer);
                regions.Add(timeLineRegionIndex);
            }

            // создаем и добавляем переменную в полный индекс
            TimeLineRegionIndexCollection index = new TimeLineRegionIndexCollection(variable, regions);
            // Dictionary.Add throws if the same timeline name appears twice in the stream.
            fullIndexRegions.Add(variable, index);

            return false;
        }

        /// <summary>
        /// Создает новый индекс из потока данных.
        /// </summary>
        public static PermanentFileIndex ReadIndex(Stream stream)
        {
            // Checksums and headers are verified before parsing, then the stream is rewound,
            // because the collection is read from offset 0.
            PersistenceHelpers.VerifyChecksumAndReadAllHeaders(stream);
            stream.Position = 0;

            // читаем переменные индекса
            Dictionary<string, TimeLineRegionIndexCollection> regionIndexes = new Dictionary<string, TimeLineRegionIndexCollection>();
            PersistenceHelpers.LoadCollection(
                DeserializeIndexVariable,
                regionIndexes,
                stream,
                0,
                "pfi",
                RalrovoDbTraceSource.Engine);

            // и хедер
            HeaderFields resultHeader = HeaderFields.ReadFromStream(stream);

            // The header is read after the collection, in the same order WriteIndex writes them.
            return new PermanentFileIndex(resultHeader, regionIndexes);
        }

        private static void SerializeIndexVariable(Stream stream, TimeLineRegionIndexCollection indexCollection)
        {
            // Regions reuse one 40-byte buffer, passed by ref so Write may replace it.
            byte[] buffer = new byte[40];
            PersistenceHelpers.WriteStringToStream(stream, indexCollection.TimeLineId);
            PersistenceHelpers.WriteInt32ToStream(stream, indexCollection.Regions.Count);

            foreach (TimeLineRegionIndex item in indexCollection.Regions)
            {
                item.Write(stream, ref buffer);
            }
        }

        /// <summary>
        /// Write index to stream
        /// </summary>
        /// <param name="stream">Stream to write</param>
        /// <param name="pfIndex">Index to write</param>
        internal static void WriteIndex(PreallocatedFileSet stream, PermanentFileIndex pfIndex)
        {
            // Order matters: the collection at offset 0 tagged "pfi", then the header fields, then
            // the file header stamped with the current Position. A forced flush follows before the
            // checksum is read back.
            PersistenceHelpers.SaveCollection(pfIndex.AllVariables, SerializeIndexVariable, stream, 0, "pfi", RalrovoDbTraceSource.Engine);
            HeaderFields.SaveToStream(pfIndex.PermFileHeaderFields, stream);
            PersistenceHelpers.UpdateHeader(stream, stream.Position, stream.PreallocatedSpace);
            stream.Flush(true);
            PersistenceHelpers.VerifyChecksumAndReadAllHeaders(stream);
        }

        #endregion Serialization

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Regions: {0}", m_RegionIndexes.Count);
        }

        /// <summary>
        /// Returns null when no header fields are loaded or when GetValue throws for the field;
        /// every exception is swallowed.
        /// </summary>
        private T? GetPermHeaderValue<T>(RcwDbFileHeaderField headerField) where T : struct
        {
            if (m_PermFileHeaderFields != null)
            {
                try
                {
                    return m_PermFileHeaderFields.GetValue<T>(headerField);
                }
                catch
                {
                }
            }

            return null;
        }

        long? IDataFileIndex.GetUsedDiskSpace()
        {
            return GetPermHeaderValue<long>(RcwDbFileHeaderField.UsedDiskSpace);
        }

        long? IDataFileIndex.GetAllocatedDiskSpace()
        {
            return GetPermHeaderValue<long>(RcwDbFileHeaderField.AllocatedDiskSpace);
        }

        long? IDataFileIndex.GetValuesTotal()
        {
            // Value totals are not kept in this index, so both counts report null.
            return null;
        }

        long? IDataFileIndex.GetValuesUncompressed()
        {
            return null;
        }

        /// <summary>
        /// Nothing is held open by this index, so Close has no work to do.
        /// </summary>
        void IDataFileIndex.Close()
        {
            // Nothing.
        }
    }

    /// <summary>
    /// Постоянный файл. Готов к работе с таймлайнами (слив, запись, чтение)
    /// </summary>
    public class PermanentFileItem
    {
        private static readonly IIndexFactory m_IndexFactory;

        /// <summary>
        /// Runs once per AppDomain before first use, creating the factory named by
        /// "IndexFactoryType" through reflection. If that type cannot be resolved, Type.GetType
        /// returns null and the type initializer fails.
        /// </summary>
        static PermanentFileItem()
        {
            string idxFactType = AppSettingsGetter.GetString("IndexFactoryType", "RALROVO.Db.Server.DataStorage.FileBackend.IndexFactory");
            bool cacheMaxGt = AppSettingsGetter.GetBool("CacheMaxGtTime", false);
            m_IndexFactory = (IIndexFactory)Activator.CreateInstance(Type.GetType(idxFactType));
            m_IndexFactory.CacheMaxGtTimes = cacheMaxGt;
            RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Index type: '{0}'", m_IndexFactory.IndexType);
            RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Max GT cached: {0}", cacheMaxGt ? "true" : "false");
        }

        /// <summary>
        /// Фабрика индексов
        /// </summary>
        internal static IIndexFactory IndexFactory
        {
            get { return m_IndexFactory; }
        }

        /// <summary>
        /// Registers the name with the shared static factory, so it affects every
        /// PermanentFileItem.
        /// </summary>
        public static void AddVariableToIndexFactory(VariableId variableId)
        {
            m_IndexFactory.AddVariableName(variableId.Value);
        }

        private PermanentFile m_PermanentFile;
        private IDataFileIndex m_Index;
        private PermanentFileModificationTracker m_ModificationTracker;
        private PermanentFileState m_State;

        public PermanentFile PermanentFile
        {
            get { return m_PermanentFile; }
        }

        public IDataFileIndex Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }

        public PermanentFileModificationTracker ModificationTracker
        {
            get { return m_ModificationTracker; }
        }

        public PermanentFileState State
        {
            get { return m_State; }
            internal set { m_State = value; }
        }

        public PermanentFileItem(PermanentFile permanentFile, PermanentFileState state)
            : this(permanentFile, state, null)
        {
        }

        public PermanentFileItem(PermanentFile permanentFile, PermanentFileState state, IDataFileIndex index)
        {
            m_PermanentFile = permanentFile;
            m_Index = index;
            m_State = state;
            // The tracker files live in the same base path, named with the file's base name plus
            // "_mods" and sized with the index file size and growth constants.
            m_ModificationTracker = new PermanentFileModificationTracker(permanentFile.BasePath, permanentFile.BaseFileName + "_mods", PermanentFile.IndexFileSize, PermanentFile.IndexFileGrowth);
        }

        /// <summary>
        /// Сливает данные источника и указанных таймлайнов в этот постоянный файл.
        /// Убедитесь, что обеспечили локи на источник и на назначения соответв.
        /// </summary>
        /// <param name="persistentData">Данные для слива перемнной</param>
        /// <param name="timeLines">Таймлайны, в порядке, возвращенном PrepareForDataTransfer.</param>
        /// <param name="chunkValueCount">Максимальное количество значений в чанке при "склеивании" в файле на выходе</param>
        /// <param name="regionValueCount">Максимальное количество значений в регионе</param>
        /// <param name="saveFullIndex">Необходимо ли сохранять полный индекс (нет для баз), или взять из source, если еще не создан</param>
        /// <exception cref="NullReferenceException"><c>m_PermanentFile</c> is <see langword="null"/> (Nothing in Visual Basic).</exception>
        public void Merge(PermanentFileItem persistentData, IEnumerable<TimeLine> timeLines, int chunkValueCount, int regionValueCount, bool saveFullIndex)
        {
            if (m_PermanentFile == null)
            {
                throw new NullReferenceException("m_PermanentFile");
            }

            // The out argument overwrites this item's index with the one the merge produced.
            m_PermanentFile.Merge(persistentData, timeLines, chunkValueCount, regionValueCount, out m_Index, saveFullIndex);
        }

        /// <summary>
        /// Записывает указанный индекс в основной файл
        /// </summary>
        /// <param name="index"></param>
        internal void WriteIndex(IDataFileIndex index)
        {
            bool fromSource;
            // Whether the index was taken from a source is not used here.
            m_PermanentFile.WriteFileIndex(index, out fromSource);
        }

        /// <summary>
        /// Переинициализирует индекс. Необходимо держать лок на эту переменную (конечно, пока не сделан предварительный индекс)
        /// </summary>
        public void ReloadIndex()
        {
            // Replaces the current index with the one read from the data file.
            m_Index = m_PermanentFile.ReadFileIndex();
        }

        /// <summary>
        /// Closes index and releases resources.
        /// </summary>
        public void CloseIndex()
        {
            if (m_Index != null)
            {
                m_Index.Close();
            }
        }

        /// <summary>
        /// Трассировка
        /// </summary>
        public override string ToString()
        {
            return string.Format("PF:{0}, State:{1}", m_PermanentFile, m_State);
        }
    }

    /// <summary>
    /// Описывает изменение
    /// </summary>
    public struct ModificationRecord
    {
        public DateTime TimeStamp;
        public string[] TimeLineIds;
        public ModificationKind Kind;
        public DateTime From;
        public DateTime To;

        /// <summary>
        /// Kind is always DeleteData; the timeline id array is stored as a reference, not copied.
        /// </summary>
        public static ModificationRecord CreateDeletionRecord(DateTime stamp, string[] timelineIds, DateTime from, DateTime to)
        {
            ModificationRecord result;
            result.Kind = ModificationKind.DeleteData;
            result.TimeStamp = stamp;
            result.TimeLineIds = timelineIds;
            result.From = from;
            result.To = to;
            return result;
        }
    }
}
