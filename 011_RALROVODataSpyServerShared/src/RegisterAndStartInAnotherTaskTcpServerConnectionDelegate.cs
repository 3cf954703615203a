/*
 * Delegate that takes a CreateConnectionRequest and returns a bool result.
 */
namespace RALROVO.DataSpy.Server.Shared
{
    public delegate bool RegisterAndStartInAnotherTaskTcpServerConnectionDelegate(CreateConnectionRequest request);
}
