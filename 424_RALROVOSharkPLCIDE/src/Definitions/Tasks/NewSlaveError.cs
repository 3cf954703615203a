/*
 * Results of adding a slave: NoError is 0, and each failure reason is numbered 1 to 6 in
 * declaration order.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public enum NewSlaveError: int
    {
        NoError = 0,
        WrongSlaveType,
        TooManySlaves,
        ImpossibleArrangeSlavesData,
        WrongBaudrate,
        WrongFixedAddress,
        AddressConflict
    }
}
