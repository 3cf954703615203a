/*
 * Holds the DALI driver's timing settings and the id of the force-write variable, with defaults of
 * a 5 s command execution timeout, a 200 ms delay before each execution poll and a 5 s Modbus
 * response timeout. Both the XML and the reader/writer persistence go through
 * LegacyXmlSerialization with a new DALIUpdateDriver instance.
 */
using System;


using RALROVO.EvaluationEngine;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.DALI
{
	public class DALIDriverParams : IDriverParameters
	{
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new DALIUpdateDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new DALIUpdateDriver(), this, writer);
		public string DefaultName => "dALIDriverParams";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		/// <summary>
		/// Caps the total polling time in WaitForDALIResponse; it is compared in milliseconds.
		/// </summary>
		public TimeSpan CommandExecutionTimeout
		{
			get { return m_CommandExecutionTimeout; }
			set { m_CommandExecutionTimeout = value; }
		}

		/// <summary>
		/// Slept before every poll of register 4, so it sets the poll rate.
		/// </summary>
		public TimeSpan DelayBeforeCommandExecutionCheck
		{
			get { return m_DelayBeforeExecutionCheck; }
			set { m_DelayBeforeExecutionCheck = value; }
		}

		/// <summary>
		/// Serves both as the wait for each ReadBlock and as the window for resending a request.
		/// </summary>
		public TimeSpan ModbusResponseTimeout
		{
			get { return m_ModbusResponseTimeout; }
			set { m_ModbusResponseTimeout = value; }
		}

		public Guid ForceWriteVariable
		{
			get { return m_ForceWriteVariable; }
			set { m_ForceWriteVariable = value; }
		}
		
		TimeSpan		m_CommandExecutionTimeout = TimeSpan.FromMilliseconds(5000);
		TimeSpan		m_DelayBeforeExecutionCheck = TimeSpan.FromMilliseconds(200);
		TimeSpan		m_ModbusResponseTimeout = TimeSpan.FromMilliseconds(5000);
		Guid			m_ForceWriteVariable = Guid.Empty;
	};
}
