/*
 * Declares a delegate type that takes no arguments and returns nothing.
 */
namespace RALROVO.JalmeDor.RT2Com.Shared
{
    public delegate void OnWrittenToDeviceCallback();
}
