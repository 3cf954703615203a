using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DataPoints;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
	/// <summary>
	/// Description of AlvoTixAlarm core.
	/// </summary>
	public class AlvoTixAlarmDescription : DPCoreDescription
	{
		/// <summary>
		/// Constructor of description of AlvoTixAlarm core.
		/// </summary>
		public AlvoTixAlarmDescription()
			: base("AlvoTix Alarm") { }

		/// <summary>
		/// Creates new instance of AlvoTixAlarm.
		/// </summary>
		/// <param name="creationParameters">Parameters needed for core creation, this allows to use 2-step creation (first reflection, than parameters).</param>
		/// <returns>New instance of data point core.</returns>
		public override DPCore CreateInstance(params object[] creationParameters)
		{
			// The first creation parameter is expected to be the parent data point; any other type
			// arrives as null, and an empty array throws.
			return new AlvoTixAlarm(creationParameters[0] as DataPoint);
		}
	}
}
