/*
 * Defines the fixed list of Xcc variables. Each XccVariableItem pairs a description with a command
 * number, data offset, data type and a multi-unit response flag. VarItems holds the entries in a
 * set order.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Xcc.Editor
{
	class XccVariableItem
	{
		private string					m_CommandDescription;
		private int						m_CommandNo;
		private int						m_DataOffset;
		private DataType				m_DataType;
		private bool					m_HasMultiUnitResponse;

		
		public string CommandDescription
		{
			get { return m_CommandDescription; }
			set { m_CommandDescription = value; }
		}
		public int CommandNo
		{
			get { return m_CommandNo; }
			set { m_CommandNo = value; }
		}
		public int DataOffset
		{
			get { return m_DataOffset; }
			set { m_DataOffset = value; }
		}
		public DataType DataType
		{
			get { return m_DataType; }
			set { m_DataType = value; }
		}
		public bool HasMultiUnitResponse
		{
			get { return m_HasMultiUnitResponse; }
			set { m_HasMultiUnitResponse = value; }
		}
		public override string ToString()
		{
			// The description is the item's text form, so it is null if the item was built with a
			// null description.
			return CommandDescription;
		}
		public XccVariableItem(string commandDescription, int commandNo, int dataOffset, DataType dataType)
		{
			CommandDescription = commandDescription;
			CommandNo = commandNo;
			DataOffset = dataOffset;
			DataType = dataType;
			// The four-argument form defaults the multi-unit flag to false.
			HasMultiUnitResponse = false;
		}
		/// <summary>
		/// Chains to the four-argument constructor, then overwrites the flag it set to false.
		/// </summary>
		public XccVariableItem(string commandDescription, int commandNo, int dataOffset, DataType dataType, bool hasMultiUnitResponse) :
		this(commandDescription, commandNo, dataOffset, dataType)
		{
			HasMultiUnitResponse = hasMultiUnitResponse;
		}
	}

	class XccVariableDefinition
	{
		/// <summary>
		/// The field is public, static and not readonly, so all callers share this array and its
		/// mutable items. All eleven entries use data offset 0. Five entries set the multi-unit
		/// flag: the pump state, power and three alarms. For example, "Monitoring - Power" is
		/// command 1006, read as Int32 with the multi-unit flag set, and it is the only Int32
		/// entry.
		/// </summary>
		public static XccVariableItem[] VarItems = 
		{ 
			new XccVariableItem("Main switch",              1000, 0, DataType.SevenBits), 
			new XccVariableItem("HC - On/Off",              1100, 0, DataType.SevenBits), 
			new XccVariableItem("HC - Constant/Equiterm switch",   1112, 0, DataType.SevenBits), 
			new XccVariableItem("HC - Set Temperature",     1113, 0, DataType.SignedByte), 
			new XccVariableItem("Monitoring - Flow temp",   1002, 0, DataType.SignedByte), 
			new XccVariableItem("Monitoring - Flow temp SET", 1005, 0, DataType.SignedByte), 
			new XccVariableItem("Monitoring - Pump state",   1004, 0, DataType.SevenBits, true),
			new XccVariableItem("Monitoring - Power",        1006, 0, DataType.Int32, true), 
			new XccVariableItem("Alarm - Flow",             101, 0, DataType.SevenBits, true), 
			new XccVariableItem("Alarm - Overheating",      102, 0, DataType.SevenBits, true), 
			new XccVariableItem("Alarm - Overcooling",      103, 0, DataType.SevenBits, true)
		};
		
	}
}
