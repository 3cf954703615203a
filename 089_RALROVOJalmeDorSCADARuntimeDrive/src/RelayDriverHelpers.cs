/*
 * Declares a delegate type that takes no arguments and returns nothing.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MTSensor
{
    public delegate void CommErrorPassingDelegate();
}
