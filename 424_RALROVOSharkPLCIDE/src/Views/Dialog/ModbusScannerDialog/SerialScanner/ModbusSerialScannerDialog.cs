/*
 * Runs an exhaustive Modbus serial scan. Every enabled port, each slave address in the chosen
 * range and every combination of enabled parity, baud rate, stop bits and data bits becomes one
 * ScanItem, and the items are tried in order until one slave answers the selected read function.
 * The scan runs off the UI thread. BeginAction, PrepareScanItemsIfNeeded, Communicate and
 * FinishAction share the permutation list, the position cursor, the open SerialPort and the
 * cancellation source, and UI-bound properties are set through the UI context. An exception leaves
 * that state in place so RetryScan resumes at the failing item, while cancel or success ends the
 * action. Validation of the address and element fields, together with binding errors, gates the
 * commands through HasErrors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Controls.Validation;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.Serial;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ModbusScannerDialog.SerialScanner
{
    internal sealed class ModbusSerialScannerDialog : DialogLogicBase<bool>, ICanClose, IBindingNotifyDataErrorInfo
    {
        private const int StartingElementMin = 1;
        private const int AddressMin = 1;

        /// <summary>
        /// Baud rates offered as checkable choices; each enabled rate multiplies the number of scan
        /// items.
        /// </summary>
        private readonly SerialPortBaudRates[] AvailableBaudRates = {
            SerialPortBaudRates.CBR_300,
            SerialPortBaudRates.CBR_600,
            SerialPortBaudRates.CBR_1200,
            SerialPortBaudRates.CBR_2400,
            SerialPortBaudRates.CBR_4800,
            SerialPortBaudRates.CBR_9600,
            (SerialPortBaudRates)14400, // 14400 bps, a rate 419's list (the port settings) does not offer
            SerialPortBaudRates.CBR_19200,
            SerialPortBaudRates.CBR_38400,
            SerialPortBaudRates.CBR_57600,
            SerialPortBaudRates.CBR_115200,
            SerialPortBaudRates.CBR_128000,
            SerialPortBaudRates.CBR_256000
        };

        private readonly int[] AvailableDataBits = { 5, 6, 7, 8 };

        private readonly StopBits[] AvailableStopBits = { System.IO.Ports.StopBits.One, System.IO.Ports.StopBits.OnePointFive, System.IO.Ports.StopBits.Two, };

        /// <summary>
        /// Maps a selected read function to the handler that sends the request and reads the reply;
        /// Communicate looks the handler up once per run by Function.
        /// </summary>
        private readonly Dictionary<ModbusFunctionCodeEnum, ModbusSerialReadFunctionHandler> m_FunctionHandlers = new Dictionary<ModbusFunctionCodeEnum, ModbusSerialReadFunctionHandler>
        {
            { ModbusFunctionCodeEnum.ReadDiscreteInputs, new ReadDiscreteInputsSerialHandler() },
            { ModbusFunctionCodeEnum.ReadCoils, new ReadCoilsSerialHandler() },
            { ModbusFunctionCodeEnum.ReadInputRegister, new ReadInputRegistersSerialHandler() },
            { ModbusFunctionCodeEnum.ReadHoldingRegisters, new ReadHoldingRegistersSerialHandler() }
        };

        private readonly ModbusFunctionCodeEnum[] m_AvailableFunctions =
        {
            ModbusFunctionCodeEnum.ReadDiscreteInputs,
            ModbusFunctionCodeEnum.ReadCoils,
            ModbusFunctionCodeEnum.ReadInputRegister,
            ModbusFunctionCodeEnum.ReadHoldingRegisters,
            ModbusFunctionCodeEnum.ReadExceptionStatus,
            ModbusFunctionCodeEnum.Diagnostics,
            ModbusFunctionCodeEnum.FetchCommEventCounter,
            ModbusFunctionCodeEnum.FetchCommEventLog,
            ModbusFunctionCodeEnum.ReportServerId,
            ModbusFunctionCodeEnum.ReadFileRecord,
            ModbusFunctionCodeEnum.ReadFifoQueue,
            ModbusFunctionCodeEnum.MEI,
        };

        private RALROVO.ApplicationModel.Lookup.LookupBase m_Lookup;

        private bool m_ActionInProgress;
        private ModbusFunctionCodeEnum m_Function = ModbusFunctionCodeEnum.ReadDiscreteInputs;

        /// <summary>
        /// Slave address range, inclusive at both ends; GetAddresses walks it, and
        /// ValidateAddresses keeps Start no greater than End and both at least AddressMin.
        /// </summary>
        private byte m_StartAddress = 1;
        private byte m_EndAddress = 248;

        /// <summary>
        /// One-based element number as the user enters it; Communicate turns it into a zero-based
        /// offset.
        /// </summary>
        private ushort m_StartingElement = 1;

        private ushort m_ElementCount = 128;

        /// <summary>
        /// Reply wait per attempt, handed to SerialPort.ReadTimeout, which counts milliseconds.
        /// </summary>
        private uint m_ReadTimeout = 500;

        /// <summary>
        /// Non-empty only after a scan step threw; it enables RetryScan and changes what
        /// CancelAction does.
        /// </summary>
        private string m_AlertMessage;
        /// <summary>
        /// Set only between BeginAction and FinishAction; BeginAction refuses to start while it is
        /// set.
        /// </summary>
        private CancellationTokenSource m_TokenSource;

        /// <summary>
        /// Own validation messages keyed by property name; lists are cleared rather than removed,
        /// so HasErrors checks their counts, not the keys.
        /// </summary>
        private readonly Dictionary<string, List<string>> m_DataErrors = new Dictionary<string, List<string>>();

        private int m_ProgressMinimum;
        private int m_ProgressMaximum;
        private int m_ProgressValue;
        private string m_ProgressMessage;

        public Array AvailableFunctions => m_AvailableFunctions;

        public bool ActionInProgress
        {
            get => m_ActionInProgress;
            set
            {
                ChangeProperty(ref m_ActionInProgress, value);
                // Locks the port list while scanning so the set of enabled ports cannot change
                // under the permutation list built from it.
                DetectedPorts.IsEditable = !m_ActionInProgress;
            }
        }

        public ModbusScannerLog Log { get; }

        public SerialPortsListView DetectedPorts { get; }

        public ItemEnableWrapper<SerialPortBaudRates>[] BaudRates { get; }

        public ItemEnableWrapper<Parity>[] Parities { get; }

        public ItemEnableWrapper<StopBits>[] StopBits { get; }

        public ItemEnableWrapper<int>[] DataBits { get; }

        public ModbusFunctionCodeEnum Function
        {
            get => m_Function;
            set => ChangeProperty(ref m_Function, value);
        }

        public byte StartAddress
        {
            get => m_StartAddress;
            set => ChangeProperty(ref m_StartAddress, value);
        }

        public byte EndAddress
        {
            get => m_EndAddress;
            set => ChangeProperty(ref m_EndAddress, value);
        }

        public ushort StartingElement
        {
            get => m_StartingElement;
            set => ChangeProperty(ref m_StartingElement, value);
        }

        public ushort ElementCount
        {
            get => m_ElementCount;
            set => ChangeProperty(ref m_ElementCount, value);
        }

        public uint ReadTimeout
        {
            get => m_ReadTimeout;
            set => ChangeProperty(ref m_ReadTimeout, value);
        }

        public string AlertMessage
        {
            get => m_AlertMessage;
            set => ChangeProperty(ref m_AlertMessage, value);
        }

        #region Lookup handling

        private void InitializeLookup()
        {
            // Configure lookup object
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
            m_Lookup.SetValue("IDialog", this);
            ContextsList.Add(this);
        }

        #endregion

        #region Command handling

        private void InitializeCommands()
        {
            // Runs the scan on a thread-pool thread so the UI stays responsive; it can start only
            // when no action is open and no field has errors.
            var performTestCommand = new RoutedCommandModel<object>(ModbusScannerCommands.PerformScan, async _ => await Task.Run(PerformScan),
                _ => !ActionInProgress && !HasErrors
            );
            var cancelActionCommand = new RoutedCommandModel<object>(ModbusScannerCommands.CancelAction, _ =>
                {
                    // Cancel covers two states. While Communicate is looping, cancelling the token
                    // stops it after the current item, and PerformScan or RetryScan then calls
                    // FinishAction. After a failure no loop is running, AlertMessage is set and
                    // the action is still open, so the alert is cleared and FinishAction is called
                    // here instead.
                    m_TokenSource.Cancel();
                    if (!string.IsNullOrEmpty(AlertMessage))
                    {
                        AlertMessage = string.Empty;
                        FinishAction();
                    }
                }, _ => ActionInProgress
                        && m_TokenSource != null
                        && !m_TokenSource.IsCancellationRequested
            );
            // Retry is offered only in the failed state: the action is still open and an alert is
            // shown.
            var retryActionCommand = new RoutedCommandModel<object>(ModbusScannerCommands.RetryScan, async _ =>
                await Task.Run(RetryScan), _ => ActionInProgress
                                                && !HasErrors
                                                && !string.IsNullOrEmpty(AlertMessage)
            );

            CommandList.AddRange(performTestCommand, cancelActionCommand, retryActionCommand);
        }

        #endregion

        /// <summary>
        /// Falls back to a token that never cancels when no action is open.
        /// </summary>
        private CancellationToken Token => m_TokenSource?.Token ?? CancellationToken.None;

        private SerialPort CurrentPort { get; set; }

        /// <summary>
        /// Index into ScanItemPermutations of the next item to try; it survives a failure so
        /// RetryScan resumes there.
        /// </summary>
        private int CurrentScanPosition { get; set; }

        private IList<ScanItem> ScanItemPermutations { get; set; }

        /// <summary>
        /// Yields the cross product of the enabled options, with data bits varying fastest and
        /// parity slowest. For example, 2 parities, 3 baud rates, 1 stop bit setting and 2 data bit
        /// sizes give 12 settings. It is lazy and re-enumerated for each address by
        /// GetScanPermutations.
        /// </summary>
        private IEnumerable<PortSettings> GetPortSettings()
        {
            foreach (var parity in Parities.Where(it => it.IsEnabled))
            {
                foreach (var baudRate in BaudRates.Where(it => it.IsEnabled))
                {
                    foreach (var stopBit in StopBits.Where(it => it.IsEnabled))
                    {
                        foreach (var dataBit in DataBits.Where(it => it.IsEnabled))
                        {
                            yield return new PortSettings
                            {
                                Parity = parity.WrappedItem,
                                BaudRate = (int) baudRate.WrappedItem,
                                StopBits = stopBit.WrappedItem,
                                DataBits = dataBit.WrappedItem
                            };
                        }
                    }
                }
            }
        }

        private IEnumerable<byte> GetAddresses()
        {
            // The counter is a ushort so that an EndAddress of 255 still ends the loop; a byte
            // counter would wrap from 255 to 0 and never exceed it. Yields nothing when
            // StartAddress is greater than EndAddress.
            for (var i = (ushort)StartAddress; i <= EndAddress; i++)
                yield return (byte)i;
        }

        /// <summary>
        /// Port is the outermost loop, then address, then settings, so every setting is tried on
        /// one address before the next address. For example, 1 port, addresses 1 to 10 and 12
        /// settings give 120 items, with items 0 to 11 all for address 1.
        /// </summary>
        private IEnumerable<ScanItem> GetScanPermutations()
        {
            foreach (var port in DetectedPorts.Children.Where(it => it.IsEnabled))
            {
                foreach (var address in GetAddresses())
                {
                    foreach (var portSettings in GetPortSettings())
                    {
                        yield return new ScanItem
                        {
                            PortName = port.WrappedItem,
                            SlaveAddress = address,
                            Settings = portSettings
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Applies settings to a port that may already be open, opening it only if needed, so a
        /// port reused across items keeps its handle. Returns false only for an IOException while
        /// the last Win32 error is 87 (invalid parameter), a combination the driver rejects; that
        /// item is then skipped. Any other IOException propagates to the scan's catch.
        /// </summary>
        private bool TryConfigurePort(SerialPort port, PortSettings settings)
        {
            try
            {
                port.Parity = settings.Parity;
                port.BaudRate = settings.BaudRate;
                port.StopBits = settings.StopBits;
                port.DataBits = settings.DataBits;
                port.ReadTimeout = (int) ReadTimeout;

                if (!port.IsOpen)
                    port.Open();

                return true;
            }
            catch (IOException)
            {
                const int ErrorInvalidParameter = 87;
                if (Marshal.GetLastWin32Error() != ErrorInvalidParameter)
                    throw;

                // Swallow port configuration error
                return false;
            }
        }

        /// <summary>
        /// Runs on the worker thread. Send blocks until the UI has reset progress, alert and log
        /// and set ActionInProgress, so that state is in place before scanning starts.
        /// </summary>
        private void BeginAction()
        {
            if (m_ActionInProgress || m_TokenSource != null)
                throw new InvalidOperationException("");

            m_TokenSource = new CancellationTokenSource();

            GlobalContext.UIContext.Send(_ =>
            {
                ProgressMessage = string.Empty;
                ProgressValue = 0;
                AlertMessage = string.Empty;
                ActionInProgress = true;
                ModbusScannerLog.ClearEvent.Publish(null);
            }, null);
        }

        /// <summary>
        /// Releases all scan state so the next PerformScan builds a fresh permutation list. Post
        /// does not wait for the UI. InvalidateRequerySuggested makes WPF re-query CanExecute,
        /// which changes made on a worker thread would not trigger on their own.
        /// </summary>
        private void FinishAction()
        {
            if (!m_ActionInProgress || m_TokenSource == null)
                throw new InvalidOperationException("");

            m_TokenSource?.Dispose();
            m_TokenSource = null;

            CurrentScanPosition = 0;
            ScanItemPermutations = null;

            CurrentPort?.Dispose();
            CurrentPort = null;

            GlobalContext.UIContext.Post(_ =>
            {
                ActionInProgress = false;
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }, null);
        }

        /// <summary>
        /// Builds the full list once per action and returns false if it already exists. The list is
        /// materialized so Count is known for the progress bar and items can be indexed by
        /// CurrentScanPosition.
        /// </summary>
        private bool PrepareScanItemsIfNeeded()
        {
            if (ScanItemPermutations != null)
                return false;

            ScanItemPermutations = GetScanPermutations().ToList();
            CurrentScanPosition = 0;

            GlobalContext.UIContext.Send(_ =>
            {
                ProgressMinimum = 0;
                ProgressMaximum = ScanItemPermutations.Count;
                ProgressValue = 0;
                ProgressMessage = $"{ProgressValue}/{ScanItemPermutations.Count}";
            }, null);

            return true;
        }

        /// <summary>
        /// On success or cancel the action is finished. On any other exception FinishAction is
        /// skipped: the action stays open with its list, position and port, the alert shows the
        /// port name and message, and the user can retry or cancel.
        /// </summary>
        private void PerformScan()
        {
            BeginAction();
            PrepareScanItemsIfNeeded();

            try
            {
                Communicate();

                FinishAction();
            }
            catch (Exception ex)
            {
                GlobalContext.UIContext.Post(a =>
                {
                    AlertMessage = $"{CurrentPort?.PortName ?? GT._("Error")}: {ex.Message}{Environment.NewLine}";
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                }, null);
            }
        }

        /// <summary>
        /// Resumes Communicate at the item that threw, without BeginAction and without rebuilding
        /// the list; errors are handled as in PerformScan.
        /// </summary>
        private void RetryScan()
        {
            GlobalContext.UIContext.Send(_ => AlertMessage = string.Empty, null);

            try
            {
                Communicate();

                FinishAction();
            }
            catch (Exception ex)
            {
                GlobalContext.UIContext.Post(a => { AlertMessage = $"{CurrentPort?.PortName ?? GT._("Error")}: {ex.Message}{Environment.NewLine}"; }, null);
            }
        }

        /// <summary>
        /// Loops until the first success, the end of the list or a cancel. result starts
        /// unsuccessful on each call, so a retry always re-enters the loop.
        /// </summary>
        private void Communicate()
        {
            // StartingElement is one-based: 1 gives offset 0 and 100 gives 99. Math.Max keeps a
            // value of 0 from becoming -1.
            var parameters = new ModbusReadFunctionParameters
            {
                ElementCount = (ushort) ElementCount,
                StartingElementOffset = (ushort) Math.Max(StartingElement - 1, 0)
            };

            var result = new ModbusReadFunctionResult();
            var handler = m_FunctionHandlers[Function];

            try
            {
                while (CurrentScanPosition < ScanItemPermutations.Count && !result.IsSuccess)
                {
                    var item = ScanItemPermutations[CurrentScanPosition];
                    // The same parameters object is reused for every item; only the slave address
                    // changes.
                    parameters.SlaveAddress = item.SlaveAddress;

                    // Response stays null unless the handler succeeds, so failed or skipped items
                    // are logged without a response.
                    var entry = new ModbusScanEntry(
                        item.PortName,
                        item.Settings,
                        Function,
                        parameters,
                        null
                    );

                    // If the port rejects the settings, the item is still logged but no request is
                    // sent.
                    if (PrepareSerialPort(item))
                    {
                        result = handler.Execute(CurrentPort, parameters);
                        if (result.IsSuccess)
                        {
                            entry.Response = ConversionUtils.ToHexadecimalString(result.Response);
                        }
                    }

                    // Send waits, so log entries and progress stay in step with the loop.
                    // ProgressValue counts finished items; after the item at index 4 it shows 5/N.
                    GlobalContext.UIContext.Send(
                        _ =>
                        {
                            ModbusScannerLog.AddEvent.Publish(entry);
                            ProgressValue = CurrentScanPosition + 1;
                            ProgressMessage = $"{ProgressValue}/{ScanItemPermutations.Count}";
                        },
                        null
                    );

                    // Checked after logging and before advancing, so a cancelled item is still
                    // logged. On success the position also advances before the loop condition ends
                    // it.
                    Token.ThrowIfCancellationRequested();

                    CurrentScanPosition++;
                }
            }
            catch (OperationCanceledException)
            {
                // Scan aborted
                return;
            }
        }

        private bool PrepareSerialPort(ScanItem item)
        {
            // Keeps the open port while the next item uses the same port name; only a name change
            // closes it and creates a new SerialPort for TryConfigurePort to open.
            if ((CurrentPort != null && CurrentPort.PortName != item.PortName) || CurrentPort == null)
            {
                CurrentPort?.Close();
                CurrentPort = new SerialPort(item.PortName);
            }

            return TryConfigurePort(CurrentPort, item.Settings);
        }

        /// <summary>
        /// Blocks closing during a scan, including the failed state where a retry is pending.
        /// </summary>
        public bool CanClose => !ActionInProgress;

        protected override void OnDisposing()
        {
            base.OnDisposing();

            DetectedPorts.Dispose();
            CurrentPort?.Dispose();
        }

        /// <summary>
        /// HasErrors is sampled before validating, so the HasErrors change is raised only when the
        /// value actually flips. Element message lists are cleared and refilled each time, so no
        /// stale message is left behind.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            var hasErrors = HasErrors;
            switch (propertyName)
            {
                case nameof(StartAddress):
                case nameof(EndAddress):
                    ValidateAddresses(propertyName);
                    break;
                case nameof(StartingElement):
                {
                    var errors = m_DataErrors.GetCreate(propertyName, () => new List<string>());
                    errors.Clear();

                    if (StartingElement < StartingElementMin)
                        errors.Add(SH.Format(GT._("Value can't be less than {0}"), StartingElementMin));
                }
                    break;
                case nameof(ElementCount):
                {
                    var errors = m_DataErrors.GetCreate(propertyName, () => new List<string>());
                    errors.Clear();

                    if (ElementCount < 1)
                        errors.Add(SH.Format(GT._("Value can't be less than {0}"), 1));
                }
                    break;
            }

            if (hasErrors != HasErrors)
                RaisePropertyChanged(nameof(HasErrors));
        }

        /// <summary>
        /// Both lists are cleared but only the edited field is checked, and ErrorsChanged fires for
        /// both. For example, with Start at 10, setting End to 5 flags End. Then setting Start to 3
        /// clears End's message and finds 3 no greater than 5, so neither field shows an error.
        /// </summary>
        private void ValidateAddresses(string whichAddress)
        {
            var startErrors = m_DataErrors.GetCreate(nameof(StartAddress), () => new List<string>());
            var endErrors = m_DataErrors.GetCreate(nameof(EndAddress), () => new List<string>());

            startErrors.Clear();
            endErrors.Clear();

            if (whichAddress == nameof(StartAddress))
            {
                if (StartAddress < AddressMin)
                    startErrors.Add(SH.Format(GT._("Value can't be less than {0}"), AddressMin));

                if (StartAddress > EndAddress)
                    startErrors.Add(SH.Format(GT._("Value can't be larger than {0}"), EndAddress));
            }
            else if (whichAddress == nameof(EndAddress))
            {
                if (EndAddress < AddressMin)
                    endErrors.Add(SH.Format(GT._("Value can't be less than {0}"), AddressMin));
                else if (EndAddress < StartAddress)
                    endErrors.Add(SH.Format(GT._("Value can't be less than {0}"), StartAddress));
            }

            PropertyErrorsChanged(nameof(StartAddress));
            PropertyErrorsChanged(nameof(EndAddress));
        }

        #region Errors handling

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// True when own messages or binding errors, such as text that fails to convert, are
        /// present; this gates the scan and retry commands.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                if (m_DataErrors.Values.Any(list => list.Count > 0))
                    return true;

                return ValidationErrors.Values.Any(l => l.Count > 0);
            }
        }

        public Dictionary<string, ICollection<ValidationError>> ValidationErrors { get; }

        public void PropertyErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns null for a property that never had a message list.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (m_DataErrors.TryGetValue(propertyName, out var errors))
                return errors;

            return null;
        }

        /// <summary>
        /// Errors from NotifyDataErrorValidationRule are ignored because they are this dialog's own
        /// messages reported back through GetErrors. On Added the own list for that path is
        /// cleared, so only the binding error counts; binding errors are kept in ValidationErrors.
        /// </summary>
        public void HandleErrorEvent(ValidationErrorEventArgs args, string path)
        {
            if (args.Error.RuleInError is NotifyDataErrorValidationRule)
                return;

            var hasErrors = HasErrors;

            switch (args.Action)
            {
                case ValidationErrorEventAction.Added:
                {
                    var errors = m_DataErrors.GetCreate(path, () => new List<string>());
                    errors.Clear();
                    AddBindingError(args.Error, path);
                    PropertyErrorsChanged(path);
                    break;
                }
                case ValidationErrorEventAction.Removed:
                {
                    RemoveBindingError(args.Error, path);
                    break;
                }
                default:
                    Debug.Fail("Unknown validation event action");
                    break;
            }

            if (hasErrors != HasErrors)
                RaisePropertyChanged(nameof(HasErrors));
        }

        private void AddBindingError(ValidationError error, string path)
        {
            var errors = ValidationErrors.GetCreate(path, () => new List<ValidationError>());

            errors.Add(error);
        }

        private void RemoveBindingError(ValidationError error, string path)
        {
            var errors = ValidationErrors.GetCreate(path, () => new List<ValidationError>());

            errors.Remove(error);
        }

        #endregion

        /// <summary>
        /// Progress range runs from 0 to the item count, set by PrepareScanItemsIfNeeded.
        /// </summary>
        public int ProgressMinimum
        {
            get => m_ProgressMinimum;
            set => ChangeProperty(ref m_ProgressMinimum, value);
        }

        public int ProgressMaximum
        {
            get => m_ProgressMaximum;
            set => ChangeProperty(ref m_ProgressMaximum, value);
        }

        public int ProgressValue
        {
            get => m_ProgressValue;
            set => ChangeProperty(ref m_ProgressValue, value);
        }

        public string ProgressMessage
        {
            get => m_ProgressMessage;
            set => ChangeProperty(ref m_ProgressMessage, value);
        }
    }

    /// <summary>
    /// One serial line configuration tried within a scan item.
    /// </summary>
    internal sealed class PortSettings
    {
        public int BaudRate { get; set; }
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }
        public int DataBits { get; set; }
    }

    /// <summary>
    /// One scan attempt: the port name, the slave address and the line settings.
    /// </summary>
    internal sealed class ScanItem
    {
        public string PortName { get; set; }
        public byte SlaveAddress { get; set; }
        public PortSettings Settings { get; set; }
    }
}
