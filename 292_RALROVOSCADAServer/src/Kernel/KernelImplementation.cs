namespace RALROVO.SCADA.Server.Kernel
{
    public partial class KernelImplementation
    {
    }
}
