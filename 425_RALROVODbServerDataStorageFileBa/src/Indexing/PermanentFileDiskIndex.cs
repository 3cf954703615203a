/*
 * Reads and writes a disk index for a permanent data file: a binary search tree of time-line
 * variables ordered by id, stored node by node in a PreallocatedFileSet. The bulk-save constructor
 * and the static WriteIndex serialize an in-memory tree. That tree is preceded by a header, a
 * version, a non-empty flag and the file's min timestamp and max good-through time. The reading
 * constructor checks the file, loads every node's base record breadth first (plus its max
 * good-through stamp if asked), then builds a sorted name list. Lookups walk the preloaded tree
 * under a read lock and deserialize the full DiskVariable from disk only when regions or values
 * are needed. VariableNameCache lets deserialized ids share one string per distinct name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using RALROVO.Core.Collections;
using RALROVO.Db.Server.DataStorage;
using RALROVO.Db.Server.DataStorage.FileBackend;

using RALROVO.Db.Server.Infrastructure.FileBackend;

using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.DataStorage.FileBackend.Indexing
{
  /// <summary>
  /// Element type byte values. The reader tests bit 2 (Variable) of the byte after the time range
  /// to find the first node, and WriteIndex ends the data with EOF (8), in which that bit is clear.
  /// </summary>
  internal enum ElmType : byte
  {
    DiskIndex = 1,
    Variable = 2,
    Region = 3,
    Chunk = 4,
    EOF = 8,
    SingleRegion = 16,
    IsLeftNode = 32,
    IsRightNode = 64,
    LongOffset = 128
  }

  /// <summary>
  /// Implements on disk index.
  /// </summary>
  public class PermanentFileDiskIndex : IDataFileIndex, IDisposable
  {
    /// <summary>
    /// Name written into the file header and stripped from the file name for logging; DATA_VERSION
    /// is written right after the header.
    /// </summary>
    private static readonly string DATA_NAME = "pfdx";
    private static readonly int DATA_VERSION = 0;

    /// <summary>
    /// Set only by the reading constructor; in a bulk-save instance it stays null, and Dispose then
    /// frees nothing.
    /// </summary>
    private readonly PreallocatedFileSet m_DiskIndexStream;


    /// <summary>
    /// When true, each loaded node is a CacheVariable that also holds its max good-through stamp,
    /// so GetMaxGoodThroughAsValue can answer without a disk read.
    /// </summary>
    private readonly bool m_CacheMaxGtTimes;

    private HeaderFields m_HeaderFields;
    /// <summary>
    /// File position of the root node's record; 0 when the index is flagged empty or has no
    /// variable element.
    /// </summary>
    private readonly uint m_FirstVariablePos;

    /// <summary>
    /// Defaults span the whole time range; both constructors overwrite them.
    /// </summary>
    private readonly DateTime m_MinTimestamp = DateTime.MinValue;
    private readonly DateTime m_MaxGoodThrough = DateTime.MaxValue;

    private readonly BinaryTree<BaseVariable, BaseVariableIdComparer> m_VariableTree;
    /// <summary>
    /// Sorted ids of all loaded variables, built once by GetVariableNames.
    /// </summary>
    private readonly SegmentedList<string> m_VariableNames;

    /// <summary>
    /// Separate from m_HeaderFields: it is only set and returned through the interface property,
    /// and the header getters below do not read it.
    /// </summary>
    private HeaderFields xx_PermFileHeaderFields;

    HeaderFields IDataFileIndex.PermFileHeaderFields
    {
      get { return xx_PermFileHeaderFields; }
      set { xx_PermFileHeaderFields = value; }
    }

    /// <summary>
    /// Returns null when no header was read or when GetValue throws for this field, since the
    /// exception is swallowed. The four disk-space and value-count getters below are thin wrappers
    /// over this.
    /// </summary>
    private T? GetHeaderFieldsValue<T>(RcwDbFileHeaderField headerField) where T : struct
    {
      if (m_HeaderFields != null)
        try
        {
          return new T?(m_HeaderFields.GetValue<T>(headerField));
        }
        catch
        {
        }
      return null;
    }

    long? IDataFileIndex.GetUsedDiskSpace()
    {
      return GetHeaderFieldsValue<long>(RcwDbFileHeaderField.UsedDiskBytes);
    }

    long? IDataFileIndex.GetAllocatedDiskSpace()
    {
      return GetHeaderFieldsValue<long>(RcwDbFileHeaderField.AllocatedDiskBytes);
    }

    long? IDataFileIndex.GetValuesTotal()
    {
      return GetHeaderFieldsValue<long>(RcwDbFileHeaderField.ValuesTotal);
    }

    long? IDataFileIndex.GetValuesUncompressed()
    {
      return GetHeaderFieldsValue<long>(RcwDbFileHeaderField.ValuesUncompressed);
    }

    DateTime IDataFileIndex.MinTimestamp
    {
      get { return m_MinTimestamp; }
    }

    DateTime IDataFileIndex.MaxGoodThrough
    {
      get { return m_MaxGoodThrough; }
    }

    ICollection<string> IDataFileIndex.VariableNames
    {
      get { return m_VariableNames; }
    }

    // write lock is needed only when synchronizing non-thread-safe operations between threads,
    // read lock is needed to keep relations with other threads
    private readonly ReaderWriterLockSlim m_TreeLock = new ReaderWriterLockSlim();

    /// <summary>
    /// Initializes a new instance of the <see cref="T:RALROVO.Db.Server.DataStorage.FileBackend.Indexing.PermanentFileDiskIndex"/> class.
    ///  
    /// from Bulk saving
    /// </summary>
    internal PermanentFileDiskIndex(HeaderFields permFileHeader, DateTime minTs, DateTime maxGt, PreIndexData preIndexData, BinaryTree<BaseVariable, BaseVariableIdComparer> variables)
    {
      // Bulk-save path: the tree is kept as given and later written by WriteIndex, and no stream
      // is attached.
      if (variables == null)
        throw new ArgumentNullException("variables");

      //Info: Make sure the following are set correctly...
      var usedDiskBytes = permFileHeader.GetValue<long>(RcwDbFileHeaderField.UsedBytes);
      // The source header's UsedBytes and AllocatedBytes become this index's UsedDiskBytes and
      // AllocatedDiskBytes. Its own UsedBytes and AllocatedBytes start at 0, and a new FileId and
      // creation time are assigned.
      long allocatedDiskBytes = permFileHeader.GetValue<long>(RcwDbFileHeaderField.AllocatedBytes);

      m_HeaderFields = new HeaderFields(//Note: We will write any fields not set in here as is, thus fields 1 thru 9 need to be set/been set.
        Tuple.Create(RcwDbFileHeaderField.FileId, (object)Guid.NewGuid()),
        Tuple.Create(RcwDbFileHeaderField.CreationTime, (object)DateTime.UtcNow),
        Tuple.Create(RcwDbFileHeaderField.UsedBytes, (object)0L),
        Tuple.Create(RcwDbFileHeaderField.AllocatedBytes, (object)0L),

        Tuple.Create(RcwDbFileHeaderField.UsedDiskBytes, (object)usedDiskBytes),
        Tuple.Create(RcwDbFileHeaderField.AllocatedDiskBytes, (object)allocatedDiskBytes),
        Tuple.Create(RcwDbFileHeaderField.ValuesTotal, (object)preIndexData.ValuesTotal), 
        Tuple.Create(RcwDbFileHeaderField.ValuesUncompressed, (object)preIndexData.ValuesUncompressed),

        Tuple.Create(RcwDbFileHeaderField.UserWrittenComment, (object)null));


      m_MinTimestamp = minTs;
      m_MaxGoodThrough = maxGt;
      m_VariableTree = variables;
    }

    /// <summary>
    /// Writes, in order: header, Int32 version, an Int64 placeholder, flag byte 1, min timestamp
    /// ticks, max good-through ticks, the node records in pre-order, then the EOF byte.
    /// GetVariableTreeOffset parses the same sequence, so any change here must be mirrored there.
    /// </summary>
    internal static void WriteIndex(PreallocatedFileSet diskIndexStream, PermanentFileDiskIndex pfdIndex)
    {
      if (diskIndexStream == null)
        throw new ArgumentNullException("diskIndexStream");
      if (!diskIndexStream.CanWrite)
        throw new ArgumentException("diskIndexStream without write access");

      DateTime now = DateTime.UtcNow;

      // write header
      PersistenceHelpers.WriteHeader(diskIndexStream, (byte) 0, DATA_NAME, pfdIndex.m_HeaderFields);
      // write version
      PersistenceHelpers.WriteInt32ToStream(diskIndexStream, DATA_VERSION);

      // write data offset
      long headerOffset = diskIndexStream.Position;
      // Placeholder at headerOffset, patched after the nodes are written with the position reached
      // at that point.
      PersistenceHelpers.WriteInt64ToStream(diskIndexStream, 0L);

      // Non-empty flag; GetVariableTreeOffset returns 0 when its bit 1 is clear.
      PersistenceHelpers.WriteByteToStream(diskIndexStream, (byte) 1);
      PersistenceHelpers.WriteInt64ToStream(diskIndexStream, pfdIndex.m_MinTimestamp.Ticks);
      PersistenceHelpers.WriteInt64ToStream(diskIndexStream, pfdIndex.m_MaxGoodThrough.Ticks);

      // serialize variables
      if (pfdIndex.m_VariableTree.Root != null)
        SerializeVariable(diskIndexStream, pfdIndex.m_VariableTree.Root);

      // update data offset
      PersistenceHelpers.WriteStreamPositionUInt32AndGoBack(diskIndexStream, headerOffset);

      // With no root, EOF directly follows the max good-through ticks, so the reader sees 8 & 2 =
      // 0 and treats the index as having no variables.
      PersistenceHelpers.WriteByteToStream(diskIndexStream, (byte) ElmType.EOF);
      // The header receives the final position, just past EOF, and the preallocated space.
      PersistenceHelpers.UpdateHeader(diskIndexStream, diskIndexStream.Position, diskIndexStream.PreallocatedSpace);

      diskIndexStream.Flush(true);

      // Re-reads the written file through the same checksum and header check that the reading
      // constructor runs first.
      PersistenceHelpers.VerifyChecksumAndReadAllHeaders(diskIndexStream);

      RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Bulk saving of {0} took: {1}s", DATA_NAME, (DateTime.UtcNow - now).TotalSeconds);
    }

    /// <summary>
    /// Writes nodes in pre-order: the node, then its whole left subtree, then its right subtree.
    /// Serialize reports where each child-offset slot sits, and just before a child is written that
    /// slot is patched with the current position, where the child's record begins. Only
    /// DiskVariable nodes can be written, so a tree loaded from disk, made of BaseVariable or
    /// CacheVariable nodes, is rejected.
    /// </summary>
    internal static void SerializeVariable(Stream stream, BinaryTreeNode<BaseVariable> node)
    {
      if (node == null)
        throw new ArgumentNullException("node");

      if (node.Data == null)
        throw new ArgumentException("BinaryTreeNode without Data");
      if (node.Data.GetType() != typeof (DiskVariable))
        throw new ArgumentException("Impossible to serialize empty variable");

      bool writeLeftOffset = node.Left != null;
      bool writeRightOffset = node.Right != null;

      long leftOffsetPos = 0L;
      long rightOffsetPos = 0L;
      ((DiskVariable) node.Data).Serialize(stream, writeLeftOffset, ref leftOffsetPos, writeRightOffset, ref rightOffsetPos);

      if (writeLeftOffset)
      {
        PersistenceHelpers.WriteStreamPositionUInt32AndGoBack(stream, leftOffsetPos);
        SerializeVariable(stream, node.Left);
      }
      if (writeRightOffset)
      {

        // The right slot is patched only after the entire left subtree is written, so it points
        // past that subtree.
        PersistenceHelpers.WriteStreamPositionUInt32AndGoBack(stream, rightOffsetPos);
        SerializeVariable(stream, node.Right);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:RALROVO.Db.Server.DataStorage.FileBackend.Indexing.PermanentFileDiskIndex"/> class.
    /// </summary>
    /// <param name="diskIndexStream">Disk index stream.</param>
    /// <param name="variableNameCache">Cache of shared variable names.</param>
    /// <param name="cacheMaxGtTimes">Whether to keep the max good through times in memory.</param>
    public PermanentFileDiskIndex(PreallocatedFileSet diskIndexStream, VariableNameCache variableNameCache, bool cacheMaxGtTimes)
    {
      if (diskIndexStream == null)
        throw new ArgumentNullException("diskIndexStream");

      m_DiskIndexStream = diskIndexStream;

      m_CacheMaxGtTimes = cacheMaxGtTimes;

      m_VariableTree = new BinaryTree<BaseVariable, BaseVariableIdComparer>(BaseVariableIdComparer.Default);

      //Info: Make sure m_HeaderFields & times are set, if not error
      m_FirstVariablePos = GetVariableTreeOffset(out m_HeaderFields, out m_MinTimestamp, out m_MaxGoodThrough);

      // Offset 0 means an empty or variable-less index; no node is read and m_VariableNames is
      // left unassigned.
      if (m_FirstVariablePos > 0)
      {
        // Used only for the log line; for example, a base name data_pfdx gives data.
        string fileId = diskIndexStream.BaseFileName.Replace("_" + DATA_NAME, "");
        long? usedDiskBytes = GetHeaderFieldsValue<long>(RcwDbFileHeaderField.UsedDiskBytes);
        long? valuesTotal = GetHeaderFieldsValue<long>(RcwDbFileHeaderField.ValuesTotal);
        long? valuesUncompressed = GetHeaderFieldsValue<long>(RcwDbFileHeaderField.ValuesUncompressed);

        RalrovoDbTraceSource.Engine.TraceInformation("{0}: {1} B", fileId, usedDiskBytes.HasValue ? usedDiskBytes.Value.ToString("n0") : "?");
        RalrovoDbTraceSource.Engine.TraceInformation("Values Total: {0} Uncompressed: {1}",
          valuesTotal.HasValue ? valuesTotal.Value.ToString("n0") : "?",
          valuesUncompressed.HasValue ? valuesUncompressed.Value.ToString("n0") : "?");

        // The root is read first; a failed read returns null and leaves both the tree and the name
        // list unassigned.
        BaseVariable root = ReadBaseVariableFromDisk(m_FirstVariablePos, variableNameCache);
        if (root != null)
        {
          // A root whose InnerId is empty is not added to the tree, and the name list is created
          // with no entries.
          if (root.InnerId == "") // empty file
          {
            m_VariableNames = new SegmentedList<string>(1, 10);
            return;
          }

          m_VariableTree.Add(root);
          // Loads all remaining nodes; the returned count includes the root.
          int count = ReadBaseVariableTree(variableNameCache);

          //Info: Ok, this fells with an exception when the below numbers do not match!
          m_VariableNames = GetVariableNames(count);
        }
      }
    }
    /// <summary>
    /// read offset for first serialized variable from the stream
    /// </summary>
    private uint GetVariableTreeOffset(out HeaderFields headerFields, out DateTime minTimestamp, out DateTime maxGoodThrough)
    {
      // Out values start at the empty-index defaults, which is what callers get when the flag byte
      // says empty.
      headerFields = null;
      minTimestamp = DateTime.MinValue;
      maxGoodThrough = DateTime.MaxValue;

      try
      {
        // Runs the checksum and header check first, then rewinds to 0 before locating the data
        // offset.
        PersistenceHelpers.VerifyChecksumAndReadAllHeaders(m_DiskIndexStream);
        m_DiskIndexStream.Position = 0;

        // read data offset
        long dataOffset = PersistenceHelpers.GetDataOffset(m_DiskIndexStream, 0, DATA_NAME, out headerFields);
        m_DiskIndexStream.Position = dataOffset;

        // Bit 1 of the flag byte marks a non-empty index; WriteIndex writes 1.
        if ((PersistenceHelpers.ReadByteFromStream(m_DiskIndexStream) & 1) != 1) // is empty
          return 0U;

        dataOffset = PersistenceHelpers.ReadInt64FromStream(m_DiskIndexStream);
        // Ticks are read back as UTC DateTime values.
        minTimestamp = new DateTime(dataOffset, DateTimeKind.Utc);

        dataOffset = PersistenceHelpers.ReadInt64FromStream(m_DiskIndexStream);
        maxGoodThrough = new DateTime(dataOffset, DateTimeKind.Utc);

        // Captured before the next byte is read, so the returned offset points at the start of the
        // root node's record.
        uint pos = (uint)m_DiskIndexStream.Position;

        // Bit 2 is ElmType.Variable; any other byte here, such as EOF (8), means no node follows.
        if ((PersistenceHelpers.ReadByteFromStream(m_DiskIndexStream) & 2) == 2)
          return pos;

        return 0U;
      }
      catch (Exception ex)
      {
        // Errors are logged and rethrown, so a file that fails these reads fails construction.
        RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Disk index: data position not found. Exception:{0}", ex.Message);
        throw;
      }
    }

    /// <summary>
    /// Reads one node's base record at filePos under a lock on the stream, since each read moves
    /// its shared position. In cache mode the result is a CacheVariable that also reads the max
    /// good-through stamp; otherwise it is a plain BaseVariable. Any exception is logged and
    /// becomes null, which callers treat as a missing node.
    /// </summary>
    private BaseVariable ReadBaseVariableFromDisk(uint filePos, VariableNameCache variableNameCache)
    {
      try
      {
        lock (m_DiskIndexStream)
        {
          BaseVariable baseVariable;
          if (m_CacheMaxGtTimes)
          {
            // read last MaxGt time of tm serie
            var cacheVar = new CacheVariable(filePos);
            cacheVar.DeserializeBase(m_DiskIndexStream, variableNameCache);
            cacheVar.DeserializeMaxGtStamp(m_DiskIndexStream); // read maxGt data
            baseVariable = cacheVar;
          }
          else
          {
            baseVariable = new BaseVariable(filePos);
            baseVariable.DeserializeBase(m_DiskIndexStream, variableNameCache);
          }
          return baseVariable;
        }
      }
      catch (Exception ex)
      {
        RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Reading of DiskVariable at position '{0}' failed. Exception:{1}", filePos, ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Loads the tree breadth first under the write lock, attaching a child only when its on-disk
    /// offset is nonzero and it is not already attached. The return value counts every dequeued
    /// node, root included. A child whose read failed is not attached, so its subtree is neither
    /// loaded nor counted. The lock order, tree lock then stream lock inside
    /// ReadBaseVariableFromDisk, matches GetVariable.
    /// </summary>
    private int ReadBaseVariableTree(VariableNameCache variableNameCache)
    {
      int count = 0;

      m_TreeLock.EnterWriteLock(); // lock tree
      try
      {
        BinaryTreeNode<BaseVariable> root = m_VariableTree.Root;

        Queue<BinaryTreeNode<BaseVariable>> queue = new Queue<BinaryTreeNode<BaseVariable>>();
        queue.Enqueue(root);

        while (queue.Count > 0) // breadth first load BST
        {
          BinaryTreeNode<BaseVariable> node = queue.Dequeue();
          count++;

          if (node.Data.LeftVariablePos > 0)
          {
            if (node.Left == null)
            {
              BaseVariable child = ReadBaseVariableFromDisk(node.Data.LeftVariablePos, variableNameCache);
              if (child != null)
                node.AttachLeft(child);
            }
            if (node.Left != null)
              queue.Enqueue(node.Left);
          }

          if (node.Data.RightVariablePos > 0)
          {
            if (node.Right == null)
            {
              BaseVariable child = ReadBaseVariableFromDisk(node.Data.RightVariablePos, variableNameCache);
              if (child != null)
                node.AttachRight(child);
            }
            if (node.Right != null)
              queue.Enqueue(node.Right);
          }
        }
      }
      finally
      {
        m_TreeLock.ExitWriteLock();
      }

      return count;
    }

    /// <summary>
    /// Collects every InnerId breadth first under the read lock, then sorts them with the
    /// invariant-culture comparer, so names come out in that order rather than in tree order.
    /// </summary>
    private SegmentedList<string> GetVariableNames(int count)
    {
      SegmentedList<string> ids = new SegmentedList<string>(count, 10000);

      m_TreeLock.EnterReadLock(); // lock tree
      try
      {
        Queue<BinaryTreeNode<BaseVariable>> queue = new Queue<BinaryTreeNode<BaseVariable>>();
        if (m_VariableTree.Root != null)
          queue.Enqueue(m_VariableTree.Root);
        while (queue.Count > 0) // breadth first walk of BST
        {
          BinaryTreeNode<BaseVariable> node = queue.Dequeue();
          ids.Add(node.Data.InnerId);

          if (node.Left != null)
            queue.Enqueue(node.Left);
          if (node.Right != null)
            queue.Enqueue(node.Right);
        }
      }
      finally
      {
        m_TreeLock.ExitReadLock();
      }

      ids.Sort(StringComparer.InvariantCulture); // sort variable names

      // Compares against the node count from ReadBaseVariableTree; a mismatch throws and fails
      // construction.
      if (ids.Count != count)
        throw new InvalidOperationException("Variables count:'" + count + "' differs from list length:'" + ids.Count + "'");

      return ids;
    }

    /// <summary>
    /// Writes a text dump of every loaded node to BaseFileName plus ".txt" in BasePath, replacing
    /// any file of that name. Nodes are sorted by BaseVariableIdComparer, one line per node with
    /// its id and record position.
    /// </summary>
    public void SaveDiskIndexVariables()
    {
      SegmentedList<BaseVariable> ids = new SegmentedList<BaseVariable>(1000, 10000);

      m_TreeLock.EnterReadLock(); // lock tree
      try
      {
        Queue<BinaryTreeNode<BaseVariable>> queue = new Queue<BinaryTreeNode<BaseVariable>>();
        if (m_VariableTree.Root != null)
          queue.Enqueue(m_VariableTree.Root);
        while (queue.Count > 0) // breadth first walk of BST
        {

          BinaryTreeNode<BaseVariable> node = queue.Dequeue();
          ids.Add(node.Data);

          if (node.Left != null)
            queue.Enqueue(node.Left);
          if (node.Right != null)
            queue.Enqueue(node.Right);
        }
      }
      finally
      {
        m_TreeLock.ExitReadLock();
      }

      ids.Sort(BaseVariableIdComparer.Default);

      using (StreamWriter writer = new StreamWriter(Path.Combine(m_DiskIndexStream.BasePath, m_DiskIndexStream.BaseFileName + ".txt")))
        foreach (BaseVariable baseVariable in ids)
          writer.WriteLine("{0} fPos={1}", baseVariable.InnerId, baseVariable.ElmPos);
    }

    /// <summary>
    /// Searches the preloaded tree under the read lock, calling FindClosest again from the last
    /// node reached. It stops on an exact match (compareResult 0), or when the on-disk child offset
    /// on the needed side is 0, which means not found. With fullVariableRequired false the
    /// in-memory node is returned: a BaseVariable or, in cache mode, a CacheVariable. With true, a
    /// DiskVariable is deserialized from the node's ElmPos under the stream lock, so each such call
    /// reads from disk.
    /// </summary>
    internal BaseVariable GetVariable(string id, bool fullVariableRequired)
    {
      // Null or empty ids count as not found rather than as an error.
      if (string.IsNullOrEmpty(id))
        return null;

      BaseVariable found;

      m_TreeLock.EnterReadLock(); // lock tree
      try
      {
        int compareResult;
        BaseVariable search = new BaseVariable(id);
        BinaryTreeNode<BaseVariable> parent = null, node = null;
        while (true)
        {
          node = m_VariableTree.FindClosest(parent, out compareResult, search);
          if (node == null)
          {
            found = null;
            break;
          }

          if (compareResult == 0)
          {
            BaseVariable diskVar = node.Data;
            if (!fullVariableRequired)
            {
              found = diskVar;
            }
            else
            {
              DiskVariable variable = new DiskVariable(diskVar.ElmPos);
              lock (m_DiskIndexStream)
              {
                variable.Deserialize(m_DiskIndexStream);
              }
              found = variable;
            }
            break;
          }

          if (compareResult < 0)
          {
            if (node.Data.LeftVariablePos == 0)
            {
              found = null;
              break;
            }

            // The on-disk offset says a left child exists but none is attached, which happens when
            // that child's read failed during loading.
            if (node.Left == null)
              throw new InvalidOperationException("Tree should be preloaded");

            parent = node;
          }
          else if (compareResult > 0)
          {
            if (node.Data.RightVariablePos == 0)
            {
              found = null;
              break;
            }

            if (node.Right == null)
              throw new InvalidOperationException("Tree should be preloaded");

            parent = node;
          }
        }
      }
      finally
      {
        m_TreeLock.ExitReadLock();
      }

      return found;
    }

    /// <summary>
    /// Reads the full variable from disk each time; null when the id is missing or empty.
    /// </summary>
    ITimeLineVariable IDataFileIndex.this[string timeLineId]
    {
      get { return GetVariable(timeLineId, true) as DiskVariable; }
    }

    /// <summary>
    /// Both ends are inclusive: with MinTimestamp 10:00 and MaxGoodThrough 12:00, a seek from 12:00
    /// to 13:00 overlaps, since neither test is strictly true.
    /// </summary>
    bool IDataFileIndex.IsTimeOverlap(DateTime seekFrom, DateTime seekTo)
    {
      if (m_MaxGoodThrough < seekFrom)
        return false;
      if (seekTo < m_MinTimestamp)
        return false;
      return true;
    }

    bool IDataFileIndex.ContainsTimeLine(string timeLineId, DateTime seekFrom, DateTime seekTo)
    {
      // Empty ids throw ArgumentNullException here, while the other lookups throw
      // ArgumentException.
      if (string.IsNullOrEmpty(timeLineId))
        throw new ArgumentNullException("timeLineId");

      DiskVariable variable = GetVariable(timeLineId, true) as DiskVariable;
      if (variable == null)
        return false;

      // Returns true as soon as any region overlaps; each call deserializes the variable from
      // disk.
      foreach (DiskRegion region in variable.Bag.Regions)
      {
        if (region.IsTimeOverlap(seekFrom, seekTo))
          return true;
      }

      return false;
    }

    IList<StoredValue> IDataFileIndex.GetMinTimestampValues(string innerId)
    {
      if (string.IsNullOrEmpty(innerId))
        throw new ArgumentException("innerId is empty");

      DiskVariable variable = GetVariable(innerId, true) as DiskVariable;
      // Missing ids give the shared NoneValues rather than null.
      return variable == null ? DiskVariable.NoneValues : variable.MinTsValues;
    }

    IList<StoredValue> IDataFileIndex.GetMaxGoodThroughValues(string innerId)
    {
      if (string.IsNullOrEmpty(innerId))
        throw new ArgumentException("innerId is empty");

      DiskVariable variable = GetVariable(innerId, true) as DiskVariable;
      return variable == null ? DiskVariable.NoneValues : variable.MaxGtValues;
    }

    IList<StoredValue> IDataFileIndex.GetMaxGoodThroughAsValue(string innerId)
    {
      if (string.IsNullOrEmpty(innerId))
        throw new ArgumentException("innerId is empty");

      // In cache mode the stamp comes from the in-memory CacheVariable with no disk read, and
      // DateTime.MinValue there counts as no stamp. Otherwise the full variable is read and the
      // GoodThrough of its first MaxGtValues entry is used. Either way the result is a single
      // value made by StoredValue.CreateFictive, or NoneValues.
      if (m_CacheMaxGtTimes)
      {
        CacheVariable variable = GetVariable(innerId, false) as CacheVariable;
        if (variable != null && variable.MaxGtStamp != DateTime.MinValue)
          return new[] { StoredValue.CreateFictive(variable.MaxGtStamp) };
      }
      else
      {
        DiskVariable variable = GetVariable(innerId, true) as DiskVariable;
        if (variable != null && variable.MaxGtValues != null && variable.MaxGtValues.Length != 0)
          return new[] { StoredValue.CreateFictive(variable.MaxGtValues[0].GoodThrough) };
      }

      return DiskVariable.NoneValues;
    }

    IList<IDataRegion> IDataFileIndex.GetRegions(string innerId)
    {
      if (string.IsNullOrEmpty(innerId))
        throw new ArgumentException("innerId is empty");

      DiskVariable variable = GetVariable(innerId, true) as DiskVariable;
      // A missing id gives an empty DiskRegion array.
      return variable == null ? new DiskRegion[0] : variable.Bag.Regions;
    }

    IList<IDataRegion> IDataFileIndex.GetRegions(string innerId, DateTime seekFrom, DateTime seekTo)
    {
      if (string.IsNullOrEmpty(innerId))
        throw new ArgumentException("innerId is empty");

      DiskVariable variable = GetVariable(innerId, true) as DiskVariable;
      if (variable == null)
        return new List<IDataRegion>();

      // Capacity is the full region count, the most that can overlap.
      var overlappingRegions = new List<IDataRegion>(variable.Bag.Regions.Length);
      foreach (DiskRegion region in variable.Bag.Regions)
      {
        if (region.IsTimeOverlap(seekFrom, seekTo))
          overlappingRegions.Add(region);
      }

      return overlappingRegions;
    }

    public void DumpVariable(string innerId)
    {
      // Dumps the variable only if the id is found; missing ids are ignored.
      DiskVariable variable = GetVariable(innerId, true) as DiskVariable;
      if (variable != null)
        variable.Dump();
    }

    void IDataFileIndex.Close()
    {
      Dispose();
    }

    #region IDisposable Members

    private bool m_disposed;

    /// <summary>
    /// Frees the stream's infrastructure at most once; a bulk-save instance has no stream, so it
    /// only sets the flag. The interface's Close calls this.
    /// </summary>
    public void Dispose()
    {
      if (!m_disposed && m_DiskIndexStream != null)
      {
        m_DiskIndexStream.FreeInfrastructure();
      }
      m_disposed = true;
    }

    #endregion
  }

  /// <summary>
  /// Interns variable ids so that equal names share one string instance; every access is serialized
  /// by locking the dictionary.
  /// </summary>
  public class VariableNameCache
  {
    private readonly Dictionary<string, string> m_UniqueNames;

    internal VariableNameCache()
    {
      m_UniqueNames = new Dictionary<string, string>();
    }

    /// <summary>
    /// Throws if the name is already present, including when GetUniqueName added it earlier.
    /// </summary>
    internal void AddUniqueName(string innerId)
    {
      lock (m_UniqueNames)
      {
        string found;
        if (m_UniqueNames.TryGetValue(innerId, out found))
          throw new InvalidOperationException("Unique name already exists: '" + innerId + "'");

        m_UniqueNames.Add(innerId, innerId);
      }
    }

    /// <summary>
    /// Returns the stored instance for an equal id, adding the given one when none exists; for
    /// example, two separately built "a" strings both come back as the first one stored.
    /// </summary>
    internal string GetUniqueName(string innerId)
    {
      lock (m_UniqueNames)
      {
        string found;
        if (m_UniqueNames.TryGetValue(innerId, out found))
          return found;

        m_UniqueNames.Add(innerId, innerId);
        return innerId;
      }
    }
  }
}
