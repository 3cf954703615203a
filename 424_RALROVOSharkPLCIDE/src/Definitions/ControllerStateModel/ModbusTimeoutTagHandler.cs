using System.ComponentModel.Composition;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
    /// <summary>
    /// Handles information about Modbus link operation timeout.
    /// </summary>
    [Export(typeof(PortMonitorModbusTagHandler))]
    internal sealed class ModbusTimeoutTagHandler : PortMonitorModbusTagHandler
    {
        /// <summary>
        /// A null transport protocol makes this handler match both serial and TCP channels.
        /// </summary>
        public ModbusTimeoutTagHandler() : base((int)KnowPMTags.Timeout)
        {
        }

        /// <summary>
        /// Process the Modbus timeout tag entry
        /// </summary>
        /// <param name="entry">An instance of <see cref="PortMonitorEntry"/></param>
        /// <param name="context">A custom <see cref="ModbusParserContext"/>instance.</param>
        /// <param name="processed">Result of processing.</param>
        /// <returns>True if processed, otherwise False</returns>
        public override bool ProcessEntry(PortMonitorEntry entry, ModbusParserContext context, out string processed)
        {
            processed = string.Empty;
            // The processed value assigned above is overwritten here, and the ProcessTag result is
            // ignored. The return value depends only on the context type, so a non-matching tag
            // still returns true with an empty string.
            ProcessTag(entry, out processed);

            // A context of any type other than serial or TCP yields false, even though the text
            // was produced.
            switch (context)
            {
                case ModbusSerialParserContext serialContext:
                    return true;

                case ModbusTcpParserContext tcpContext:
                    // nothing special to do for ModbusTCP at the moment
                    return true;

                default:
                    // Unknown context types are reported as unhandled.
                    return false;
            }
        }

        public override bool ProcessTag(PortMonitorEntry entry, out string processed)
        {
            // It stays empty when the tag does not match, which lets callers drop the entry.
            processed = "";

            if (entry.Tag == Tag)
            {
                processed += GT._("Timeout");
                return true;
            }

            return false;
        }
    }
}
