/*
 * Four levels numbered 0 to 3; None is zero and therefore the default.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha;

public enum Security
{
    None,
    MasterSlave,
    SlaveMaster,
    Full
}
