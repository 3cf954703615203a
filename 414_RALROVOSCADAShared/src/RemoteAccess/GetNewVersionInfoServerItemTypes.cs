/*
 * Kinds of server item, numbered 0 to 3 and written in lowercase.
 */
namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public enum GetNewVersionInfoServerItemTypes
    {
        projects = 0, projectData, charts, chartData
    }
}
