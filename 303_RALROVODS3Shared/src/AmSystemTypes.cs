/*
 * Declares entity kinds numbered from one and notification channels as bit values.
 */
namespace RALROVO.DS3.Shared
{
    public enum AmEntityType
    {
        User = 1,
        Group,
        ImplicitGroup
    }
    public enum AmNotificationChannel
    {
        None = 0x00,
        Email = 0x01,
        SMS = 0x02
    }
}
