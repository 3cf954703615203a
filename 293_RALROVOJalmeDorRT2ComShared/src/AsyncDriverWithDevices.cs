/*
 * Base for asynchronous drivers that own an array of typed devices, which are added directly or
 * loaded from persisted data. StartExecution initializes each device with the driver and then
 * starts the subclass's ExecuteCommunication on the thread pool. A write is queued once for each
 * device that contains its element. A priority refresh request stamps matching read groups with a
 * ten-second expiry and records newly prioritized device/group pairs in a locked list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.JalmeDor.RT2Com.Shared;

public abstract class AsyncDriverWithDevices<DT, RGT, RGET, WET> : AsyncDriverBase, IDriverWithDevices
    where DT : Device<RGT, RGET, WET>
    where RGT : ReadGroup<RGET>
    where RGET : ReadElement
    where WET : WriteElement
{
    /// <summary>
    /// Null until a device is added or loaded; StartExecution throws while it is still null.
    /// </summary>
    protected DT[] m_Devices;
    /// <summary>
    /// ReadFrom clamps this to the range 1 to 10000; the default is 100.
    /// </summary>
    protected uint m_WriteItemsAtOnce = 100;
    private const uint MIN_WRITE_ITEMS_AT_ONCE = 1;
    private const uint MAX_WRITE_ITEMS_AT_ONCE = 10000;
    private protected readonly WriteQueue<RGT,RGET,WET> m_WriteQueue;
    /// <summary>
    /// Device/read group pairs whose priority was newly requested; access is guarded by locking on
    /// the list itself.
    /// </summary>
    protected readonly List<Tuple<DT, RGT>> m_PriorityList_ReqLock;


    public IEnumerable<object> Devices => m_Devices;

    public AsyncDriverWithDevices()
        : base()
    {
        m_WriteQueue = new();
        m_PriorityList_ReqLock = new();
    }

    public void AddDevice(object device)
    {
        if (device is not DT)
            throw new ArgumentException("Device has to be of type " + typeof(DT));

        this.AddDevice(device as DT);
    }

    public void AddDevice(DT device)
    {
        Extensions.Add(ref m_Devices, device);
    }

    public bool ContainsDevice(DT device)
    {
        if (m_Devices != null)
        {
            for (var i = m_Devices.Length - 1; i >= 0; --i)
            {
                if (m_Devices[i] == device)
                    return true;
            }
        }

        return false;
    }


    public override void StartExecution()
    {
        if (m_Devices == null)
            throw new ArgumentNullException(nameof(m_Devices), "No device defined for this driver.");

        for (var i = 0; i < m_Devices.Length; ++i)
        {
            m_Devices[i].Init(this);
        }

        m_Stopped = false;
        m_Running = true;
        // The task is discarded, so StartExecution returns without waiting for the communication
        // loop.
        _ = Task.Run(ExecuteCommunication);
    }

    protected abstract void Init();
    protected abstract void Destroy();


    protected abstract Task ExecuteCommunication();


    protected internal sealed override void QueueWriteElement(IConversionContext conversionContext, WriteElement writeElement, object value, DateTime? timestamp)
    {
        var we = writeElement as WET;
        // Elements that refuse communication are dropped; a failed cast yields null, which skips
        // this check.
        if (we != null && !we.CommunicationAllowed())
            return;

        for (var i = 0; i < m_Devices.Length; ++i)
        {
            // One queue entry is added per containing device, so an element shared by two devices
            // is queued twice.
            if (m_Devices[i].Contains(we) == false)
                continue;

            m_WriteQueue.Add(new()
            {
                ConversionContext = conversionContext,
                Device = m_Devices[i] as Device<RGT, RGET, WET>,
                WriteElement = we,
                UtcTimestamp = timestamp ?? DateTime.UtcNow,
                Value = value
            });
        }
    }


    protected internal override void PriorityRefreshSignalled(ReadElement readElement)
    {
        var timeOut = TimeSpan.FromSeconds(10.0);
        lock(m_PriorityList_ReqLock)
        {
            for (var deviceIdx = 0; deviceIdx < m_Devices.Length; ++deviceIdx)
            {
                var groups = m_Devices[deviceIdx].m_ReadGroups;

                for (var groupIdx = 0; groupIdx < groups.Length; ++groupIdx)
                {
                    if (groups[groupIdx].Contains(readElement as RGET))
                    {
                        // MinValue marks a group without active priority, so only the first
                        // request adds the pair and repeats just extend the expiry, e.g. requests
                        // at 12:00:00 and 12:00:05 leave one entry expiring at 12:00:15.
                        if(groups[groupIdx].PriorityExpirationTimeStamp == DateTime.MinValue)
                        {
                            m_PriorityList_ReqLock.Add(Tuple.Create(m_Devices[deviceIdx], groups[groupIdx]));
                        }
                        groups[groupIdx].PriorityExpirationTimeStamp = DateTime.UtcNow + timeOut;
                    }
                }
            }
        }
    }

    public override void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
    {

        m_WriteItemsAtOnce = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "writeItems", 100u);
        // A stored 0 is raised to 1 and 50000 is lowered to 10000.
        if (m_WriteItemsAtOnce < 1)
            m_WriteItemsAtOnce = 1u;
        if (m_WriteItemsAtOnce > MAX_WRITE_ITEMS_AT_ONCE)
            m_WriteItemsAtOnce = MAX_WRITE_ITEMS_AT_ONCE;

        // Cleared first so a missing list leaves no devices; OfType drops loaded objects that are
        // not DT.
        m_Devices = null;
        var objs = reader.ReadListOfAbstractObjects("http://dev.jalmedor.eu/rt2com", "devices", "dev");
        if (objs != null)
            m_Devices = objs.OfType<DT>().ToArray();

    }
    public override void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
    {
        writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "writeItems", m_WriteItemsAtOnce);

        // The devices list is written only when devices exist.
        if (m_Devices != null)
        {
            writer.WriteListOfAbstractObjects("http://dev.jalmedor.eu/rt2com", "devices", "dev", m_Devices);
        }
    }
}
