namespace RALROVO.SCADA.Server.Data
{
    internal class ActiveProjects
    {
    }
}
