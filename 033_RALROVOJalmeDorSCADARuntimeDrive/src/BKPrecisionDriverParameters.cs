/*
 * Holds the driver-wide receive timeout, pause between requests and device address. The
 * constructor sets them to 5000, 250 and 0. The setters store any value unchecked, so the caller
 * must enforce any range.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BKPrecision
{
	public class BKPrecisionDriverParameters : IDriverParameters
	{
		private int m_ReceiveTimeout;
		public int ReceiveTimeout
		{
			get { return m_ReceiveTimeout; }
			set { m_ReceiveTimeout = value; }
		}
		
		private int m_PauseBetweenRequests;
		public int PauseBetweenRequests
		{
			get { return m_PauseBetweenRequests; }
			set { m_PauseBetweenRequests = value; }
		}

		private int m_DeviceAddress;
		public int DeviceAddress
		{
			get { return m_DeviceAddress; }
			set { m_DeviceAddress = value; }
		}
		
		public BKPrecisionDriverParameters ()
		{
			m_ReceiveTimeout = 5000;
			m_PauseBetweenRequests = 250;
			m_DeviceAddress = 0;
		}
	}
};
