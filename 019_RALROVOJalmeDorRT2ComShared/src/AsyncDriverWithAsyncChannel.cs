/*
 * Connects a driver to a pluggable asynchronous communication channel and ties the channel's
 * lifetime to the driver's. The driver registers itself as the channel's callback whenever a
 * channel is assigned, whether by constructor, property or deserialization. The base read loop
 * calls Init first, which opens the channel. Stopping closes the channel with force, and it is
 * destroyed after the driver joins or reports that it has finished. A reported disconnect marks
 * every read group with a communication error and queues it for an immediate read.
 */
using System;
using System.Threading.Tasks;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    /// <summary> 
    /// Abstract class, base for asynchronous drivers - driver uses communication channel for communicating with physical world.
    /// Channel callback interface for their driver ,a delegate driver callback interface for communicating with its driver.
    /// </summary>
    /// <typeparam name="DT">Device type.</typeparam>
    /// <typeparam name="RGT">Read group type.</typeparam>
    /// <typeparam name="RGET">Read group element type.</typeparam>
    /// <typeparam name="WET">Write element type.</typeparam>
    public abstract class AsyncDriverWithAsyncChannel<DT, RGT, RGET, WET> : AsyncDriver<DT, RGT, RGET, WET>, IAsyncChannelEvents, IDriverWithChannel
        where DT : Device<RGT, RGET, WET>
        where RGT : ReadGroup<RGET>
        where RGET : ReadElement
        where WET : WriteElement
    {
        /// <summary>
        /// A null channel is accepted here; one can be assigned later through Channel or ReadFrom,
        /// which register the callback in the same way.
        /// </summary>
        public AsyncDriverWithAsyncChannel(IAsyncCommunicationChannel channel)
        {
            this.m_Channel = channel;
            if (this.m_Channel != null) { this.m_Channel.RegisterDriverCallback(this); }
        }

        #region Communication channel handling

        protected IAsyncCommunicationChannel m_Channel;
        /// <summary>
        /// Gets a communication channel that uses driver.
        /// </summary>
        public IAsyncCommunicationChannel Channel
        {
            get { return this.m_Channel; }
            set
            {
                this.m_Channel = value;
                if (this.m_Channel != null) { this.m_Channel.RegisterDriverCallback(this); }
            }
        }

        /// <summary>
        /// The base read loop calls this before its first cycle, so the channel is open before any
        /// ReadFromDevice call.
        /// </summary>
        protected override void Init()
        {
            if (this.m_Channel != null) { this.m_Channel.Init(); }
        }

        /// <summary>
        /// The stop flag is set through the base before the channel is closed with force.
        /// </summary>
        public override void SetStopSignal(DateTime? stopTimeout)
        {
            base.SetStopSignal(stopTimeout);
            if (this.m_Channel != null) { this.m_Channel.Close(true); }
        }

        /// <summary>
        /// The channel is destroyed only after the base join returns.
        /// </summary>
        public override void Join()
        {
            base.Join();
            if (this.m_Channel != null) { this.m_Channel.Destroy(); }
        }

        /// <summary>
        /// The channel is destroyed only when the base reports that the driver has finished; the
        /// result is passed through unchanged.
        /// </summary>
        public override bool HasFinished(out string driverName_OnlyOnFinished, out bool timeoutExceeded)
        {
            bool hasFinished = base.HasFinished(out driverName_OnlyOnFinished, out timeoutExceeded);
            if (hasFinished && this.m_Channel != null) { this.m_Channel.Destroy(); }
            return hasFinished;
        }

        #endregion

        #region Serializable

        /// <summary>
        /// The channel is read before the devices, the same order in which WriteTo writes them.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            this.m_Channel = reader.ReadAbstractObject("http://dev.jalmedor.eu/rt2com", "ch") as IAsyncCommunicationChannel;
            if (this.m_Channel != null) { this.m_Channel.RegisterDriverCallback(this); }
            base.ReadFrom(reader);
        }

        public override void WriteTo(IWriter writer)
        {
            // The cast requires the channel to implement IRalrovoSerializable; if it does not, an
            // InvalidCastException is thrown.
            if (this.m_Channel != null) { writer.WriteAbstractObject("http://dev.jalmedor.eu/rt2com", "ch", (IRalrovoSerializable)this.m_Channel); }
            base.WriteTo(writer);
        }

        #endregion Serializable

        #region IAsyncChannelEvents

        public virtual Task OnConnect()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// This expects m_Devices to be set, as StartExecution also requires.
        /// </summary>
        public virtual void OnDisconnect()
        {
            for (int i = 0; i < this.m_Devices.Length; ++i)
            {
                for (int j = 0; j < this.m_Devices[i].m_ReadGroups.Length; ++j)
                {
                    // Update(true) runs each element's update callback with the
                    // communication-error flag set.
                    this.m_Devices[i].m_ReadGroups[j].Update(true);
                    // DateTime.MinValue makes the next sequential search pick this group at once,
                    // because every current time is later than it.
                    this.m_Devices[i].m_ReadGroups[j].ScheduleUpdateNow();
                }
            }
        }

        #endregion
    }
}
