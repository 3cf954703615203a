/*
 * Lists import table columns. Their implicit values run from 0 for Name to 8 for Addition, in
 * declared order.
 */
using System;
using System.Windows.Automation;
using RALROVO.SharkPLC.IDE.Definitions.Resources;
using System.ComponentModel.Composition;
using System.IO.Ports;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks.Zalrator
{
	enum ImportDeviceColumn
	{
		Name,
		WID,
		Type,
		StationNumber,
		Note,
		Writable,
		Explode,
		Multiply,
		Addition,
	}
}
