using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elink
{
	/// <summary>
	/// Has no settings; it exists to satisfy IDriverParameters.
	/// </summary>
	public class ElinkDriverParameters : IDriverParameters
	{
		public ElinkDriverParameters()
		{

		}

		public ElinkDriverParameters(ElinkDriverParameters landisParams)
		{

		}

	}
}
