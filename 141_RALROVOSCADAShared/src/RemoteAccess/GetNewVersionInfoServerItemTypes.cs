/*
 * Four lowercase item kinds: projects, projectData, charts and chartData.
 */
namespace RALROVO.SCADA.Shared.RemoteAccess
{
	public enum GetNewVersionInfoServerItemTypes
	{
		projects,
		projectData,
		charts,
		chartData
	}
}
