/*
 * Picks the export-parameter class for a gadget from its TypeId string. Tpg, alarm-point and
 * alarm-status gadgets get their own classes, and the listed input, output and connection-status
 * types share the generic one with a write flag.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using System.Diagnostics;

namespace RALROVO.SharkPLC.IDE.Definitions.Task;

public class GenericDataPointExportParametersFactory : IDataPointExportParametersFactory
{
	public DataPointExportParameters CreateParameters(DpTableItem item, DpTableGadget gadget)
	{
		switch (gadget.TypeId)
		{
		case "dp_tpg":
			return new TpgDataPointExportParameters(item, gadget);
		case "dp_alarmPoint":
			return new AlarmPointDataPointExportParameters(item, gadget);
		case "dp_alarmStatus":
			return new AlarmStatusDataPointExportParameters(item, gadget);
		case "dp_digitalInput":
		case "dp_analogInput":
		case "dp_stringInput":
		case "dp_dateTimeInput":
		case "dp_timeSpanInput":
			// Input gadgets and the controller connection status are exported read-only, while the
			// output types below are writable.
			return new GenericDataPointExportParameters(item, gadget, isWrite: false);
		case "dp_digitalOutput":
		case "dp_analogOutput":
		case "dp_stringOutput":
		case "dp_dateTimeOutput":
		case "dp_timeSpanOutput":
			return new GenericDataPointExportParameters(item, gadget, isWrite: true);
		case "dp_controllerConnectionStatus":
			return new GenericDataPointExportParameters(item, gadget, isWrite: false);
		// An unknown TypeId fails the assertion in debug builds and otherwise falls back to
		// read-only generic parameters.
		default:
			Debug.Assert(condition: false, "TODO");
			return new GenericDataPointExportParameters(item, gadget, isWrite: false);
		}
	}
}
