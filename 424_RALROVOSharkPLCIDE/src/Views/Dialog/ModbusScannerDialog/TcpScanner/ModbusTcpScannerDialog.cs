/*
 * Runs a Modbus TCP scan over an IPv4 address range from a dialog: each address gets one read
 * request using the selected function, and a result row marked success or failed. The start
 * command calls PerformScan, which wraps Communicate between BeginScan and FinishScan. These share
 * the cancellation source and the ActionInProgress flag, which enable or disable both commands and
 * the range editor. Network work runs off the UI thread, so every change to bound properties and
 * result rows is sent or posted to the UI context. Binding validation errors are collected per
 * path and feed HasErrors, which keeps the start command disabled.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Controls.Validation;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.Serial;
using RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.TCP;
using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ModbusScannerDialog.TcpScanner
{
    internal sealed class ModbusTcpScannerDialog : DialogLogicBase<bool>, ILocallyCommandable, IBindingNotifyDataErrorInfo
    {
        /// <summary>
        /// Caps concurrent scan requests at the core count but never more than 4, e.g. 8 cores give
        /// 4 and 2 cores give 2; the semaphore created in the constructor uses this value.
        /// </summary>
        internal static readonly int ParallelJobLimit = Math.Min(Environment.ProcessorCount, 4);

        #region Private members

        /// <summary>
        /// One read handler per supported Modbus function. Communicate picks the handler by
        /// Function, and the keys become AvailableFunctions, so the picker only offers codes that
        /// have a handler.
        /// </summary>
        private readonly Dictionary<ModbusFunctionCodeEnum, ModbusTcpReadFunctionHandler> m_FunctionHandlers = new Dictionary<ModbusFunctionCodeEnum, ModbusTcpReadFunctionHandler>()
        {
            [ModbusFunctionCodeEnum.ReadCoils] = new ReadCoilsTcpHandler(),
            [ModbusFunctionCodeEnum.ReadDiscreteInputs] = new ReadDiscreteInputsTcpHandler(),
            [ModbusFunctionCodeEnum.ReadHoldingRegisters] = new ReadHoldingRegistersTcpHandler(),
            [ModbusFunctionCodeEnum.ReadInputRegister] = new ReadInputRegisterTcpHandler(),
        };
        private readonly ModbusFunctionCodeEnum[] m_AvailableFunctions;

        private LookupBase m_Lookup;
        private bool m_ActionInProgress;

        /// <summary>
        /// Defaults are the standard Modbus TCP port 502, unit 1, the first element, one element,
        /// and 500 as the read timeout handed to each handler.
        /// </summary>
        private ushort m_Port = 502;
        private ModbusFunctionCodeEnum m_Function = ModbusFunctionCodeEnum.ReadHoldingRegisters;
        private byte m_DeviceAddress = 1;
        private ushort m_StartingElement = 1;
        private ushort m_ElementCount = 1;
        private uint m_ReadTimeout = 500U;
        private IPRangeValue m_RangeValue = new IPRangeValue();
        private string m_AlertMessage;
        private string m_WarningMessage;

        /// <summary>
        /// Created by BeginScan and disposed and cleared by FinishScan; both check it so a second
        /// start or a double finish throws.
        /// </summary>
        private CancellationTokenSource m_TokenSource;
        private SemaphoreSlim m_ScanSemaphore;

        /// <summary>
        /// Per-path string errors returned by GetErrors; together with ValidationErrors they decide
        /// HasErrors.
        /// </summary>
        private readonly Dictionary<string, List<string>> m_DataErrors = new Dictionary<string, List<string>>();

        private uint m_ProgressMinimum;
        private uint m_ProgressMaximum;
        private uint m_ProgressValue;
        private string m_ProgressMessage;

        #endregion Private members

        #region Public properties

        public Array AvailableFunctions { get { return m_AvailableFunctions; } }

        public bool ActionInProgress
        {
            get { return m_ActionInProgress; }
            set { this.ChangeProperty(ref m_ActionInProgress, value); }
        }

        public ushort Port
        {
            get { return m_Port; }
            set { this.ChangeProperty(ref m_Port, value); }
        }

        public byte DeviceAddress
        {
            get { return m_DeviceAddress; }
            set { this.ChangeProperty(ref m_DeviceAddress, value); }
        }

        public ushort StartingElement
        {
            get { return m_StartingElement; }
            set { this.ChangeProperty(ref m_StartingElement, value); }
        }

        public ushort ElementCount
        {
            get { return m_ElementCount; }
            set { this.ChangeProperty(ref m_ElementCount, value); }
        }

        public uint ReadTimeout
        {
            get { return m_ReadTimeout; }
            set { this.ChangeProperty(ref m_ReadTimeout, value); }
        }

        public ModbusFunctionCodeEnum Function
        {
            get { return m_Function; }
            set { this.ChangeProperty(ref m_Function, value); }
        }

        public IPRangeValue RangeValue
        {
            get { return m_RangeValue; }
            set { this.ChangeProperty(ref m_RangeValue, value); }
        }

        /// <summary>
        /// Exposes RangeValue to the property grid under a temporary key; Communicate also reads
        /// the range back through it.
        /// </summary>
        public static TemporaryPropertyDefinition<IPRangeValue, ModbusTcpScannerDialog> IpRangeProperty = new TemporaryPropertyDefinition<IPRangeValue, ModbusTcpScannerDialog>(
            "Temporary.ModbusTcpScanner.IpRangeValue", x => x.RangeValue, (x, value) => x.RangeValue = value);

        public IViewModel IPRangeEditor { get; private set; }

        public ScanEndpointListView ScanResults { get; set; }

        public string AlertMessage
        {
            get { return m_AlertMessage; }
            set { this.ChangeProperty(ref m_AlertMessage, value); }
        }

        public string WarningMessage
        {
            get { return m_WarningMessage; }
            set { this.ChangeProperty(ref m_WarningMessage, value); }
        }

        #endregion Public properties

        #region Constructors

        public ModbusTcpScannerDialog()
        {
            m_AvailableFunctions = m_FunctionHandlers.Keys.ToArray();
            m_ScanSemaphore = new SemaphoreSlim(ParallelJobLimit);
            ScanResults = new ScanEndpointListView();
            // Gives the results list this dialog as its parent.
            ScanResults.ParentInfo.ParentSetter = this;

            InitializeLookup();
            InitializeCommands();
            InitializeEditors();
        }

        private void InitializeLookup()
        {
            // Registers this dialog in its lookup under "IDialog" and adds it as its own command
            // context.
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
            m_Lookup.SetValue("IDialog", this);
            ContextsList.Add(this);
        }

        private void InitializeCommands()
        {
            // Start is enabled only when no scan runs and no binding errors exist; HasErrors
            // raises PropertyChanged so this is checked again.
            var startAction = new RoutedCommandModel<object>(Definitions.Commands.ModbusScannerCommands.PerformScan,
                async _ => await PerformScan(),
                x => !ActionInProgress && !HasErrors);

            var cancelAction = new RoutedCommandModel<object>(Definitions.Commands.ModbusScannerCommands.CancelAction,
                _ =>
                {
                    // Cancelling makes the awaited scan throw, and PerformScan's filtered catch
                    // then calls FinishScan. After a failed scan the scan is left open with an
                    // alert showing, so here the alert is cleared and the scan is finished
                    // directly.
                    m_TokenSource.Cancel();
                    if (!string.IsNullOrEmpty(AlertMessage))
                    {
                        AlertMessage = string.Empty;
                        FinishScan();
                    }
                },
                _ => ActionInProgress && m_TokenSource != null && !m_TokenSource.IsCancellationRequested);

            CommandList.AddRange(new ICommand[] { startAction, cancelAction });
        }

        private void InitializeEditors()
        {
            // The range editor is writable only while no scan runs; Sensitivity hooks the editor's
            // refresh action to ActionInProgress changes so it locks and unlocks with the scan.
            IPRangeEditor = SimplePropertyGrid.GenerateSingle(this, IpRangeProperty,
                new SimplePropertyGridRules<IPRangeValue>()
                {
                    View = new EditablePropertyViewWrapper<IPRangeValue>(new SimplePropertyView<IPRangeValue>(null, null), null, null),
                    WriteabilityPredicate = _ => !ActionInProgress,
                    Sensitivity = (obj, action) => this.AddPropertyChangedHandler(_ => action(), nameof(ActionInProgress)),
                },
                new CommonWrappingRules<IPRangeValue>());
        }

        #endregion Constructors

        /// <summary>
        /// Falls back to CancellationToken.None once FinishScan has cleared the source.
        /// </summary>
        private CancellationToken Token { get => m_TokenSource?.Token ?? CancellationToken.None; }

        #region Scanning methods

        /// <summary>
        /// Send runs synchronously on the UI thread, so old rows, progress and alert are cleared
        /// and ActionInProgress is true before Communicate starts posting new rows.
        /// </summary>
        private void BeginScan()
        {
            if (m_ActionInProgress || m_TokenSource != null)
                throw new InvalidOperationException("Scan is already running");
            m_TokenSource = new CancellationTokenSource();

            GlobalContext.UIContext.Send(_ =>
            {
                ScanResults.ScrollIntoView = null;
                ScanResults.Children.Clear();
                ProgressMessage = string.Empty;
                ProgressValue = 0;
                AlertMessage = string.Empty;
                ActionInProgress = true;
            }, null);
        }

        /// <summary>
        /// Disposes the token source on the calling thread but only posts the flag reset;
        /// InvalidateRequerySuggested makes the commands check their enabled state again.
        /// </summary>
        private void FinishScan()
        {
            if (!m_ActionInProgress || m_TokenSource == null)
                throw new InvalidOperationException("Scan is not running");

            m_TokenSource?.Dispose();
            m_TokenSource = null;
            GlobalContext.UIContext.Post(_ =>
            {
                ActionInProgress = false;
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }, null);
        }

        /// <summary>
        /// Normal completion and any exception thrown after cancellation both finish the scan. Any
        /// other exception only shows an alert and leaves ActionInProgress set, so the dialog stays
        /// locked until the cancel command clears the alert and finishes.
        /// </summary>
        private async Task PerformScan()
        {
            BeginScan();
            try
            {
                await Communicate();
                FinishScan();
            }
            catch (Exception) when (Token.IsCancellationRequested)
            {
                FinishScan();
            }
            catch (Exception exc)
            {
                GlobalContext.UIContext.Post(_ =>
                {
                    AlertMessage = "Error: " + exc.Message;
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                }, null);
            }
        }

        private async Task Communicate()
        {
            // Element numbers are 1-based in the dialog and become a 0-based offset:
            // StartingElement 1 gives 0, 10 gives 9, and 0 is clamped to 0.
            var parameters = new ModbusReadFunctionParameters()
            {
                SlaveAddress = DeviceAddress,
                ElementCount = ElementCount,
                StartingElementOffset = (ushort)Math.Max(StartingElement - 1, 0)
            };

            var functionHandler = m_FunctionHandlers[Function];

            IPRange range = IpRangeProperty.Get(this).RangeValue;
            uint start = IpToUintBigEndian(range.Start);
            uint end = IpToUintBigEndian(range.End);

            uint scanItems = end - start + 1;

            GlobalContext.UIContext.Send(_ =>
            {
                ProgressValue = 0;
                ProgressMessage = GT._("Scanning...");
                ProgressMaximum = scanItems;
            }, null);

            // A single address is awaited directly, with no semaphore and no percentage message.
            if (range.IsSingleAddress)
            {
                var scanItem = new ScanEndpointView() { Address = range.Start.ToString() };
                GlobalContext.UIContext.Send(_ => ScanResults.Children.Add(scanItem), null);

                ModbusReadFunctionResult communicationResult = await functionHandler.ExecuteAsync(range.Start, Port, parameters, ReadTimeout, Token);
                ModbusReadFunctionResult result = communicationResult;
                GlobalContext.UIContext.Post(_ =>
                {
                    scanItem.Status = result.IsSuccess ? ScanStatus.Success : ScanStatus.Failed;
                    ++ProgressValue;
                }, null);
            }
            else
            {
                var scanTasks = new List<Task>();
                try
                {
                    // Each pass waits for a free slot, so at most ParallelJobLimit requests are in
                    // flight. Cancellation while waiting throws OperationCanceledException, which
                    // stops new requests but still awaits those already started.
                    for (uint ipNumber = start; ipNumber <= end; ipNumber++)
                    {
                        await m_ScanSemaphore.WaitAsync(Token);
                        // Swapped back so the first octet lands in the lowest byte, as the
                        // IPAddress long constructor reads it: 0xC0A80205 becomes 0x0502A8C0,
                        // giving 192.168.2.5.
                        var reverseEndianess = BinaryPrimitives.ReverseEndianness(ipNumber);
                        var address = new IPAddress(reverseEndianess);
                        var scanItem = new ScanEndpointView() { Address = address.ToString() };
                        GlobalContext.UIContext.Post(_ =>
                        {
                            ScanResults.Children.Add(scanItem);
                            ScanResults.ScrollIntoView = scanItem;
                        }, null);
                        var task = functionHandler.ExecuteAsync(address, Port, parameters, ReadTimeout, Token);
                        // The continuation frees the semaphore slot whatever the outcome, then
                        // posts the row status and progress. Reading t.Exception marks a fault as
                        // observed.
                        task.ContinueWith(t =>
                        {
                            var x = t.Exception;
                            m_ScanSemaphore.Release();
                            GlobalContext.UIContext.Post(_ =>
                            {
                                if (t.Status == TaskStatus.RanToCompletion && t.Result.IsSuccess)
                                    scanItem.Status = ScanStatus.Success;
                                else
                                    scanItem.Status = ScanStatus.Failed;
                                ++ProgressValue;
                                // Percentage of finished addresses, e.g. 3 of 8 shows 37.50%.
                                double finished = (double)ProgressValue / ProgressMaximum * 100.0;
                                ProgressMessage = finished.ToString("F2") + "%";
                            }, null);
                        });
                        scanTasks.Add(task);
                    }
                }
                catch (OperationCanceledException)
                {
                    // ignored
                }
                // Awaits the request tasks, not their continuations, so the last rows may still
                // update after this returns; a faulted or cancelled request rethrows here into
                // PerformScan.
                await Task.WhenAll(scanTasks);
            }
        }

        private uint IpToUintBigEndian(IPAddress address)
        {
            byte[] bytes = address.GetAddressBytes();

            uint result = BinaryPrimitives.ReadUInt32BigEndian(bytes);

            return result;
        }

        #endregion Scanning methods

        #region Public methods

        /// <summary>
        /// Closing is refused while a scan runs, including after a failed scan that has not been
        /// cancelled.
        /// </summary>
        public bool CanClose { get => !ActionInProgress; }

        /// <summary>
        /// Detaches the range editor from its rules and this target, then disposes the results
        /// list.
        /// </summary>
        public void Dispose()
        {
            (IPRangeEditor as SimplePropertyView)?.ResetRulesAndTarget();

            ScanResults.Dispose();
        }

        #endregion Public methods

        #region IBindingNotifyDataErrorInfo implementation

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public Dictionary<string, ICollection<ValidationError>> ValidationErrors { get; } = new Dictionary<string, ICollection<ValidationError>>();

        /// <summary>
        /// Feeds the start command's enabled check.
        /// </summary>
        public bool HasErrors =>
            m_DataErrors.Values.Any(list => list.Count > 0) || ValidationErrors.Values.Any(l => l.Count > 0);

        public void PropertyErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns null for a path with no entry.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            List<string> errorsForType;
            if (m_DataErrors.TryGetValue(propertyName, out errorsForType))
                return errorsForType;

            return null;
        }

        /// <summary>
        /// Errors from NotifyDataErrorValidationRule are ignored. An added error resets that path's
        /// string list, records the ValidationError and raises ErrorsChanged; a removed one is only
        /// dropped from ValidationErrors. PropertyChanged for HasErrors fires only when the overall
        /// state flips.
        /// </summary>
        public void HandleErrorEvent(ValidationErrorEventArgs args, string path)
        {
            if (args.Error.RuleInError is NotifyDataErrorValidationRule)
                return;

            bool currentErrors = HasErrors;
            if (args.Action == ValidationErrorEventAction.Added)
            {
                m_DataErrors.GetCreate(path, () => new List<string>()).Clear();
                AddBindingError(args.Error, path);
                PropertyErrorsChanged(path);
            }
            else if (args.Action == ValidationErrorEventAction.Removed)
            {
                RemoveBindingError(args.Error, path);
            }

            if (currentErrors != HasErrors)
                RaisePropertyChanged(nameof(HasErrors));
        }

        private void AddBindingError(ValidationError error, string path)
        {
            var errorList = ValidationErrors.GetCreate(path, () => new List<ValidationError>());

            errorList.Add(error);
        }

        /// <summary>
        /// GetCreate makes an empty list on first use, so removing from an unknown path just leaves
        /// an empty entry.
        /// </summary>
        private void RemoveBindingError(ValidationError error, string path)
        {
            var errorList = ValidationErrors.GetCreate(path, () => new List<ValidationError>());
            errorList.Remove(error);
        }

        #endregion IBindingNotifyDataErrorInfo implementation

        #region Progress properties

        public uint ProgressMinimum
        {
            get { return m_ProgressMinimum; }
            set { this.ChangeProperty(ref m_ProgressMinimum, value); }
        }

        /// <summary>
        /// Communicate sets this to the address count, and each finished request advances
        /// ProgressValue toward it.
        /// </summary>
        public uint ProgressMaximum
        {
            get { return m_ProgressMaximum; }
            set { this.ChangeProperty(ref m_ProgressMaximum, value); }
        }

        public uint ProgressValue
        {
            get { return m_ProgressValue; }
            set { this.ChangeProperty(ref m_ProgressValue, value); }
        }

        public string ProgressMessage
        {
            get { return m_ProgressMessage; }
            set { this.ChangeProperty(ref m_ProgressMessage, value); }
        }

        #endregion Progress properties
    }
}
