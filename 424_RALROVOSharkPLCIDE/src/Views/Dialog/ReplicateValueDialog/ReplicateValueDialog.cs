/*
 * Backs a dialog that reads the value of one Modbus block section from a controller and writes it
 * to a list of other targets on the same channel. The constructor works out the source channel id
 * and builds the section details view. It then picks a serial or device targets view from the
 * channel's link protocol and registers the commands. Refresh runs RefreshValue on a worker
 * thread, which connects with retries, reads through ReadValue, trims the bytes into the section
 * details and always disconnects. The per-target Replicate writes the edited data by function
 * code. InProgress and the shared CancellationTokenSource gate the commands and editing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;


using System.Threading;
using RALROVO.Core.Collections;
using System.Threading.Tasks;

using RALROVO.Core.Gettext;

using RALROVO.Core.Extensions;
using static RALROVO.Core.Extensions.Collections;

using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;

using System.Xml.Serialization;
using JetBrains.Annotations;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.Drivers.SscpParser;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ReplicateValueDialog
{
    internal sealed partial class ReplicateValueDialog : DialogLogicBase<bool>, IGuiContextProvider
    {
        #region UI callbacks

        /// <summary>
        /// Entering InProgress locks both views against editing and disables Refresh and Replicate.
        /// Target statuses are reset so results from an earlier run do not linger.
        /// </summary>
        void OnReplicationStarting(object state)
        {
            InProgress = true;
            TargetsView.ResetChildrenStatus();
        }

        void OnConnecting(object state)
        {
            AlertMessage = string.Empty;
            SetProgressIndeterminate(GT._("Connecting..."));
        }

        /// <summary>
        /// The commands' can-execute checks depend on InProgress, so a requery is forced to
        /// re-enable them once the run ends.
        /// </summary>
        void OnReplicationFinished(object state)
        {
            InProgress = false;
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        #endregion UI callbacks

        #region Fields

        /// <summary>
        /// Created for each refresh in RefreshValue, then disposed and set to null in its finally
        /// block. The Cancel command is enabled only while this exists and has not yet been
        /// cancelled.
        /// </summary>
        private CancellationTokenSource? m_TokenSource;
        /// <summary>
        /// Keeps the Replicate command's can-execute in step with the targets collection. Released
        /// in OnDisposed.
        /// </summary>
        private IDisposable m_EnabledItemsSubscription;

        private LookupBase m_Lookup;

        // Main stuff...
        private Item m_Channel;
        private Item m_Controller;
        /// <summary>
        /// The one driver access object for the controller. It is used both for reading the source
        /// value and for writing to every target.
        /// </summary>
        private ControllerDriverModbusAccess m_Access;
        private BlockSection m_Source;
        /// <summary>
        /// Channel id of the source section, computed once in the constructor. Reads use it, and
        /// serial targets reuse it for writes.
        /// </summary>
        private uint m_SourceId;

        // Status...
        private bool m_InProgress;
        private string m_StatusMessage;
        private int m_ProgressMinimum;
        private int m_ProgressMaximum;
        private int m_ProgressValue;
        private bool m_IsIndeterminate;

        private bool m_WriteToEeprom;
        private string m_AlertMessage;

        #endregion Fields

        #region Properties

        public bool InProgress
        {
            get { return m_InProgress; }
            set
            {
                // CanClose is derived from InProgress, so its change notification is raised by
                // hand here.
                ChangeProperty(ref m_InProgress, value, nameof(InProgress));
                RaisePropertyChanged(nameof(CanClose));
                bool isEditable = !m_InProgress;
                // The setter dereferences both views, so it must not run before the constructor
                // has created them.
                SectionDetails.IsEditable = isEditable;
                TargetsView.IsEditable = isEditable;
            }
        }

        public string StatusMessage
        {
            get { return m_StatusMessage; }
            set { ChangeProperty(ref m_StatusMessage, value, nameof(StatusMessage)); }
        }

        public int ProgressMinimum
        {
            get { return m_ProgressMinimum; }
            set { ChangeProperty(ref m_ProgressMinimum, value, nameof(ProgressMinimum)); }
        }

        public int ProgressMaximum
        {
            get { return m_ProgressMaximum; }
            set { ChangeProperty(ref m_ProgressMaximum, value, nameof(ProgressMaximum)); }
        }

        public int ProgressValue
        {
            get { return m_ProgressValue; }
            set { ChangeProperty(ref m_ProgressValue, value, nameof(ProgressValue)); }
        }

        public bool IsIndeterminate
        {
            get { return m_IsIndeterminate; }
            set { ChangeProperty(ref m_IsIndeterminate, value, nameof(IsIndeterminate)); }
        }

        public bool WriteToEeprom
        {
            get { return m_WriteToEeprom; }
            set { ChangeProperty(ref m_WriteToEeprom, value, nameof(WriteToEeprom)); }
        }

        public string AlertMessage
        {
            get { return m_AlertMessage; }
            set { ChangeProperty(ref m_AlertMessage, value, nameof(AlertMessage)); }
        }

        public BlockSectionDetailsView SectionDetails { get; private set; }
        public IReplicateTargetsListView TargetsView { get; private set; }

        public int TargetCount
        {
            // Feeds the Replicate command's can-execute: with zero targets the command stays
            // disabled.
            get { return TargetsView.Targets.Count; }
        }

        public bool CanClose { get { return !InProgress; } }

        #endregion Properties

        public ReplicateValueDialog(BlockSection source, Item controller, Item channel)
        {
            m_Channel = channel;
            m_Controller = controller;

            m_Access = new ControllerDriverModbusAccess(controller, null);

            m_Source = source;
            // For a device communication target the id is generated from the referenced device
            // element. Otherwise it comes from the channel itself.
            if (m_Source.Parent.CommTarget is DeviceCommTarget deviceCommTarget)
            {
                m_SourceId = HwChannelIdGenerators.Current.Get(m_Channel).ChannelId(deviceCommTarget.DeviceRef.GetElementSafe());
            }
            else
            {
                m_SourceId = HwChannelIdGenerators.Current.Get(m_Channel).ChannelId(m_Channel);
            }

            // True is stored as the dialog result from the start, and nothing in this file changes
            // it later.
            HasResult = true;
            Result = true;

            InitializeLookup();

            SectionDetails = new BlockSectionDetailsView(this, source);

            // Only serial-line and TCP protocols are accepted. Any other protocol, including null,
            // fails both type patterns and makes the constructor throw.
            Protocol linkProtocol = ChannelProperties.LinkProtocol.Get(channel);
            switch (linkProtocol)
            {
                case SerialLineLinkProtocol _:
                    TargetsView = new ReplicateSerialTargetsView(channel) { IsEditable = !InProgress };
                    break;

                case TcpLinkProtocol _:
                    TargetsView = new ReplicateDeviceTargetsView(channel) { IsEditable = !InProgress };
                    break;

                default:
                    throw new ArgumentException($"Invalid channel link protocol: {linkProtocol}");
            }
            TargetsView.ParentInfo.ParentSetter = this;

            InitializeCommands();
        }

        private void InitializeLookup()
        {
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
            m_Lookup.SetValue("IDialog", this);
            ContextsList.Add(this);
        }

        private void InitializeCommands()
        {
            // Replicate is enabled only when idle and with at least one target. Its body runs on
            // the thread pool so the UI thread is not blocked.
            DelegateCommand<object> replicateCmd = new RoutedCommandModel<object>(
                AddressViewCommands.StartReplication,
                async _ => await Task.Run(Replicate),
                _ => !InProgress && TargetCount > 0);

            // Both handlers re-raise can-execute, so a change to the targets collection enables or
            // disables Replicate at once.
            m_EnabledItemsSubscription = TargetsView.Targets.AddCollectionChangedHandler((_) => replicateCmd.RaiseCanExecuteChanged(), (_) => replicateCmd.RaiseCanExecuteChanged());

            CommandList.AddRange(new ICommand[] {
                replicateCmd,
                new RoutedCommandModel<object>(
                    AddressViewCommands.CancelAction,
                    _ => m_TokenSource!.Cancel(),
                    _ => InProgress && m_TokenSource != null && !m_TokenSource.IsCancellationRequested),
                new RoutedCommandModel<object>(
                    AddressViewCommands.Refresh,
                    async _ => await Task.Run(RefreshValue),
                    _ => !InProgress),
            });
        }

        /// <summary>
        /// Also disposes a token source still held by a running refresh, the section details view
        /// and the collection subscription.
        /// </summary>
        protected override void OnDisposed()
        {
            base.OnDisposed();
            m_TokenSource?.Dispose();
            SectionDetails.Dispose();
            m_EnabledItemsSubscription.Dispose();
        }

        /// <summary>
        /// With the defaults this describes a determinate 0 to 100 bar at zero.
        /// </summary>
        private void SetProgress(int min = 0, int max = 100, int value = 0, string message = null)
        {
            IsIndeterminate = false;
            ProgressMinimum = min;
            ProgressMaximum = max;
            ProgressValue = value;
            StatusMessage = message!;
        }

        private void SetProgressIndeterminate(string message) { IsIndeterminate = true; StatusMessage = message; }

        /// <summary>
        /// Every exception except cancellation becomes Invalid, so a failing write is reported as a
        /// status instead of being thrown. Cancellation still propagates to the caller.
        /// </summary>
        private ValueStatus Replicate(IReplicateTargetView target)
        {
            try
            {
                (uint sourceId, byte slaveAddress) = GetCommParameters(target);
                // Replicate...
                ushort startAddress = m_Source.StartingElement;
                ushort multNucleus = m_Source.Parent.TypeElementSize;
                byte[] data = SectionDetails.Data.ToArray();

                switch (m_Source.Parent.Function)
                {
                    case ModbusFunctionCodeEnum.WriteSingleRegister:
                        // Packs the first two bytes big-endian, so data {0x12, 0x34} gives 0x1234.
                        // Data must hold at least two bytes.
                        ushort value = (ushort)(((int)data[0] << 8) | data[1]);
                        m_Access.WriteSingleRegister(sourceId, slaveAddress, startAddress, value);
                        break;

                    // ReadHoldingRegisters sections are written back with the multiple-register
                    // write, passing the element size and all data bytes.
                    case ModbusFunctionCodeEnum.ReadHoldingRegisters:
                    case ModbusFunctionCodeEnum.WriteMultipleRegisters:
                        m_Access.WriteMultipleRegisters(sourceId, slaveAddress, startAddress, multNucleus, data);
                        break;

                    // Every coil function writes one coil, taken from CoilValue, at the starting
                    // element, whatever the element count.
                    case ModbusFunctionCodeEnum.ReadCoils:
                    case ModbusFunctionCodeEnum.WriteSingleCoil:
                    case ModbusFunctionCodeEnum.WriteMultipleCoils:
                        m_Access.WriteSingleCoil(sourceId, slaveAddress, startAddress, SectionDetails.CoilValue);
                        break;

                    // Any other function, such as discrete inputs or input registers, is not
                    // written and reports Invalid.
                    default:
                        return ValueStatus.Invalid;
                }

                return ValueStatus.Valid;
            }
            catch (Exception exc) when (exc is not OperationCanceledException)
            {
                return ValueStatus.Invalid;
            }
        }

        private async Task RefreshValue()
        {
            try
            {
                m_TokenSource = new CancellationTokenSource();
                // Send waits until the UI thread has applied the in-progress state, so editing is
                // locked before the connection starts.
                GlobalContext.UIContext.Send(_ =>
                {
                    InProgress = true;
                    AlertMessage = string.Empty;
                    SetProgressIndeterminate(GT._("Connecting..."));
                }, null);
                bool isConnected = false;
                // attempt advances only inside the catch filter, so up to three SscpErrorException
                // failures are swallowed. After the third the loop ends with isConnected still
                // false. Any other exception type leaves the method at once.
                for (int attempt = 0; attempt < 3 && !isConnected;)
                {
                    m_TokenSource.Token.ThrowIfCancellationRequested();
                    try
                    {
                        m_Access.Connect();
                        isConnected = true;
                    }
                    catch (SscpErrorException) when (attempt++ < 3) { }
                }

                // Post does not wait, so this status text may appear after the read has started.
                GlobalContext.UIContext.Post(_ =>
                {
                    SetProgressIndeterminate(GT._("Reading value..."));
                }, null);

                // The token only prevents the read from starting if cancellation already happened.
                // ReadValue itself does not observe it.
                Memory<byte> readValue = await Task.Run(ReadValue, m_TokenSource.Token);
                if (m_Source.Parent.IsRegisterFunction)
                {
                    // If the read returned more bytes than the type needs, only the leading
                    // TypeByteSize bytes are kept. For example, 4 bytes read for a 2-byte type
                    // keeps bytes 0 and 1.
                    ushort byteLength = m_Source.Parent.TypeByteSize;
                    if (readValue.Span.Length > byteLength)
                    {
                        readValue = readValue.Slice(0, byteLength);
                    }
                    SectionDetails.Data = readValue;
                }
                else
                {
                    // Only the lowest bit of the first byte is used, which in Modbus coil packing
                    // is the coil at the starting element.
                    SectionDetails.CoilValue = (readValue.Span[0] & 1) > 0;
                }
            }
            catch (SscpErrorException exc)
            {
                GlobalContext.UIContext.Post(_ =>
                {
                    AlertMessage = $"Error: {exc.ErrorCode}";
                }, null);
            }
            catch (OperationCanceledException) { }
            finally
            {
                // Disconnect runs on every exit path, including after a failed connect or a
                // cancellation.
                m_Access.Disconnect();
                GlobalContext.UIContext.Post(_ =>
                {
                    InProgress = false;
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                }, null);
                m_TokenSource?.Dispose();
                // Clearing the field turns off the Cancel command's can-execute.
                m_TokenSource = null;
            }
        }

        private Memory<byte> ReadValue()
        {
            // Reads always use the source section's own slave address and channel id, never those
            // of a replicate target.
            byte slaveAddress = ConversionUtils.GetSlave(m_Source.Parent.CommTarget);
            ushort startAddress = m_Source.StartingElement;
            ushort multNucleus = m_Source.Parent.TypeElementSize;
            Memory<byte> readValue = Memory<byte>.Empty;

            // Write functions are read back with the matching read: coil writes through ReadCoils
            // and register writes through ReadHoldingRegisters. A function not listed leaves the
            // result empty.
            switch (m_Source.Parent.Function)
            {
                case ModbusFunctionCodeEnum.ReadCoils:
                case ModbusFunctionCodeEnum.WriteSingleCoil:
                case ModbusFunctionCodeEnum.WriteMultipleCoils:
                    readValue = m_Access.ReadCoils(m_SourceId, slaveAddress, startAddress, multNucleus);
                    break;

                case ModbusFunctionCodeEnum.ReadDiscreteInputs:
                    readValue = m_Access.ReadDiscreteInputs(m_SourceId, slaveAddress, startAddress, multNucleus);
                    break;

                case ModbusFunctionCodeEnum.ReadHoldingRegisters:
                case ModbusFunctionCodeEnum.WriteSingleRegister:
                case ModbusFunctionCodeEnum.WriteMultipleRegisters:
                    readValue = m_Access.ReadHoldingRegisters(m_SourceId, slaveAddress, startAddress, multNucleus);
                    break;

                case ModbusFunctionCodeEnum.ReadInputRegister:
                    readValue = m_Access.ReadInputRegister(m_SourceId, slaveAddress, startAddress, multNucleus);
                    break;
            }

            return readValue;
        }

        /// <summary>
        /// Device targets take their channel id from the wrapped device and their slave address
        /// from its Modbus parameters. Serial targets share the source channel id and use their own
        /// serial address. A device without Modbus parameters, or any other target type, reaches
        /// the ArgumentException, which Replicate turns into Invalid.
        /// </summary>
        private (uint SourceId, byte SlaveAddress) GetCommParameters(IReplicateTargetView target)
        {
            uint sourceId = 0;
            byte slaveAddress = 0;
            switch (target)
            {
                case ReplicateDeviceTargetView deviceTarget:
                    sourceId = HwChannelIdGenerators.Current.Get(m_Channel).ChannelId(deviceTarget.WrappedItem);
                    // Getting slave address...
                    if (DeviceProperties.DeviceParameters.Get(deviceTarget.WrappedItem) is ModbusDeviceParameters modbusParams)
                    {
                        slaveAddress = modbusParams.DeviceAddress;
                        return (sourceId, slaveAddress);
                    }
                    break;

                case ReplicateSerialTargetView serialTarget:
                    sourceId = m_SourceId;
                    slaveAddress = serialTarget.SerialAddress;
                    return (sourceId, slaveAddress);
            }

            throw new ArgumentException("Could not retrieve communication parameters.");
        }
    }
}
