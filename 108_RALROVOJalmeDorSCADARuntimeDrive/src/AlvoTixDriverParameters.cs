/*
 * Holds the driver's tuning values: GUIDs per polling group, where the default 0 means one single
 * group, and the sleep in milliseconds before each applied value, defaulting to 100.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix
{
	public partial class AlvoTixDriverParameters : RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters
	{
		int m_variable_count;
		int m_pause;

		public int VariableCount
		{
			set
			{
				m_variable_count = value;
			}

			get
			{
				return m_variable_count;
			}
		}

		public int Pause
		{
			set
			{
				m_pause = value;
			}

			get
			{
				return m_pause;
			}
		}

		public AlvoTixDriverParameters()
		{
			m_variable_count = 0;
			m_pause = 100;
		}
	}
}
