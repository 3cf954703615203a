/*
 * Parameter set for a controller configuration, identified by a type id. The parameterless
 * constructor uses "config.param.Shark", and the other constructor takes the id from the
 * controller's ConfigurationType.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public sealed class ControllerConfigurationParameters : ItemParameters
	{
		public ControllerConfigurationParameters() : base("config.param.Shark") { }
		public ControllerConfigurationParameters(string typeid) : base(typeid) { }
	}
}
