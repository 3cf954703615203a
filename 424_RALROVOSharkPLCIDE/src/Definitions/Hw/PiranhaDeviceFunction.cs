/*
 * Piranha device role: input/output (0) or gateway (implicitly 1).
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public enum PiranhaDeviceFunction
    {
        InputOutput = 0,
        Gateway
    }
}
