/*
 * Collects the SSCP read and write elements requested during export and merges requests for the
 * same address, so each address is transferred once. It then packs the read elements into
 * telegram-sized read groups. Callers register elements through the GetOrAdd methods and get back
 * the first instance stored for that address. CreateReadGroups and CreateWriteElements read the
 * collected elements once registration is done. SscpReadGroupUpdatePeriod should be set before
 * grouping, because each group copies it when it is created.
 */
using RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative;
using RALROVO.Drivers.SscpParser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Task
{
    public class CommunicationElementsCache
    {
        /// <summary>
        /// Each element is both key and value. The comparer matches keys by address, so the stored
        /// value is the first element registered for an address.
        /// </summary>
        readonly Dictionary<SscpReadElement, SscpReadElement> m_ReadElements;
        readonly Dictionary<SscpWriteElement, SscpWriteElement> m_WriteElements;
        
        internal TimeSpan SscpReadGroupUpdatePeriod { get; set; }

        public CommunicationElementsCache()
        {
            m_ReadElements = new Dictionary<SscpReadElement, SscpReadElement>(new SscpReadElementReferenceEqualityComparer());
            m_WriteElements = new Dictionary<SscpWriteElement, SscpWriteElement>(new SscpWriteElementReferenceEqualityComparer());
        }

        /// <summary>
        /// Returns the stored element for readElement's address, or stores and returns readElement
        /// itself. existingElement tells the caller which of the two happened.
        /// </summary>
        internal SscpReadElement GetOrAddReadElement(SscpReadElement readElement, out bool existingElement)
        {
            SscpReadElement existingReadElement;
            existingElement = m_ReadElements.TryGetValue(readElement, out existingReadElement);
            if (!existingElement)
            {
                existingReadElement = readElement;
                m_ReadElements.Add(readElement, readElement);
            }
            return existingReadElement;
        }

        internal SscpWriteElement GetOrAddWriteElement(SscpWriteElement writeElement, out bool existingElement)
        {
            SscpWriteElement existingWriteElement;
            existingElement = m_WriteElements.TryGetValue(writeElement, out existingWriteElement);
            if (!existingElement)
            {
                existingWriteElement = writeElement;
                m_WriteElements.Add(writeElement, writeElement);
            }
            return existingWriteElement;
        }

        internal IEnumerable<SscpReadGroup> CreateReadGroups(int sscpTelegramSize)
        {
            SscpReadGroup readGroup = null;
            List<SscpReadGroup> readGroups = new List<SscpReadGroup>();

            // Starting above the telegram size forces the first non-RTC element to open a new
            // group, which is needed because readGroup is still null at that point.
            int capacity = sscpTelegramSize + 1;

            foreach (SscpReadElement readElement in m_ReadElements.Values)
            {
                // Elements whose time is the system RTC each get a group of their own and do not
                // count toward any packing capacity.
                if (readElement.Addr.TimeIsSystemRTC)
                {
                    SscpReadGroup newReadGroup = new SscpReadGroup(ValueTransferFlags.DontUpdateTimestamp, SscpReadGroupUpdatePeriod);
                    newReadGroup.AddElement(readElement);
                    readGroups.Add(newReadGroup);
                    continue;
                }
                //SSCP Doc is not very specific about lengths smaller than 3 bytes, 
                //but says that effective size is at least 12 bytes :-(
                int dorslen = (int)Math.Max(12, readElement.Addr.GetLength()); 

                // Example with a telegram size of 100 and twelve-byte entries: eight elements fill
                // 96 bytes, and the ninth would reach 108, so it opens a new group and the count
                // restarts. An entry longer than the telegram still goes into a fresh group and
                // ends up alone there.
                if (capacity + dorslen > sscpTelegramSize)
                {
                    capacity = 0;
                    readGroup = new SscpReadGroup(ValueTransferFlags.DontUpdateTimestamp, SscpReadGroupUpdatePeriod);
                    readGroups.Add(readGroup);
                }
                readGroup.AddElement(readElement);
                capacity += dorslen;
            }
            return readGroups;
        }

        internal IEnumerable<SscpWriteElement> CreateWriteElements()
        {
            return m_WriteElements.Values;
        }
    }

    /// <summary>
    /// Compares read elements by their Addr value rather than by instance, so two elements for one
    /// address count as the same dictionary key.
    /// </summary>
    internal class SscpReadElementReferenceEqualityComparer : IEqualityComparer<SscpReadElement>
    {
        public bool Equals(SscpReadElement x, SscpReadElement y)
        {
            if (x == null && y == null) return true;

            if (x != null && y != null)
            {
                return x.Addr.Equals(y.Addr);
            }
            return false;
        }
        public int GetHashCode(SscpReadElement obj)
        {
            return obj.Addr.GetHashCode();
        }
    }

    internal class SscpWriteElementReferenceEqualityComparer : IEqualityComparer<SscpWriteElement>
    {
        public bool Equals(SscpWriteElement x, SscpWriteElement y)
        {
            if (x == null && y == null) return true;

            if (x != null && y != null)
            {
                return x.Addr.Equals(y.Addr);
            }
            return false;
        }

        public int GetHashCode(SscpWriteElement obj)
        {
            return obj.Addr.GetHashCode();
        }
    }
}
