/*
 * Plain option holder whose defaults are Verbose verbosity, Hex2 output format and Raw decoding.
 * Its setters only store the new value and raise no change notification.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.PortMonitor
{
	public class PortMonitorOptions
	{
		/// <summary>
		/// Starts at Verbose, the highest of the verbosity levels.
		/// </summary>
		PortMonitorVerbosityLevel m_VerbosityLevel = PortMonitorVerbosityLevel.Verbose;
		public PortMonitorVerbosityLevel VerbosityLevel
		{
			get { return m_VerbosityLevel; }
			set { m_VerbosityLevel = value; }
		}
		ControllerStateModel.PortMonitorOutputFormat m_OutputFormat = ControllerStateModel.PortMonitorOutputFormat.Hex2;
		public ControllerStateModel.PortMonitorOutputFormat OutputFormat
		{
			get { return m_OutputFormat; }
			set { m_OutputFormat = value; }
		}
		PortMonitorDecodeLevel m_Decode = PortMonitorDecodeLevel.Raw;
		public PortMonitorDecodeLevel Decode
		{
			get { return m_Decode; }
			set { m_Decode = value; }
		}
	}
}
