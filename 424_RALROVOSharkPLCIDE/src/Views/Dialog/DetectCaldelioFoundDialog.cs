/*
 * Dialog logic shown after Modbus detection that lists the detected Caldelio modules and writes a
 * new address and baud rate to the one the user picks. The constructor keeps the detection result,
 * builds the offered baud rates from the channel's serial port (or from every enum value), and
 * registers one command. Picking a module pre-fills NewAddress from the module and NewBaudrate
 * from the channel's link protocol. The command then passes these values to
 * CaldelioSetModuleAddressTask and turns the outcome into Hint or ErrorMessage.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Caldelio;
using System;
using System.Collections.Generic;
using System.Linq;
using Gettext = RALROVO.Core.Gettext.GT;
using SH = RALROVO.Core.Gettext.SH;
using SscpParser = RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Result is declared as DriverCommandCommissioningResult, but the constructor always stores a
    /// DetectModbusModulesResult, and DetectedModules and the command depend on that.
    /// </summary>
    public class DetectCaldelioFoundDialog : DialogLogicBase<DriverCommandCommissioningResult>, ILocallyCommandable, ICommandable, ICanClose
    {
        private byte m_NewAddress;
        private SerialPortBaudRates m_NewBaudrate;
        private CaldelioModule m_SelectedModule;
        private string m_Hint;
        private string m_ErrorMessage;

        /// <summary>
        /// Holds a deferred LINQ query, so the baud-rate filter runs again each time a binding
        /// enumerates the list.
        /// </summary>
        private System.Collections.IEnumerable m_AvailableBaudrates;

        /// <summary>
        /// The cast to DetectModbusModulesResult fails if Result is of another type. Entries that
        /// are not CaldelioModule become null in this list.
        /// </summary>
        public IEnumerable<CaldelioModule> DetectedModules => 
            ((DetectModbusModulesResult)Result).DetectedModules.Select(x => x as CaldelioModule);

        public CaldelioModule SelectedModule
        {
            get { return m_SelectedModule; }
            set
            {
                // The new selection is stored first. The pre-fill below runs only for a non-null
                // module, so clearing the selection leaves NewAddress and NewBaudrate at their
                // last values.
                DoPropertyChange(ref m_SelectedModule, nameof(SelectedModule), value);
                if (m_SelectedModule != null)
                {
                    NewAddress = m_SelectedModule.Address;

                    // The baud rate comes from the channel's link protocol, not from the module.
                    // If the channel has no protocol, NewBaudrate keeps its previous value.
                    var protocol = ChannelProperties.LinkProtocol.Get(Result.ItemChannel);
                    if (protocol != null)
                    {
                        NewBaudrate = SerialLineLinkProtocol.BaudRateProperty.Get(protocol);
                    }
                }
            }
        }

        public byte NewAddress
        {
            get { return m_NewAddress; }
            set { DoPropertyChange(ref m_NewAddress, nameof(NewAddress), value); }
        }

        public SerialPortBaudRates NewBaudrate
        {
            get { return m_NewBaudrate; }
            set { DoPropertyChange(ref m_NewBaudrate, nameof(NewBaudrate), value); }
        }

        public System.Collections.IEnumerable AvailableBaudrates
        {
            get { return m_AvailableBaudrates; }
        }

        public string Hint
        {
            get { return m_Hint; }
            set { DoPropertyChange(ref m_Hint, nameof(Hint), value); }
        }

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value); }
        }

        public DetectCaldelioFoundDialog(DetectModbusModulesResult result)
        {
            Result = result;

            // A channel-less result gives no protocol, and a protocol of another type gives
            // serialLine null. Both cases fall through to the full enum list below.
            var protocol = result.ItemChannel != null ? ChannelProperties.LinkProtocol.Get(result.ItemChannel) : null;
            var serialLine = protocol as SerialLineLinkProtocol;

            IEnumerable<SerialPortBaudRates> baudrates = null;
            if (serialLine != null)
            {
                // The supported rates depend on the COM port configured on the channel's serial
                // line.
                baudrates = SerialPortHelpers.GetSupportedBaudRates(result.ItemChannel, SerialLineLinkProtocol.ComPortProperty.Get(serialLine));
            }
            // Fallback used when there is no serial line or the helper returns null: every
            // SerialPortBaudRates value is offered.
            if (baudrates == null)
            {
                baudrates = System.Enum.GetValues(typeof(SerialPortBaudRates)).OfType<object>().Select(x => (SerialPortBaudRates)x);
            }
            // Rates for which ConvertBaudRateToIndex returns 0 are dropped, so the user can only
            // pick rates the set-address task maps to a non-zero index.
            m_AvailableBaudrates = baudrates.Where(x =>
                CaldelioSetModuleAddressTask.ConvertBaudRateToIndex(x) != 0);

            // The single command can execute only while a module is selected, through the
            // predicate below.
            CommandList.AddRange(new[]
            {
                new RoutedCommandModel<object>(ModbusCommands.SetModuleAddressBaudRate,
                    async x =>
                    {
                        // The task receives the values of SelectedModule, NewAddress and
                        // NewBaudrate at the moment the command runs, and it runs under the
                        // command context's current token.
                        var executed = await CaldelioSetModuleAddressTask.Bundle.InvokeAsync(CommandContext.CurrentToken,
                            Result.ItemChannel, SelectedModule, NewAddress, NewBaudrate);
                        // Only Succeeded and Failed are handled. Any other outcome leaves Hint and
                        // ErrorMessage as they were.
                        switch (executed.TaskBundle.OperationResult)
                        {
                            case TaskOperationResult.Succeeded:
                                Hint = Gettext._("Set address and baudrate successful. New address takes effect after module restart !");
                                ErrorMessage = null;
                                break;
                            case TaskOperationResult.Failed:
                                Hint = null; // simple reset messages
                                // Known SSCP error codes get a fixed text. Any other code falls to
                                // the default, which shows the code's enum name.
                                switch (executed.TaskBundle.Result)
                                {
                                    case SscpParser.ErrorCodes.NoResponse:
                                        ErrorMessage = Gettext._("Failed to connect to PLC. Probably incorrect IP settings.");
                                        break;
                                    case SscpParser.ErrorCodes.NotRegistered:
                                        ErrorMessage = Gettext._("PLC is not registered on Proxy server.");
                                        break;
                                    case SscpParser.ErrorCodes.NotCommissioningMode:
                                        ErrorMessage = Gettext._("PLC must be in Commissioning mode");
                                        break;
                                    case SscpParser.ErrorCodes.UnknownChannel:
                                        ErrorMessage = Gettext._("Selected channel does not exist in the PLC");
                                        break;
                                    case SscpParser.ErrorCodes.UnknownDriverCommand:
                                        ErrorMessage = Gettext._("Selected command not available for selected PLC");
                                        break;
                                    default:
                                        ErrorMessage = SH.Format(Gettext._("Unknown error occurred ({0})."), executed.TaskBundle.Result.ToString());
                                        break;
                                }
                                break;
                        }
                    },
                    x => SelectedModule != null
                ),
            });

            // Initial prompt, replaced once the command succeeds or fails.
            Hint = Gettext._("To change address or baudrate select module");

            UpdateResult();
        }

        /// <summary>
        /// Sets HasResult to true with no checks, so the dialog offers a result whether or not the
        /// command was ever run.
        /// </summary>
        void UpdateResult()
        {
            HasResult = true;
        }
        /// <summary>
        /// Returns false in every case.
        /// </summary>
        public bool CanClose
        {
            get
            {
                return false;
            }
        }
    }
}
