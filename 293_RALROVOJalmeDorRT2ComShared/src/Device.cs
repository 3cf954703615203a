/*
 * Provides the common state of a device: groups of read elements, a list of write elements, a name
 * and a note. Init hands the driver to every read group and write element, passing the device
 * along; InitGroup and InitWrites repeat parts of that for a single group or for the writes only.
 * The arrays may be null after construction or after ReadFrom finds no list, and several members
 * check for that. They are grown through Extensions.Add and emptied by ClearGroups and
 * ClearWrites. ReadFrom and WriteTo store groups and write elements as abstract object lists,
 * keeping only entries of the generic types on reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
   
    /// <summary>
    /// RGT is a read group of RGET elements, and WET is the write element type.
    /// </summary>
    public abstract class Device<RGT, RGET, WET> : IRalrovoSerializable, IDevice
        where RGT : ReadGroup<RGET>
        where RGET : ReadElement
        where WET : WriteElement
    {
        protected static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();
        //array with different groups of readelements
        internal RGT[] m_ReadGroups;

        //array of different writeable elements
        private WET[] m_WriteElements;

        //name
        private string m_Name;

        //note
        private string m_Note;
        
        /// <summary>
        /// gets the read elements
        /// </summary>
        public IEnumerable<ReadElement> ReadElements
        {
            get
            {
                // SelectMany runs when the caller enumerates, flattening the groups in order, so
                // m_ReadGroups must be non-null at that point.
                return m_ReadGroups.SelectMany(rg => rg.ReadElements);
            }
        }

        /// <summary>
        /// Gets the read groups
        /// </summary>
        public IEnumerable<RGT> ReadGroups
        {
            get
            {
                // Returns the backing array itself, which is null when no groups are set.
                return m_ReadGroups;
            }
        }

        public RGT GetReadGroupByIndex(int index)
        {
            // index must lie within 0 to ReadGroupsCount - 1.
            return m_ReadGroups[index];
        }

        /// <summary>
        /// Gets the write elements
        /// </summary>
        public IEnumerable<WriteElement> WriteElements
        {
           get
            {
                return m_WriteElements;
            }
        }

        /// <summary>
        /// Gets the name of this device
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        /// <summary>
        /// Gets the note for this device
        /// </summary>
        public string Note
        {
            get
            {
                return m_Note;
            }
            set
            {
                m_Note = value;
            }
        }
        
        /// <summary>
        /// Creates a new device
        /// </summary>
        public Device()
            : base()
        {
        }

        /// <summary>
        /// Initializes this device
        /// </summary>
        public virtual void Init(AsyncDriverBase baseDriver)
        {
            if (this.m_ReadGroups != null)
            {
                for (int i = 0; i < this.m_ReadGroups.Length; ++i)
                {
                    // Groups receive the driver first and the device second; write elements
                    // receive them in the reverse order.
                    m_ReadGroups[i].Init(baseDriver, this);
                }
            }

            if (this.m_WriteElements != null)
            {
                for (int i = 0; i < this.m_WriteElements.Length; ++i)
                {
                    m_WriteElements[i].Init(this, baseDriver);
                }
            }
        }

        /// <summary>
        /// Does not check that readGroup belongs to this device; a null group is ignored.
        /// </summary>
        public virtual void InitGroup(AsyncDriverBase baseDriver, RGT readGroup)
        {
            if (readGroup != null)
            {
                readGroup.Init(baseDriver, this);
            }
        }

        public virtual void InitWrites(AsyncDriverBase baseDriver)
        {
            if (this.m_WriteElements != null)
            {
                for (int i = 0; i < this.m_WriteElements.Length; ++i)
                {
                    m_WriteElements[i].Init(this, baseDriver);
                }
            }
        }

        /// <summary>
        /// Determines if this element contains the specified read group
        /// </summary>
        /// <param name="group">The read group to check</param>
        /// <returns>True or false</returns>
        public bool ContainsGroup(RGT group)
        {
            if (group == null)
            {
                return false;
            }

            if (this.m_ReadGroups != null)
            {
                for (int i = 0; i < this.m_ReadGroups.Length; ++i)
                {
                    // Because RGT is constrained to a class, == here is reference identity, so a
                    // different object holding equal data is not found.
                    if (this.m_ReadGroups[i] == group)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if this element contains the specified write element
        /// </summary>
        /// <param name="writeElement">The write element to check</param>
        /// <returns>True or false</returns>
        public bool Contains(WET writeElement)
        {
            // A null argument or no write elements gives false; as in ContainsGroup, the
            // comparison is by reference.
            if (writeElement == null || this.m_WriteElements == null)
            {
                return false;
            }
            for (int i = 0; i < this.m_WriteElements.Length; ++i)
            {
                if (this.m_WriteElements[i] == writeElement)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds every group that holds readElement to priorityGroups, after any entries already
        /// there. Nothing is added when readElement is not an RGET. m_ReadGroups must be non-null
        /// here.
        /// </summary>
        internal void FillGroupsContainingReadElement(ReadElement readElement, ICollection<RGT> priorityGroups)
        {
            RGET r = readElement as RGET;
            if (r != null)
            {
                for (int j = 0; j < this.m_ReadGroups.Length; ++j)
                {
                    if (this.m_ReadGroups[j].Contains(r))
                    {
                        priorityGroups.Add(this.m_ReadGroups[j]);
                    }
                }
            }
        }

        /// <summary>
        /// Clears all read groups
        /// </summary>
        public void ClearGroups()
        {
            // Leaves an empty array rather than null, so ReadGroupsCount becomes 0 and
            // ReadElements can be enumerated.
            this.m_ReadGroups = new RGT[0];
        }

        /// <summary>
        /// Adds a read group
        /// </summary>
        public void AddReadGroup(RGT group)
        {
            // The field is passed by reference so the helper can store a new array in it.
            Extensions.Add(ref m_ReadGroups, group);
        }

        /// <summary>
        /// Clears the write elements
        /// </summary>
        public void ClearWrites()
        {
            this.m_WriteElements = new WET[0];
        }

        public bool HasWrites
        {
            get
            {
                // False when the array is null and when it is empty.
                return (this.m_WriteElements != null) && (this.m_WriteElements.Length > 0);
            }
        }

        /// <summary>
        /// Adds a write elements
        /// </summary>
        public void AddWriteElement(WET writeElement)
        {
            Extensions.Add(ref m_WriteElements, writeElement);
        }

        /// <summary>
        /// Reads this element from a reader
        /// </summary>
        public virtual void ReadFrom(IReader reader)
        {
            // Both arrays are reset first, so a list missing from the input leaves null instead of
            // the previous contents.
            m_ReadGroups = null;
            m_WriteElements = null;
            this.m_Name = reader.ReadValueAsAttribute<string>(RT2ComNamespaces.Rt2ComNamespace, "name", string.Empty);
            this.m_Note = reader.ReadValueAsAttribute<string>(RT2ComNamespaces.Rt2ComNamespace, "note", string.Empty);
            var rgs = reader.ReadListOfAbstractObjects(RT2ComNamespaces.Rt2ComNamespace, "rgs", "g");
            if (rgs != null)
                this.m_ReadGroups = rgs.OfType<RGT>().ToArray();
            var wes = reader.ReadListOfAbstractObjects(RT2ComNamespaces.Rt2ComNamespace, "wes", "e");
            if (wes != null)
                this.m_WriteElements = wes.OfType<WET>().ToArray();
        }   

        /// <summary>
        /// Writes this element to a writer
        /// </summary>
        public virtual void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>(RT2ComNamespaces.Rt2ComNamespace, "name", this.m_Name);
            writer.WriteValueAsAttribute<string>(RT2ComNamespaces.Rt2ComNamespace, "note", this.m_Note);
            // Null arrays write no list, and ReadFrom restores that as null.
            if (this.m_ReadGroups != null)
            {
                writer.WriteListOfAbstractObjects<RGT>(RT2ComNamespaces.Rt2ComNamespace, "rgs", "g", 
                    this.m_ReadGroups);
            }
            if (this.m_WriteElements != null)
            {
                writer.WriteListOfAbstractObjects<WET>(RT2ComNamespaces.Rt2ComNamespace, "wes", "e",
                    this.m_WriteElements);
            }
        }

        public RGT FindGroup(Predicate<RGT> match)
        {
            // Array.Find returns the first match in group order, or null when none matches.
            if (this.m_ReadGroups == null) return default(RGT);
            else return Array.Find<RGT>(this.m_ReadGroups, match);
        }

        #region IRalrovoSerializable Members

        public virtual string DefaultName
        {
            get
            {
                return "dev";
            }
        }

        public Guid TypeId
        {
            get
            {
                // Looks up the GUID by the runtime type, so each subclass is identified by its own
                // type rather than by Device.
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public int ReadGroupsCount
        {
            // 0 when no array is set.
            get { return this.m_ReadGroups != null ? this.m_ReadGroups.Length : 0; }
        }
        #endregion
    }
}
