/*
 * Contract through which the driver reads and writes one item, plus the two helpers that decode
 * reply bytes into analog or bit values.
 */
using System.IO.Ports;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Buderus
{
	public interface IControlsCommunication
	{
		bool DoUpdate(UpdaterItem itemToUpdate);
		bool DoWrite(UpdaterItem itemToUpdate);
		void UpdateAnalogValue(UpdaterItem item, byte[] buffer, int length, int offset);
		void UpdateDigitalValue(UpdaterItem item, byte mask, byte[] buffer, int offset);
	
	}
}
