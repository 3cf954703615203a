/*
 * Network service parameters with an empty type id, constructed without arguments.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public sealed class ServiceParameters : NetworkServiceParameters
	{
		public ServiceParameters() : base(string.Empty)
		{
		}
	}
}
