/*
 * Represents a time line variable record in the disk index, adding to BaseVariable a BagVariable
 * that holds its regions in order. MinTsValues come from the first region and MaxGtValues from the
 * last, and GetTimeRange combines these across many variables. Serialize writes the header with
 * zero placeholders and reports their positions for later patching. Deserialize reads the header
 * and the bag back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Db.Server.Infrastructure;
using RALROVO.Db.Server.Infrastructure.FileBackend;

namespace RALROVO.Db.Server.DataStorage.FileBackend.Indexing {
    internal class DiskVariable : BaseVariable, ITimeLineVariable {
        internal static readonly StoredValue[] NoneValues = new StoredValue[0];
        private readonly BagVariable m_Bag;

        public DiskVariable(string innerId, List<DiskRegion> regions)
            : base(innerId) {
            m_Bag = new BagVariable(regions);
        }

        public DiskVariable()
            : base() {
            m_Bag = new BagVariable(0);
        }

        public DiskVariable(uint elmPos)
            : base(elmPos) {
            m_Bag = new BagVariable();
        }

        /// <summary>
        /// m_Bag stays null with this constructor.
        /// </summary>
        public DiskVariable(string innerId): base(innerId) {         
        }

        public BagVariable Bag {
            get { return m_Bag; }
        }

        #region Implementation of ITimeLineVariable
        string ITimeLineVariable.TimeLineId {
            get { return InnerId; }
        }

        IList<IDataRegion> ITimeLineVariable.Regions {
            get { return m_Bag.Regions; }
        }

        int ITimeLineVariable.CountValues() {
            int valueCount = 0;
            foreach (DiskRegion region in m_Bag.Regions) {
                valueCount += region.Bag.ValueCount;
            }
            return valueCount;
        }
        #endregion

        internal StoredValue[] MinTsValues {
            get {
                if (m_Bag.Regions.Length > 0) {
                    return m_Bag.Regions[0].Bag.MinTsValues;
                }
                return NoneValues;
            }
        }

        internal StoredValue[] MaxGtValues {
            get {
                if (m_Bag.Regions.Length > 0) {
                    return m_Bag.Regions[m_Bag.Regions.Length - 1].Bag.MaxGtValues;
                }
                return NoneValues;
            }
        }

        /// <summary>
        /// Computes the earliest timestamp and the latest good-through across all items. Each item
        /// must be a DiskVariable whose first region has at least one MinTs value and whose last
        /// region has at least one MaxGt value, because index 0 is read unchecked. For example,
        /// first timestamps of 10:00 and 09:00 give a minTimestamp of 09:00.
        /// </summary>
        internal static void GetTimeRange(IList<BaseVariable> items, out DateTime minTimestamp, out DateTime maxGoodThrough) {
            minTimestamp = DateTime.MaxValue;
            maxGoodThrough = DateTime.MinValue;
            for (int i = 0; i < items.Count; i++) {
                DiskVariable variable = (DiskVariable)items[i];
                if (variable.MinTsValues[0].Timestamp < minTimestamp) {
                    minTimestamp = variable.MinTsValues[0].Timestamp;
                }
                if (variable.MaxGtValues[0].GoodThrough > maxGoodThrough) {
                    maxGoodThrough = variable.MaxGtValues[0].GoodThrough;
                }
            }
        }

        /// <summary>
        /// Writes this layout: a flags byte (2 marks a variable, 16 a single region, 32 a left
        /// link, 64 a right link), the size-prefixed name, the first-region slot, the last-region
        /// slot unless the variable has a single region, then optional left and right slots, all
        /// written as 0. This order must match DeserializeBase. The positions of the left and right
        /// slots are returned through the ref arguments, and the region slot positions are passed
        /// to the bag, so the real offsets can be written later.
        /// </summary>
        internal void Serialize(Stream stream, bool isLeftNode, ref long updateLeftVarPos, bool isRightNode, ref long updateRightVarPos) {
            byte flags = 2;
            if (m_Bag.SingleRegion) {
                flags |= 16;
            }
            if (isLeftNode) {
                flags |= 32;
            }
            if (isRightNode) {
                flags |= 64;
            }
            // First.
            PersistenceHelpers.WriteByteToStream(stream, flags);
            PersistenceHelpers.WriteSizeStringToStream(stream, InnerId);
            long updateNextRegPos = 0;
            long updateLastRegPos = 0;
            // Second.
            updateNextRegPos = stream.Position;
            PersistenceHelpers.WriteUInt32ToStream(stream, 0);
            // Third.
            if (!m_Bag.SingleRegion) {
                updateLastRegPos = stream.Position;
                PersistenceHelpers.WriteUInt32ToStream(stream, 0);
            }
            // Fourth.
            if (isLeftNode) {
                updateLeftVarPos = stream.Position;
                PersistenceHelpers.WriteUInt32ToStream(stream, 0);
            }
            // Fifth.
            if (isRightNode) {
                updateRightVarPos = stream.Position;
                PersistenceHelpers.WriteUInt32ToStream(stream, 0);
            }
            m_Bag.Serialize(stream, updateNextRegPos, updateLastRegPos);
        }

        internal void Deserialize(Stream stream) {
            stream.Position = ElmPos;
            // No name cache is passed, so the name is kept exactly as read.
            DeserializeBase(stream, null);
            m_Bag.Deserialize(stream);
        }

        public void Dump() {
            Console.WriteLine();
            Console.WriteLine("Variable: '{0}'", InnerId);
            if (Bag != null && Bag.Regions != null) {
                Console.WriteLine(" Regions: {0}", Bag.Regions.Length);
                foreach (DiskRegion region in Bag.Regions) {
                    region.Dump();
                }
            }
        }
    }
}
