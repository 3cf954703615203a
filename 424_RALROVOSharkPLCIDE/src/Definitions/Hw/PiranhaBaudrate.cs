/*
 * Piranha bus speeds, with explicit codes 0, 5 and 10.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public enum PiranhaBaudrate
    {
        Speed_10MHz = 00,
        Speed_5Mhz = 05,
        Speed_Low = 10
    }
}
