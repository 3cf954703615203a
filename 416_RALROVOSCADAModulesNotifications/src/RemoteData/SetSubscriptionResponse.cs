/*
 * Empty response for the set subscription call; it serializes to "{}".
 */
namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  public class SetSubscriptionResponse
  {
  }
}
