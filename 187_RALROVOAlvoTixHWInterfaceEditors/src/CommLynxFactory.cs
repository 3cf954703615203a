/*
 * Internal helper types for the CommLynx editors: a flags set of TripleLynx tabs, the device types
 * and a text-box action delegate.
 */
using System;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.CommLynx;

namespace RALROVO.AlvoTix.HW.Interface.Editors.CommLynx
{
	#region internal classes

	/// <summary>
	/// Each tab has its own bit, so 0x01 | 0x08 shows PVVars and Production.
	/// </summary>
	[Flags]
	internal enum TripleLynxVisibleTabs
	{
		PVVars = 0x01,
		GridVars1 = 0x02,
		GridVars2 = 0x04,
		Production = 0x08,
		SystemStatus = 0x10,
		Sensors = 0x20,
		PQWrite = 0x40,
		PQWriteSetPoint = 0x80
	}

	internal enum CommLynxDeviceType
	{
		TLX,
		ULX,
		Unknown
	}

	internal delegate void ActionOnTextBox(TextBox tb, CommunicationVariable comm_var);
	#endregion
}
