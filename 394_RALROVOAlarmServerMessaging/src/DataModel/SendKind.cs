/*
 * Enumerates five send kinds, from Mail to TelrirelWs.
 */
namespace RALROVO.AlarmServer.Messaging.DataModel
{
  public enum SendKind
  {
    Mail,
    Sms,
    Skype,
    Twitter,
    TelrirelWs
  }
}
