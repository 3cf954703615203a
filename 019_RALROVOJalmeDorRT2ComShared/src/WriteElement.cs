/*
 * Base for a writable element that queues values through its driver and can run a callback after
 * writing. Init must run first to attach the AsyncDriverBase; after that, QueueWriteElement
 * forwards the value, together with this element, to that driver.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    public abstract class WriteElement : IRalrovoSerializable
    {
        internal AsyncDriverBase m_BaseDriver = null;
        public WriteElementCommunicationOperationDelegate m_OnWrittenToDevice = null;

        public void QueueWriteElement(IConversionContext conversionContext, object value)
        {
            // Throws until Init has attached a driver.
            if (m_BaseDriver == null)
                throw new ArgumentNullException("m_BaseDriver");
            m_BaseDriver.QueueWriteElement(conversionContext, this, value);
        }

        public void SetupOnWrittenToDeviceCallback(WriteElementCommunicationOperationDelegate callback)
        {
            // Replaces any earlier callback; passing null removes it.
            m_OnWrittenToDevice = callback;
        }

        internal void LaunchOnWrittenToDevice()
        {
            if (m_OnWrittenToDevice != null)
                m_OnWrittenToDevice();
        }
        #region IRalrovoSerializable Members

        public abstract void ReadFrom(IReader reader);

        public abstract void WriteTo(IWriter writer);

        public virtual string DefaultName
        {
            get { return "we"; }
        }

        public Guid TypeId
        {
            // Reads the SerializationGuid of the runtime subclass, so each subclass reports its
            // own type id.
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public virtual void Init(object parentDevice, AsyncDriverBase baseDriver)
        {
            m_BaseDriver = baseDriver;
        }
        #endregion
    }
}
