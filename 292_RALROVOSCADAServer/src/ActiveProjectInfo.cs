namespace RALROVO.SCADA.Server
{
    internal class ActiveProjectInfo
    {
    }
}
