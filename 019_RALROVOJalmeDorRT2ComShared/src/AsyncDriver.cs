using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    /// <summary>
    /// This is the generic driver base. One background loop alternates between priority groups and
    /// groups due by schedule, then sends at most one queued write per iteration.
    /// </summary>
    public abstract class AsyncDriver<DT, RGT, RGET, WET> : AsyncDriverBase, IDriverWithDevices
        where DT : Device<RGT, RGET, WET>
        where RGT : ReadGroup<RGET>
        where RGET : ReadElement
        where WET : WriteElement
    {
        protected DT[] m_Devices;

        #region IDriverWithDevices Members

        /// <summary>
        /// Gets all devices.
        /// </summary>
        public IEnumerable<object> Devices
        {
            get { return this.m_Devices; }
        }

        #endregion IDriverWithDevices Members

        private WriteQueue<RGT, RGET, WET> m_WriteQueue;
        /// <summary>
        /// The list holds device and group pairs that have a priority refresh pending. All access
        /// takes a lock on the list itself.
        /// </summary>
        List<Tuple<DT, RGT>> m_PriorityList_ReqLock;

        public AsyncDriver()
        {
            this.m_WriteQueue = new WriteQueue<RGT, RGET, WET>();
            this.m_PriorityList_ReqLock = new List<Tuple<DT, RGT>>();
        }

        #region AsyncDriverBase members

        /// <summary>
        /// Reads the given read group from the device.
        /// </summary>
        /// <param name="device">Device to read from</param>
        /// <param name="readGroup">Read group to read</param>
        protected abstract Task ReadFromDevice(DT device, RGT readGroup);

        /// <summary>
        /// Requests a specific value to be written to a specific device instance.
        /// </summary>
        /// <param name="elementToWrite">Request element that contains <see cref="IConversionContext"/> context, device, write element and other items that need to be done before data is being written.</param>
        protected abstract Task WriteToDevice(WriteQueueItem<RGT, RGET, WET> elementToWrite);

        /// <summary>
        /// This method initializes the driver. It must be called from within the ExecuteCommunication method before the cycle starts.
        /// </summary>
        protected abstract void Init();

        /// <summary>
        /// Destroys communication.
        /// </summary>
        protected abstract void Destroy();

        /// <summary>
        /// Adds device to the driver.
        /// </summary>
        /// <param name="device">Adding device.</param>
        public void AddDevice(object device)
        {
            if (!(device is DT))
            {
                throw new ArgumentException("Device has to be of type " + typeof(DT));
            }

            this.AddDevice(device as DT);
        }

        public void AddDevice(DT device)
        {
            Extensions.Add(ref this.m_Devices, device);
        }

        /// <summary>
        /// Checks whether the driver contains a device.
        /// </summary>
        /// <param name="device">Device we are checking for.</param>
        /// <returns>True if the driver contains the device.</returns>
        public bool ContainsDevice(DT device)
        {
            if (this.m_Devices != null)
            {
                for (int i = 0; i < this.m_Devices.Length; ++i)
                {
                    if (ReferenceEquals(this.m_Devices[i], device)) { return true; }
                }
            }

            return false;
        }

        /// <summary>
        /// Starts main thread where communication cycle occurs.
        /// </summary>
        public override void StartExecution()
        {
            // At least one device is required, since the scheduler indexes m_Devices.
            if (this.m_Devices == null) { throw new ArgumentNullException("m_Devices", "No device defined for this driver."); }

            for (int i = 0; i < this.m_Devices.Length; ++i) { this.m_Devices[i].Init(this); }

            //Switch Stop and Running Flag.
            this.m_Stopped = false;
            this.m_Running = true;

            // The loop runs without being awaited. Its failures are caught and traced inside
            // ExecuteCommunication.
            Task.Run(async () =>
            {
                await ExecuteCommunication();
            });
        }

        /// <summary>
        /// Method that implements communication cycle. Finish of the execution of this method represents end of communication.
        /// </summary>
        async Task ExecuteCommunication()
        {
            try
            {
                this.Init();

                bool isPriorityCycle = false;
                int priorityIndex = 0;
                int deviceIndex = 0;
                int groupIndex = 0;
                RGT currentReadGroup = null;
                DT currentDevice = null;

                while (this.m_Running)
                {
                    bool sleepAfterCycle = false;
                    try
                    {
                        // Iterations alternate between priority and sequential. When the priority
                        // list gives nothing, that turn falls through to the sequential scan, so
                        // the scan always runs at least every other iteration.
                        if (isPriorityCycle)
                        {
                            GetNextReadGroupFromPriorityList(ref priorityIndex, out currentReadGroup, out currentDevice);
                        }

                        if (isPriorityCycle == false || currentDevice == null || currentReadGroup == null)
                        {
                            GetNextReadGroupInSequence(ref deviceIndex, ref groupIndex, out currentDevice, out currentReadGroup);
                        }

                        isPriorityCycle = !isPriorityCycle;

                        if ((currentDevice != null) && (currentReadGroup != null))
                        {
                            //Reads the readgroup from the device
                            await this.ReadFromDevice(currentDevice, currentReadGroup);

                            // Element callbacks run only after a read completes. A read that
                            // throws skips this and goes to the catch, which sleeps.
                            currentReadGroup.Update(false);
                        }
                        else
                        {
                            // Nothing was due, so the loop backs off to avoid spinning.
                            sleepAfterCycle = true;
                        }

                        if (this.m_WriteQueue.m_DataToWritePresent)
                        {
                            // Only one write is sent per iteration, so writes are interleaved with
                            // reads rather than flushed all at once.
                            WriteQueueItem<RGT, RGET, WET> elementToWrite = this.m_WriteQueue.Dequeue();
                            await this.WriteToDevice(elementToWrite);
                            // This runs only if WriteToDevice completes without throwing.
                            elementToWrite.WriteElement.LaunchOnWrittenToDevice();
                        }
                    }
                    catch (Exception sftExc)
                    {
                        Rt2TraceSource.TraceEvent(TraceEventType.Warning, 0, "Driver execution error: {0}", sftExc.ToString());

                        sleepAfterCycle = true;
                    }

                    // SleepOn50MsSleeper is given 2000 in this call, after an idle pass or an
                    // error.
                    if (sleepAfterCycle)
                    {
                        await this.SleepOn50MsSleeper(2000);
                    }
                }// while (this.m_Running)
            }
            catch (Exception gExc)
            {
                Rt2TraceSource.TraceEvent(TraceEventType.Error, 0, "Driver error: {0}", gExc.ToString());
            }
            finally
            {
                // Destroy always runs when the loop ends, even after a fatal error. m_Stopped is
                // set last, whatever happens in Destroy.
                try
                {
                    this.Destroy();
                }
                catch (Exception exc)
                {
                    Rt2TraceSource.TraceEvent(TraceEventType.Error, 0, "Driver execution error on closing: {0}", exc.ToString());
                }
                finally
                {
                    this.m_Stopped = true;
                }
            }
        }

        /// <summary>
        /// This round-robins over the priority list. An entry whose priority has expired is still
        /// returned for this one read and then removed, so its index is not advanced.
        /// </summary>
        void GetNextReadGroupFromPriorityList(ref int priorityIndex, out RGT readGroup, out DT device)
        {
            device = null;
            readGroup = null;

            lock (this.m_PriorityList_ReqLock)
            {
                if (this.m_PriorityList_ReqLock.Count > 0)
                {
                    device = this.m_PriorityList_ReqLock[priorityIndex].Item1;
                    readGroup = this.m_PriorityList_ReqLock[priorityIndex].Item2;

                    if (readGroup.PriorityExpirationTimeStamp < DateTime.UtcNow)
                    {
                        readGroup.PriorityExpirationTimeStamp = DateTime.MinValue;
                        this.m_PriorityList_ReqLock.Remove(this.m_PriorityList_ReqLock[priorityIndex]);
                    }
                    else
                    {
                        ++priorityIndex;
                    }

                    // The index wraps after a removal or after reaching the end, which keeps it
                    // valid for the next call.
                    if (priorityIndex >= this.m_PriorityList_ReqLock.Count)
                    {
                        priorityIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// This scans devices and groups round-robin from the saved position and returns the first
        /// group whose scheduled time has passed, rescheduling it. Both outputs stay null when
        /// nothing is due.
        /// </summary>
        void GetNextReadGroupInSequence(ref int deviceIndex, ref int groupIndex, out DT device, out RGT readGroup)
        {
            readGroup = null;
            device = null;

            if (this.m_Devices == null || this.m_Devices.Length == 0)
            {
                Debug.Assert(false);
                return;
            }

            int firstDeviceIndex = deviceIndex;
            int firstGroupIndex = groupIndex;

            DateTime now = DateTime.UtcNow;

            do
            {
                var readGroups = this.m_Devices[deviceIndex].m_ReadGroups;
                if (this.m_Devices[deviceIndex].ReadGroupsCount > 0)
                {
                    do
                    {
                        // find a grout that is ready to read
                        var group = readGroups[groupIndex];
                        // The group index is advanced before the check, so the next call resumes
                        // after this group.
                        groupIndex = (++groupIndex) % readGroups.Length;
                        if (now > group.ScheduledUpdateTimeStamp)
                        {
                            group.ScheduleNextUpdate();
                            readGroup = group;
                            device = this.m_Devices[deviceIndex];
                            // Once the last group of a device is taken, the scan moves to the next
                            // device so devices share time.
                            if (groupIndex == 0)
                            {
                                deviceIndex = (++deviceIndex) % this.m_Devices.Length;
                            }
                            return;
                        }
                    }
                    while (groupIndex != 0);
                }

                // current device with all groups checked, go to next
                deviceIndex = (++deviceIndex) % this.m_Devices.Length;
            }

            while (deviceIndex != firstDeviceIndex);

            // here deviceIndex == firstDeviceIndex, with the same groupIndex as above
            {
                // This makes a second pass over the starting device, covering the groups before
                // the saved group index that the first pass skipped.
                var readGroups = this.m_Devices[deviceIndex].m_ReadGroups;
                if (this.m_Devices[deviceIndex].ReadGroupsCount > 0)
                {
                    do
                    {
                        // find a grout that is ready to read
                        var group = readGroups[groupIndex];
                        groupIndex = (++groupIndex) % readGroups.Length;
                        if (now > group.ScheduledUpdateTimeStamp)
                        {
                            group.ScheduleNextUpdate();
                            readGroup = group;
                            device = this.m_Devices[deviceIndex];
                            if (groupIndex == 0)
                            {
                                deviceIndex = (++deviceIndex) % this.m_Devices.Length;
                            }
                            return;
                        }
                    }
                    while (groupIndex != firstGroupIndex);
                }
            }
        }

        /// <summary>
        /// Write a parameter in a device register group (physical register).
        /// This method is externally accessible for all clients.
        /// It indirectly calls a virtual WriteToDevice to write to the device.
        /// </summary>
        /// <param name="conversionContext">Specific conversion context for processig of the read element.</param>
        /// <param name="writeElement">Element to write value to.</param>
        /// <param name="value">Varlue that needs to be written to the element.</param>
        protected internal sealed override void QueueWriteElement(IConversionContext conversionContext, WriteElement writeElement, object value)
        {
            // Devices are matched by Contains on the cast element. Every device holding the
            // element gets its own queued write.
            WET casted = writeElement as WET;
            if (writeElement == null) { return; }

            for (int i = 0; i < this.m_Devices.Length; ++i)
            {
                if (this.m_Devices[i].Contains(casted))
                {
                    this.m_WriteQueue.Add(new WriteQueueItem<RGT, RGET, WET>
                    {
                        ConversionContext = conversionContext,
                        Device = this.m_Devices[i],
                        WriteElement = casted,
                        UtcTimestamp = DateTime.UtcNow,
                        Value = value
                    });
                }
            }
        }

        // this is called in an non critical server task - while driver is running normally - and should be quick
        protected internal override void PriorityRefreshSignalled(ReadElement readElement)
        {
            // Each request keeps the group in the priority rotation for 10 seconds. A repeat
            // request only extends the deadline.
            var priorityDuration = TimeSpan.FromSeconds(10.0);
            lock (this.m_PriorityList_ReqLock)
            {
                for (int i = 0; i < this.m_Devices.Length; ++i)
                {
                    var readGroups = this.m_Devices[i].m_ReadGroups;
                    for (int j = 0; j < readGroups.Length; ++j)
                    {
                        var readGroup = readGroups[j];
                        // A readElement that is not an RGET is cast to null, and Contains then
                        // looks for a null element.
                        if (readGroup.Contains(readElement as RGET))
                        {
                            // MinValue means the group is not yet in the list, which prevents
                            // duplicate entries.
                            if (readGroup.PriorityExpirationTimeStamp == DateTime.MinValue)
                            {
                                this.m_PriorityList_ReqLock.Add(Tuple.Create(this.m_Devices[i], readGroup));
                            }

                            readGroup.PriorityExpirationTimeStamp = DateTime.UtcNow + priorityDuration;
                        }
                    }
                }
            }
        }

        #endregion AsyncDriverBase

        #region Serializable

        public override void ReadFrom(IReader reader)
        {
            // This clears first, so a missing "devices" list leaves the driver with no devices.
            this.m_Devices = null;

            var tmpDevices = reader.ReadListOfAbstractObjects("http://dev.jalmedor.eu/rt2com", "devices", "dev");
            if (tmpDevices != null)
            {
                // Entries not of type DT are silently dropped.
                this.m_Devices = tmpDevices.OfType<DT>().ToArray();
            }
        }

        public override void WriteTo(IWriter writer)
        {
            if (this.m_Devices != null)
            {
                writer.WriteListOfAbstractObjects("http://dev.jalmedor.eu/rt2com", "devices", "dev", this.m_Devices);
            }
        }

        #endregion Serializable
    }
}
