using RALROVO.Core;
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    /// <summary>
    /// This is a value snapshot passed to consumers. ComError marks values produced after a
    /// communication failure.
    /// </summary>
    public struct GetValueItem
    {
        public bool ValidValue;
        public bool ComError;
        public DateTime Timestamp;
        /// <summary>
        /// Value typically supports ToString method.
        /// </summary>
        public object Value;

        public override string ToString()
        {
            return string.Format("valid:{0} [TS:{1}] Value:{2}", this.ValidValue, this.Timestamp, this.Value);
        }
    }

    /// <summary>
    /// Interface for a single driver read element.
    /// </summary>
    public abstract class ReadElement : IRalrovoSerializable
    {
        private TimeSpan m_RefreshPeriod;
        /// <summary>
        /// It is a refresh cycle interval.
        /// </summary>
        public TimeSpan RefreshPeriod
        {
            get { return m_RefreshPeriod; }
            set { m_RefreshPeriod = value; }
        }

        public ReadElement()
        {
        }

        /// <summary>
        /// Gets the requested value from the runnning driver thread.
        /// The returned value is a generic object (e.g., it can be a boxed value type - <see cref="Nullable"/>).
        /// This method is to be called only from m_UpdateCallback method (<see cref="SetUpdateCallback"/>).
        /// If this method is called from another context, the method output will be undefined.
        /// </summary>
        /// <returns>The requested value from the driver read group element.</returns>
        public abstract GetValueItem GetValue_ShouldBeCalledFromUpdateCallback(IConversionContext conversionContext, Type typeToConvertTo);

        private Action<ReadElement, bool> m_UpdateCallback;
        /// <summary>
        /// This method sets a function delegate to invoke when the data within the driver is being updated.
        /// This method is not to be called by the component users.
        /// Component users subscribe to the OnUpdate event in IGetCv interface.
        /// </summary>
        /// <param name="updateCallback"></param>
        public void SetUpdateCallback(Action<ReadElement, bool> updateCallback)
        {
            m_UpdateCallback = updateCallback;
        }

        /// <summary>
        /// The callback runs synchronously on the caller's thread, which is the driver loop during
        /// normal reads.
        /// </summary>
        public void LaunchUpdateCallback(bool commError)
        {
            if (m_UpdateCallback != null) { m_UpdateCallback(this, commError); }
        }

        internal AsyncDriverBase m_BaseDriver;

        /// <summary>
        /// The initialization method for read group element.
        /// </summary>
        public virtual void Init<DT, RGET>(AsyncDriverBase baseDriver, DT parentDevice, RGET parentGroup)
        {
            this.m_BaseDriver = baseDriver;
        }

        /// <summary>
        /// Signals the need for immediate reading of the read group that contains this read element.
        /// </summary>
        public virtual void PriorityRefreshSignalled()
        {
            // Init must have run first; until it does, there is no driver to notify.
            if (m_BaseDriver == null) { throw new ArgumentNullException("m_BaseDriver"); }
            m_BaseDriver.PriorityRefreshSignalled(this);
        }

        /// <summary>
        /// Reads the read element from reader.
        /// </summary>
        /// <param name="reader">Reader from which the data is read.</param>
        public virtual void ReadFrom(IReader reader)
        {
            // A missing attribute gives a refresh period of zero.
            this.RefreshPeriod = reader.ReadValueAsAttribute<TimeSpan>("http://dev.jalmedor.eu/rt2com", "rp", default(TimeSpan));
        }

        /// <summary>
        /// Writes the read element to writer.
        /// </summary>
        /// <param name="writer">Writer to which the data is written.</param>
        public virtual void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "rp", this.RefreshPeriod);
        }

        #region IDefaultName Members

        public virtual string DefaultName
        {
            get { return "re"; }
        }

        #endregion IDefaultName Members

        #region IRalrovoSerializable Members

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        #endregion IRalrovoSerializable Members
    }
}
