/*
 * Ways a PLC can be found: UDP broadcast, deploy parameters, serial, manual entry or TCP.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public enum PlcProbingMethod
    {
        UdpBroadcast,
        DeployParams,
        Serial,
        Manual,
        Tcp
    }
}
