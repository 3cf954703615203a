using System;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    /// <summary>
    /// One pending write as held by WriteQueue. WriteElement is the key under which a newer item
    /// replaces an older one.
    /// </summary>
    public struct WriteQueueItem<RGT, RGET, WET> where RGT : ReadGroup<RGET> where RGET : ReadElement where WET : WriteElement
    {
        public IConversionContext ConversionContext;
        public Device<RGT, RGET, WET> Device;
        public WET WriteElement;
        /// <summary>
        /// Kept in UTC; IConversionContext converts to and from local time.
        /// </summary>
        public DateTime UtcTimestamp;
        public object Value;
    }

    /// <summary>
    /// Callback used to launch a specific operation to execute just before
    /// the write element operation is really launched in the core driver module
    /// to write data on the device
    /// </summary>
    public delegate void WriteElementCommunicationOperationDelegate();
}
