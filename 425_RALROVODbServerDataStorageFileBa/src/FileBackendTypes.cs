/*
 * Shared enums and one struct for the file backend: states of the append-only log and the
 * permanent file, kinds of background task, and the markers and header fields of data chunks.
 */
using RALROVO.Db.Server.Infrastructure;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
  internal enum AppendOnlyLogState
  {
    NormalOperation = 0,
    CreatingPermanentFile = 1,
    Empty = 2
  }

  internal enum BackgroundTaskType
  {
    Init = 0,
    DataRead = 1,
    LogMorphing = 2,
    PermFileMerge = 3
  }

  /// <summary>
  /// Backed by sbyte so that NoData can be -1, below the Eof value of 0.
  /// </summary>
  internal enum ChunkType : sbyte
  {
    NoData = -1,
    Eof = 0,
    InsertData = 1
  }

  internal struct InsertDataChunk
  {
    public int DataSize;
    public CompressionMethod Compression;
    public ChecksumMethod ChecksumMethod;
    public byte[] CheckSum;
  }

  public enum ModificationKind
  {
    DeleteData = 1
  }

  internal enum PermanentFileChunkType
  {
    Eof = 0,
    TimeLine = 1,
    /// <summary>
    /// None is an alias of Eof, so both have the value 0 and compare equal.
    /// </summary>
    None = Eof
  }

  public enum PermanentFileState
  {
    Empty = 0,
    UnderConstruction = 1,
    ContainsDataAndIsReadyToBeUsed = 2,
    Missing = 3
  }

  internal enum PermanentFileValueChunkMarker
  {
    NoChunk = 0,
    DataChunk = 1,
    None = NoChunk
  }
}
