/*
 * Declares a delegate type for methods that take no arguments and return nothing.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Diehl
{
    public delegate void CommErrorPassingDelegate();
}
