using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DataPoints;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
	/// <summary>
	/// Description of TPG input/output core.
	/// </summary>
	public class TPGInputOutputDescription : DPCoreDescription
	{
		/// <summary>
		/// Constructor of description of TPG input/output core.
		/// </summary>
		public TPGInputOutputDescription()
			: base("TPG input/output") { }

		/// <summary>
		/// Creates new instance of TPG input/output data point core.
		/// </summary>
		/// <param name="creationParameters">Parameters needed for core creation, this allows to use 2-step creation (first reflection, than parameters).</param>
		/// <returns>New instance of data point core.</returns>
		public override DPCore CreateInstance(params object[] creationParameters)
		{
			// The first creation parameter is expected to be the parent data point; any other type
			// arrives as null, and an empty array throws.
			return new TPGInputOutput(creationParameters[0] as DataPoint);
		}
	}
}
