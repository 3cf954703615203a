using System;
using System.ComponentModel.Composition;
using System.Linq;

using globals = RALROVO.ApplicationModel.Infrastructure.GlobalContext;
namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
    /// <summary>
    /// Provides access to the registered Modbus port monitor tag handlers.
    /// </summary>
    internal sealed class PortMonitorModbusHandlers
    {
        /// <summary>
        /// Shared instance used by the parser; it is built once when the class is first used, which
        /// is also when MEF composition runs.
        /// </summary>
        public static PortMonitorModbusHandlers Current => m_Current;
        private static readonly PortMonitorModbusHandlers m_Current = new PortMonitorModbusHandlers();

        public PortMonitorModbusHandlers()
        {
            // Fills m_TagHandlers from the global MEF container; handlers are only discovered if
            // they carry an Export of PortMonitorModbusTagHandler.
            globals.Container.ComposeParts(this);
        }

        public PortMonitorModbusTagHandler GetHandler(int tag, SolutionModel.Protocol transportLayerProtocol)
        {
            // The first handler whose tag matches and whose protocol is either this link protocol
            // or null is returned, so a protocol-neutral handler can win over a protocol-specific
            // one depending on import order. The handler list is read from Current, not from this
            // instance.
            var result = Current.Handlers.FirstOrDefault(x =>
                x.Value.Tag == tag &&
                (x.Value.AssignedProtocol == transportLayerProtocol || x.Value.AssignedProtocol == null));
            // Null when no handler matches; the parser then falls back to the generic handlers.
            return result?.Value;
        }

        [ImportMany]
        private Lazy<PortMonitorModbusTagHandler>[] m_TagHandlers;
        public Lazy<PortMonitorModbusTagHandler>[] Handlers => m_TagHandlers;
    }

    /// <summary>
    /// Defines a port tag handler to process a modbus port monitor entries and then returns the parsed result.
    /// </summary>
    internal abstract class PortMonitorModbusTagHandler : PortMonitor.PortMonitorTagHandler
    {
        public PortMonitorModbusTagHandler(int tag, SolutionModel.Protocol transportProtocol = null)
            : base(tag, transportProtocol)
        {
        }

        /// <summary>
        /// Handles a port monitor entry and updates the Modbus remote server data provider.
        /// </summary>
        /// <param name="entry">The port monitor entry to be processed.</param>
        /// <param name="context">The parser context to be used for correct frame parsing.</param>
        /// <param name="processed">The port monitor entry processing results.</param>
        /// <returns>True if the port monitor entry is successfully handled by a given port tag handler, otherwise False.</returns>
        public abstract bool ProcessEntry(PortMonitorEntry entry, ModbusParserContext context, out string processed);
    }
}
