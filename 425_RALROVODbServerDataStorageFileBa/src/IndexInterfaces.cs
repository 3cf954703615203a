/*
 * Interfaces for the index over a permanent data file and for the factory that builds it. A file
 * index maps time-line ids to ITimeLineVariable objects. Each variable holds IDataRegion entries,
 * and each region holds IDataChunk entries. Regions and chunks share the IIndexItem time range,
 * value count and start offset. The factory creates regions and chunks, builds an index from
 * PreIndexData, and reads or writes an index through a PreallocatedFileSet.
 */
using System;
using System.Collections.Generic;
using RALROVO.Db.Server.Infrastructure.FileBackend;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
  public interface IIndexItem
  {
    long StartOffset { get; }
    DateTime MinTs { get; }
    DateTime MaxTs { get; }
    DateTime MaxGt { get; }
    int ValueCount { get; }
    bool IsTimeOverlap(DateTime seekFrom, DateTime seekTo);
  }

  public interface IDataChunk : IIndexItem
  {
    int ValueChunkSpan { get; }
  }

  public interface IDataRegion : IIndexItem
  {
    string TimeLineId { get; }
    StoredValue[] MinTsValues { get; }
    StoredValue[] MaxGtValues { get; }
    IDataChunk[] ValueChunks { get; }
  }

  public interface ITimeLineVariable
  {
    string TimeLineId { get; }
    IList<IDataRegion> Regions { get; }
    int CountValues();
  }

  public interface IDataFileIndex
  {
    HeaderFields PermFileHeaderFields { get; set; }
    long? GetUsedDiskSpace();
    long? GetAllocatedDiskSpace();
    long? GetValuesTotal();
    long? GetValuesUncompressed();
    DateTime MinTimestamp { get; }
    DateTime MaxGoodThrough { get; }
    bool IsTimeOverlap(DateTime seekFrom, DateTime seekTo);
    ICollection<string> VariableNames { get; }
    ITimeLineVariable this[string name] { get; }
    IList<IDataRegion> GetRegions(string timeLineId);
    IList<IDataRegion> GetRegions(string timeLineId, DateTime from, DateTime to);
    /// <summary>
    /// In the disk index this is true only when the time line exists and at least one of its
    /// regions overlaps the range.
    /// </summary>
    bool ContainsTimeLine(string timeLineId, DateTime from, DateTime to);
    IList<StoredValue> GetMinTimestampValues(string timeLineId);
    IList<StoredValue> GetMaxGoodThroughValues(string timeLineId);
    /// <summary>
    /// Unlike GetMaxGoodThroughValues, the disk index returns at most one fictive value here,
    /// carrying only the max good-through time.
    /// </summary>
    IList<StoredValue> GetMaxGoodThroughAsValue(string timeLineId);
    void Close();
  }

  internal interface IIndexFactory
  {
    string IndexType { get; }
    bool CacheMaxGtTimes { set; }
    void AddVariableName(string variableId);
    IDataRegion CreateRegion(string timeLineId, StoredValue[] minTsValues, StoredValue[] maxGtValues, DateTime minTs, DateTime maxTs, DateTime maxGt, int valueCount, List<IDataChunk> chunkList, long permFileOffset);
    IDataChunk CreateValueChunk(DateTime minTs, DateTime maxTs, DateTime maxGt, int valueCount, int valueChunkSpan, long permFileOffset);
    IDataFileIndex CreateIndexFromData(HeaderFields permFileHeaderFields, PreIndexData preIndexData);
    IDataFileIndex ReadIndex(PreallocatedFileSet stream);
    void WriteIndex(PreallocatedFileSet stream, IDataFileIndex index, out bool reload);
  }
}
