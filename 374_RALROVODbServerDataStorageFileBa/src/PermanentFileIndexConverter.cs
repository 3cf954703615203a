/*
 * Converts an existing permanent file index into the disk index format. The public method checks
 * the index file name, reads the old index with PermanentFileIndex.ReadIndex, converts it variable
 * by variable and region by region, and writes the result to a new file set named with the _pfdx
 * postfix. Regions without chunks and variables left without regions are dropped, and the counts
 * are printed to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Db.Server.DataStorage.FileBackend.Indexing;
using RALROVO.Db.Server.Infrastructure.FileBackend;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
    public static class PermanentFileIndexConverter
    {
        public static void ConvertToDiskIndex(string indexFileName, Int64 indexFileSize, Int64 indexFileGrowth)
        {
            // Nothing happens when the given file does not exist.
            if (File.Exists(indexFileName))
            {
                string dir = Path.GetDirectoryName(indexFileName);
                string name = Path.GetFileName(indexFileName);

                // plc check - index file extension
                int idx = name.LastIndexOf(".s");
                // Example: 'pf7_fidx.s00' becomes 'pf7_fidx'; because idx must be above zero, a
                // name that starts with '.s' is left unchanged.
                if (idx > 0)
                {
                    name = name.Remove(idx);
                }

                // plc check - critical part of name (index file postfix)
                if (name.EndsWith("_fidx") == false)
                {
                    throw new ArgumentException("Invalid name of file index: '" + name + "'");
                }

                PermanentFileDiskIndex diskIdx;

                // The old set is opened with PermanentFile's fixed index size and growth; the size
                // and growth arguments only apply to the new set.
                using (PreallocatedFileSet file = new PreallocatedFileSet(dir, name, false, PermanentFile.IndexFileSize, PermanentFile.IndexFileGrowth))
                {
                    // read prev index
                    var memIdx = PermanentFileIndex.ReadIndex(file);

                    // convert
                    diskIdx = ConvertToDiskIndex(memIdx);
                }

                // write new index

                string diskIdxName = name.Replace("_fidx", "_pfdx");

                // The new set name replaces every '_fidx' occurrence, so 'pf7_fidx' gives
                // 'pf7_pfdx'; a null diskIdx from the conversion is passed through as it is.
                using (PreallocatedFileSet file = new PreallocatedFileSet(dir, diskIdxName, true, indexFileSize, indexFileGrowth))
                {
                    PermanentFileDiskIndex.WriteIndex(file, diskIdx);
                }
            }
        }

        /// <summary>
        /// Returns null when no variable keeps a region, otherwise a disk index with fresh header
        /// fields, the overall time range and the variables arranged in a binary tree by id.
        /// </summary>
        private static PermanentFileDiskIndex ConvertToDiskIndex(PermanentFileIndex pfIndex)
        {
            var variables = new List<BaseVariable>(pfIndex.VariableCount);
            int varCount = 0;
            int regCount = 0;
            int chunkCount = 0;

            foreach (var mempVar in pfIndex.AllVariables)
            {
                var regions = new List<DiskRegion>();
                foreach (TimeLineRegionIndex mempRegion in mempVar.Regions)
                {
                    // Every region must belong to the variable that lists it; a mismatch stops the
                    // whole conversion with InvalidOperationException.
                    if (mempRegion.TimeLineId != mempVar.TimeLineId)
                    {
                        throw new InvalidOperationException("TimeLineId mismatch: '" + mempRegion.TimeLineId + "' x '" + mempVar.TimeLineId + "'");
                    }

                    DiskRegion diskRegion = ConvertToDiskRegion(mempRegion);

                    if (diskRegion != null)
                    {
                        regions.Add(diskRegion);
                        regCount++;
                        chunkCount += diskRegion.Bag.ValueChunks.Length;
                    }
                }

                if (regions.Count > 0)
                {
                    var diskVar = new DiskVariable(mempVar.TimeLineId, regions);
                    variables.Add(diskVar);
                    varCount++;
                }
            }

            Console.WriteLine("Disk index statistics:");
            Console.WriteLine("Variables count: {0}", varCount);
            Console.WriteLine("Regions count: {0}", regCount);
            Console.WriteLine("Chunks count: {0}", chunkCount);

            if (variables.Count > 0)
            {
                // The new header gets a fresh GUID, the current UTC time, zero used and allocated
                // space and no variable name.
                HeaderFields hf = new HeaderFields(
                    new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.FileGuid, Guid.NewGuid()),
                    new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.ModificationDateTime, DateTime.UtcNow),
                    new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.UsedSpace, 0L),
                    new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.AllocatedSpace, 0L),
                    new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.VariableName, null));

                DateTime minTs, maxTs;
                DiskVariable.GetTimeRange(variables, out minTs, out maxTs);
                var varTree = BinaryTree<BaseVariable, BaseVariableIdComparer>.CreateTree(variables, BaseVariableIdComparer.Default);
                return new PermanentFileDiskIndex(hf, minTs, maxTs, null, varTree);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Copies each chunk's MinTs, MaxGt and StartOffset into a DiskChunk and keeps the region's
        /// own bounds, boundary values, value count and offset; a region with no chunks yields
        /// null.
        /// </summary>
        private static DiskRegion ConvertToDiskRegion(TimeLineRegionIndex tlri)
        {
            var chunks = new List<IDataChunk>();

            foreach (var chunk in tlri.ValueChunks)
            {
                var diskChunk = new DiskChunk(chunk.MinTs, chunk.MaxGt, chunk.StartOffset);
                chunks.Add(diskChunk);
            }

            if (chunks.Count > 0)
            {
                return new DiskRegion(tlri.MinTs, tlri.MaxGt, tlri.MinTsValues, tlri.MaxGtValues, tlri.ValueCount, chunks, tlri.StartOffset);
            }
            else
            {
                return null;
            }
        }
    }
}
