using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DataPoints;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
	/// <summary>
	/// Description of data point core.
	/// </summary>
	public class Rt2AlarmPointDescription : DPCoreDescription
	{
		/// <summary>
		/// Constructor of description of data point core.
		/// </summary>
		public Rt2AlarmPointDescription()
			: base("Rt2 AlarmPoint") { }

		/// <summary>
		/// Creates new instance of Rt2 alarm point data point core.
		/// </summary>
		/// <param name="creationParameters">Parameters needed for core creation, this allows to use 2-step creation (first reflection, than parameters).</param>
		/// <returns>New instance of data point core.</returns>
		public override DPCore CreateInstance(params object[] creationParameters)
		{
			// The first creation parameter is expected to be the parent data point; any other type
			// arrives as null, and an empty array throws.
			return new Rt2AlarmPoint(creationParameters[0] as DataPoint);
		}
	}
}
