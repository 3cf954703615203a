/*
 * Holds the DiskRegion entries of one variable; when built from a list they are sorted with
 * BaseElementTimeComparer. Serialize writes the region count and then each region, and Deserialize
 * reads them back in the same order. Just before the first region, and before the last one when
 * there are several, Serialize passes a caller-supplied position to PersistenceHelpers while the
 * stream sits at that region's start.
 */
using System;
using System.IO;
using System.Collections.Generic;
using RALROVO.Db.Server.Infrastructure.FileBackend;

namespace RALROVO.Db.Server.DataStorage.FileBackend.Indexing
{
    class BagVariable
    {
        /// <summary>Every region marks a new PF file.</summary>
        private DiskRegion[] m_Regions;
        #region Construction

        // Creates the Variable from it's Serialized Form

        internal BagVariable() { }

        /// <summary>
        /// A null or empty list is rejected, so a variable built here always has at least one
        /// region; the list is copied to an array and sorted in place through the BaseElement[]
        /// view.
        /// </summary>
        internal BagVariable(List<DiskRegion> regions)
        {
            if (regions == null) throw new ArgumentNullException("regions");
            if (regions.Count == 0) throw new ArgumentException("regions empty");

            m_Regions = regions.ToArray();

            BaseElement[] array = m_Regions;
            Array.Sort(array, BaseElementTimeComparer.Default);
        }

        /// <summary>
        /// Leaves count null slots for the caller to fill.
        /// </summary>
        internal BagVariable(int count)
        {
            m_Regions = new DiskRegion[count];
        }

        #endregion

        #region Properties

        internal bool SingleRegion
        {
            get { return m_Regions.Length == 1; }
        }

        internal DiskRegion[] Regions
        {
            get { return m_Regions; }
        }

        #endregion

        #region Methods

        internal void Serialize(Stream stream, long updateFirstRegionPos, long updateLastRegionPos)
        {
            int size = m_Regions.Length;
            PersistenceHelpers.WriteArraySizeToStream(stream, size);
            if (m_Regions != null)
            {
                for (int i = 0; i < m_Regions.Length; i++)
                {
                    // With three regions, updateFirstRegionPos is used at i = 0 and
                    // updateLastRegionPos at i = 2; with one region only updateFirstRegionPos is
                    // used.
                    if (i == 0)
                        PersistenceHelpers.WriteStreamPositionUInt32AndGoBack(stream, updateFirstRegionPos);
                    if (m_Regions.Length > 1 && i == (m_Regions.Length - 1))
                        PersistenceHelpers.WriteStreamPositionUInt32AndGoBack(stream, updateLastRegionPos);
                    m_Regions[i].Serialize(stream);
                }
            }
        }

        internal void Deserialize(Stream stream)
        {
            var size = PersistenceHelpers.ReadArraySizeFromStream(stream);
            m_Regions = BaseElement.CreateArray<DiskRegion>(size);
            for (int i = 0; i < m_Regions.Length; i++)
            {
                m_Regions[i] = new DiskRegion();
                m_Regions[i].Deserialize(stream, true);
            }
        }

        #endregion
    }
}
