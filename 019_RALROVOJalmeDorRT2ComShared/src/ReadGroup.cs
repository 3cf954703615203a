using RALROVO.Core.Persistence.Serialization;
using System;
using System.Linq;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    /// <summary>
    /// This is a set of read elements that is read from a device as one unit on its own schedule.
    /// The elements array may be null until it is loaded or added to.
    /// </summary>
    public abstract class ReadGroup<RGET> : IRalrovoSerializable where RGET : ReadElement
    {
        protected RGET[] m_ReadElements;
        public System.Collections.Generic.IList<RGET> ReadElements
        {
            get { return this.m_ReadElements; }
        }

        /// <summary>
        /// Time between two sequential readouts (default is zero).
        /// </summary>
        public TimeSpan UpdatePeriod { get; private set; }
        /// <summary>
        /// UTC time after which the read group is to be read again (default is DateTime.MinValue).
        /// </summary>
        internal DateTime ScheduledUpdateTimeStamp { get; private set; }
        /// <summary>
        /// If not MinValue, UTC time value when priority expires.
        /// </summary>
        internal DateTime PriorityExpirationTimeStamp { get; set; }

        /// <summary>
        /// This constructor leaves both timestamps at default(DateTime), which equals
        /// DateTime.MinValue, so the group is due immediately.
        /// </summary>
        public ReadGroup(TimeSpan updatePeriod)
        {
            this.UpdatePeriod = updatePeriod;
        }

        public ReadGroup()
        {
            this.UpdatePeriod = TimeSpan.Zero;
            this.ScheduledUpdateTimeStamp = DateTime.MinValue;
            this.PriorityExpirationTimeStamp = DateTime.MinValue;
        }

        /// <summary>
        /// Marks read group for immediate read operation.
        /// </summary>
        public void ScheduleUpdateNow()
        {
            // MinValue is always earlier than now, so the sequential scheduler picks this group on
            // its next pass.
            this.ScheduledUpdateTimeStamp = DateTime.MinValue;
        }

        /// <summary>
        /// Schedules the next update of the read group accorind to UpdatePeriod.
        /// </summary>
        public void ScheduleNextUpdate()
        {
            // A zero UpdatePeriod makes the group due again on almost every scan.
            this.ScheduledUpdateTimeStamp = DateTime.UtcNow + this.UpdatePeriod;
        }

        /// <summary>
        /// Initializes the driver read group and all its elements.
        /// <typeparam name="DT">Type of driver device.</typeparam>
        /// </summary>
        public virtual void Init<DT>(AsyncDriverBase baseDriver, DT parentDevice)
        {
            // Resetting the schedule makes every group read once right after the driver starts.
            this.ScheduledUpdateTimeStamp = DateTime.MinValue;

            if (this.m_ReadElements == null) { return; }

            for (int i = 0; i < this.m_ReadElements.Length; ++i)
            {
                this.m_ReadElements[i].Init<DT, ReadGroup<RGET>>(baseDriver, parentDevice, this);
            }
        }

        /// <summary>
        /// Removes all the read elements in the read group.
        /// </summary>
        public virtual void ClearElements()
        {
            this.m_ReadElements = new RGET[0];
        }

        /// <summary>
        /// Checks if read group contains any elements.
        /// </summary>
        public bool HasElements
        {
            get { return (this.m_ReadElements != null) && (m_ReadElements.Length > 0); }
        }

        /// <summary>
        /// Checks whether the read group contains a particular read element.
        /// </summary>
        /// <param name="element">Element to check for.</param>
        /// <returns>Returns true if read group contains a particular read element.</returns>
        public bool Contains(RGET element)
        {
            // A null element array means the group has no elements. Membership is
            // checked by reference, not equality.
            if (this.m_ReadElements == null) { return false; }

            for (int i = 0; i < this.m_ReadElements.Length; ++i)
            {
                if (ReferenceEquals(this.m_ReadElements[i], element)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Adds an element to the read group.
        /// </summary>
        /// <param name="element">Element that needs to be added to the read group.</param>
        public void AddElement(RGET element)
        {
            Extensions.Add(ref this.m_ReadElements, element);
        }

        public void AddElements(System.Collections.Generic.IList<RGET> elements)
        {
            System.Diagnostics.Debug.Assert(elements != null);
            // The array is grown by one for each element.
            for (int i = 0; i < elements.Count;++i) {Extensions.Add(ref this.m_ReadElements, elements[i]);}
        }

        /// <summary>
        /// Retrieves the element from read group at a particular index.
        /// </summary>
        /// <param name="index">Index of element we need.</param>
        /// <returns>Returns an element at given index.</returns>
        public RGET GetElement(int index)
        {
            return this.m_ReadElements[index];
        }

        /// <summary>
        /// Passes update values to all read elements of the read group.
        /// </summary>
        internal void Update(bool commError)
        {
            // The callbacks run in element order. ReadElement.LaunchUpdateCallback catches no
            // exceptions, so a throwing callback ends the loop and skips the remaining elements.
            if (this.m_ReadElements == null) { return; }

            for (int i = 0; i < this.m_ReadElements.Length; ++i)
            {
                this.m_ReadElements[i].LaunchUpdateCallback(commError);
            }
        }

        #region IRalrovoSerializable Members

        /// <summary>
        /// Reads the read group from reader.
        /// </summary>
        /// <param name="reader">Reader from which the data is read.</param>
        public virtual void ReadFrom(IReader reader)
        {
            // This clears first, so a missing "res" list leaves the group with no elements, not
            // stale ones.
            this.m_ReadElements = null;

            var tmpReadElements = reader.ReadListOfAbstractObjects("http://dev.jalmedor.eu/rt2com", "res", "e");
            if (tmpReadElements != null)
            {
                this.m_ReadElements = tmpReadElements.OfType<RGET>().ToArray();
            }

            this.UpdatePeriod = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "up", TimeSpan.Zero);
        }

        /// <summary>
        /// Writes the read group to writer.
        /// </summary>
        /// <param name="writer">Writer to which the data is written.</param>
        public virtual void WriteTo(IWriter writer)
        {
            if (this.m_ReadElements != null)
            {
                writer.WriteListOfAbstractObjects("http://dev.jalmedor.eu/rt2com", "res", "e", this.m_ReadElements);
            }

            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "up", this.UpdatePeriod);
        }

        public virtual string DefaultName
        {
            get { return "rg"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        #endregion IRalrovoSerializable Members

        public int ElementsCount
        {
            get
            {
                if (this.m_ReadElements == null) { return 0; }
                return this.m_ReadElements.Length;
            }
        }
    }
}
