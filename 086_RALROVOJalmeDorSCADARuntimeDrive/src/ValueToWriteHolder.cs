/*
 * Carries an encoded write value and its size for the telegram builders.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
	public class ValueToWriteHolder
	{
		public int DataSize;
		public Byte[] Buffer = new byte[384];
	}
}
