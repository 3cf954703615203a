/*
 * Lists three ways something can be consistent: current hour, next hour, or not.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elcor94
{
    public enum ConsistencyKind
    {
        CurrentHour,
        NextHour,
        NotConsistent
    }
}
