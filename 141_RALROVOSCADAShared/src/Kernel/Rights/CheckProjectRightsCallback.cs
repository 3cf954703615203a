using RALROVO.Core.Access.Control;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.Kernel.Rights
{
	/// <summary>
	/// Represents the type of funtion for rechecking project rights, ant to return client those project that are permitted to.
	/// <br />
	/// CC does not know the <see cref="Project"/> object, but has the rights of <see cref="GenericObject"/>, to address the <see cref="Project"/> CC uses this construction.
	/// </summary>
	/// <param name="project">Project in question</param>
	/// <param name="projectRightsTable">The net effecive rights the caller has</param>
	public delegate bool CheckProjectRightsCallback(Project project, GenericEffectiveRightsTable projectRightsTable);
}
