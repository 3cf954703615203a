/*
 * Turns port monitor entries from a Modbus channel into display text. CreateContext picks a serial
 * or TCP parser context from the channel's link protocol, and every ProcessEntry call then gets
 * that context. Each entry goes first to a Modbus-specific handler that matches its tag and the
 * link protocol, and only when there is none does it go to a generic handler registered under the
 * Modbus protocol key. Non-empty results get an optional timestamp prefix and are passed to the
 * callback. The same context is returned so the caller can pass it to the next entry, which keeps
 * request and fragment state across entries.
 */
using System;
using System.Diagnostics;
using System.ComponentModel.Composition;

using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Modbus;
using RALROVO.SharkPLC.IDE.Definitions.PortMonitor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ChannelProperties;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
    /// <summary>
    /// Implements a single port monitor parser used for raw data processing and parsing using Modbus protocol format.
    /// </summary>
    [Export(typeof(IPortMonitorParser))]
    internal sealed class PortMonitorModbusParser : IPortMonitorParser
    {
        public SolutionModel.Protocol AssignedProtocol => ModbusProtocol.Key;

        public IPortMonitorParserContext ProcessEntry(PortMonitorEntry entry, IPortMonitorParserContext context, Action<string> onProcessed)
        {
            if (!(context is ModbusParserContext modbusContext))
            {
                throw new ArgumentNullException("Parser must be provided with context");
            }

            (bool processed, string parsedEntry) = (false, string.Empty);

            // Try to use 'modbus' specific tag handler
            var modbusTagHandler = PortMonitorModbusHandlers.Current.GetHandler(entry.Tag, modbusContext.LinkProtocol);
            // When a Modbus-specific handler exists, the generic handler is never tried, even if
            // the specific one returns false or empty text. A held-back serial fragment, for
            // example, prints nothing.
            if (modbusTagHandler != null)
            {
                // A handler must both return true and give non-empty text. True with an empty
                // string still prints nothing.
                if (modbusTagHandler.ProcessEntry(entry, modbusContext, out parsedEntry) && !string.IsNullOrEmpty(parsedEntry))
                {
                    (processed, parsedEntry) = (true, AddTimestampIfPresent(entry, modbusTagHandler, parsedEntry));
                }
            }
            else
            {
                // Else try to use generic tag handler
                var tagHandler = PortMonitorHandlers.Current.GetHandler(ModbusProtocol.Key, entry.Tag);
                if (tagHandler != null && tagHandler.ProcessTag(entry, out parsedEntry) && !string.IsNullOrEmpty(parsedEntry))
                {
                    (processed, parsedEntry) = (true, AddTimestampIfPresent(entry, tagHandler, parsedEntry));
                }
            }

            // onProcessed is called at most once per entry, and only on success.
            if (processed)
            {
                onProcessed(parsedEntry);
            }

            // This is the instance that was passed in, so any state the handlers stored in it
            // carries over to the next call.
            return modbusContext;
        }

        private string AddTimestampIfPresent(PortMonitorEntry entry, PortMonitorTagHandler tagHandler, string result)
        {
            // The prefix is added only for handlers that declare their entries carry a time.
            if (tagHandler.TimeStatus == PortMonitorTagTime.Present)
            {
                // Valid times are converted to local time and printed as day.month.year with four
                // fractional-second digits. Times earlier than MinimumValidTimestamp are shown as
                // the translated "Timestamp invalid" text instead.
                var timestampString = entry.Time >= PortMonitorTagHandler.MinimumValidTimestamp ? entry.Time.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss.ffff") : GT._("Timestamp invalid");
                result = timestampString + " " + result;
            }

            return result;
        }

        [Conditional("DEBUG")]
        private void RegisterEncounteredTag(KnowPMTags tag, PortMonitorTagHandler handler = null)
        {
        }

        public IPortMonitorParserContext CreateContext(RALROVO.ApplicationModel.Infrastructure.Document.Item channel)
        {
            var linkProtocol = LinkProtocol.Get(channel);
            // The context type follows the runtime type of the link protocol. Any other protocol,
            // or null (whose name prints empty), throws.
            switch (linkProtocol)
            {
                case SerialLineLinkProtocol _:
                    return new ModbusSerialParserContext(channel);
                case TcpLinkProtocol _:
                    return new ModbusTcpParserContext(channel);
                default:
                    throw new ArgumentException($"Unsupported link protocol: `{linkProtocol?.Name}`");
            }
        }
    }
}
