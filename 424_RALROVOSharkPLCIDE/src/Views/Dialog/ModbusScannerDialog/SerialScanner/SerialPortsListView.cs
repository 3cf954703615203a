/*
 * Keeps a list of serial port items in step with devices being plugged in and removed. The list is
 * filled first from the port names the system reports. A WMI watcher then restarts a one-shot 500
 * ms timer on each device event. The timer callback rereads the port names and posts the list
 * update to the UI context, which removes stale items and adds new ones. The list also registers
 * itself as "ICommandable" in a composite lookup that is attached to its parent's lookup on
 * activation and removed from the ModbusSerialScannerDialog ancestor's lookup on deactivation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Core.Extensions;
using IOSerialPort = System.IO.Ports.SerialPort;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ModbusScannerDialog.SerialScanner
{
    internal sealed class SerialPortsListView : ListViewModelBase<SerialPortView>, ILocallyCommandable, IChild<object>, IDisposable
    {
        #region Constants

        private const string RefreshDelayedActionKey = "SerialPortsListView_Refresh";

        #endregion

        #region Private Members

        /// <summary>
        /// Held across the port read and the post, so timer callbacks running on thread-pool
        /// threads cannot interleave.
        /// </summary>
        private readonly object m_WatcherLock = new object();
        private ManagementEventWatcher m_PortWatcher;
        /// <summary>
        /// One-shot debounce timer; it is created with an infinite due time, so it stays idle until
        /// a watcher event arms it.
        /// </summary>
        private Timer m_WatcherDebouncer;

        private LookupBase m_Lookup;

        #endregion

        #region Public Properties

        public bool IsEditable
        {
            get { return m_IsEditable; }
            set { ChangeProperty(ref m_IsEditable, value); }
        }

        #endregion

        #region Constructors

        public SerialPortsListView()
        {
            ParentInfo = new ParentInfo();
            InitializeChildren();
            InitializeLookup();
            InitializeWatcher();
        }

        private void InitializeChildren()
        {
            var ports = IOSerialPort.GetPortNames();
            Children.AddRange(ports.Select(port => new SerialPortView(port)));
        }

        private void InitializeLookup()
        {
            // The list's lookup is a CompositeLookup because SerialPortView.OnSelected adds the
            // selected item's lookup to the lookup for this list.
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, x => new CompositeLookup());
            m_Lookup.SetValue("ICommandable", this);
            ContextsList.Add(this);
        }

        private void InitializeWatcher()
        {
            m_WatcherDebouncer = new Timer(RefreshPortsCallback, null, Timeout.Infinite, Timeout.Infinite);
            m_PortWatcher = new ManagementEventWatcher();
            // In Win32_DeviceChangeEvent, EventType 2 is device arrival and 3 is removal. Any
            // device change triggers a refresh, not only serial ports.
            var insertQuery = "EventType = 2";
            var removeQuery = "EventType = 3";
            var watcherQuery = new WqlEventQuery($"SELECT * FROM Win32_DeviceChangeEvent WHERE {insertQuery} or {removeQuery}");
            m_PortWatcher.EventArrived += OnWatcherEvent;
            m_PortWatcher.Query = watcherQuery;
            // Events can arrive from here on, so the timer must already exist, which the order
            // above ensures.
            m_PortWatcher.Start();
        }

        #endregion

        #region Private Methods

        private void RefreshPortsCallback(object state)
        {
            lock (m_WatcherLock)
            {
                var ports = IOSerialPort.GetPortNames();
                // Children is changed only on the UI thread; the ports array captured above is the
                // snapshot compared against.
                GlobalContext.UIContext.Post(_ =>
                    {
                        // Example: the list holds COM1 and COM3, and the system now reports COM3
                        // and COM4. COM1 is removed, COM3 is kept, and COM4 is added.
                        var invalid = Children.Where(c => !ports.Contains(c.Name)).ToList();
                        Children.RemoveRange(invalid);
                        foreach (var portName in ports)
                        {
                            if (!Children.Any(view => view.Name == portName))
                            {
                                Children.Add(new SerialPortView(portName));
                            }
                        }
                    },
                    null);
            }
        }

        private void OnWatcherEvent(object sender, EventArrivedEventArgs e)
        {
            // Each event pushes the due time out to 500 ms with no period, so a burst of events
            // produces a single refresh 500 ms after its last event.
            m_WatcherDebouncer.Change(500, Timeout.Infinite);
        }

        #endregion

        #region Overrides of ModelBase

        protected override void OnActivated()
        {
            var lookup = m_Lookup;
            if (lookup == null) return;
            ParentInfo.Lookup()?.AddChild(lookup);
        }

        protected override void OnDeactivated()
        {
            var lookup = m_Lookup;
            if (lookup == null) return;
            var parentRoot = this.GetPredecessor<ModbusSerialScannerDialog>();
            if (parentRoot != null) GlobalContext.LookupManager.GetLookup(parentRoot)?.RemoveChild(lookup);
        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            // The timer and the watcher are created together, so a non-null watcher means both
            // exist and need disposing.
            if (m_PortWatcher != null)
            {
                m_PortWatcher.EventArrived -= OnWatcherEvent;
                m_WatcherDebouncer.Dispose();
                m_PortWatcher.Dispose();
            }
        }

        #endregion


        #region Implementation of IChild<out IParent>

        public IParentInfo<object> ParentInfo { get; private set; }


        private bool m_IsEditable;

        #endregion

    }
}
