/*
 * Two connection states a channel can report to an inspector.
 */
namespace RALROVO.JalmeDor.RT2Com.Shared;

public enum ChannelStatusForInspector
{
    Connected,
    Disconnected
}
