/*
 * Groups constant strings for the raw API: the two credential tag names, plus the HTTP route
 * segments for the base path, ping, data reads and data saves.
 */
namespace RALROVO.Db.Server.Shared.RawApi.Client;

public static class RawApiConstants
{
    // security tags
    public const string Tag_UserName = "Name";
    public const string Tag_Password = "Password";

    // Http(s) service route
    public const string Route_Api = "api-db/raw";
    public const string Route_Ping = "ping";
    public const string Route_GetData = "get/data";
    public const string Route_SaveData = "save/data";
}
