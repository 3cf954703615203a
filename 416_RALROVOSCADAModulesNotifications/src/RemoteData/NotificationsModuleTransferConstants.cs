/*
 * Holds the route strings of the notifications API and three derived forms of each: a segment
 * array without the leading "api", a string starting at the first slash, and the full route with a
 * JSON format query. The const routes are split into backEndAccess and frontEndAccess groups and
 * into v2 and v3 sets. The static readonly fields compute the derived forms once, when the class
 * is first used, through three private helpers. A route added here needs its derived fields added
 * by hand, since nothing links them automatically.
 */
using System;
using System.Linq;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  public static class NotificationsModuleTransferConstants
  {
    /// <summary>
    /// A compile-time XML namespace string for the notifications data; as a const it is copied into
    /// every assembly that uses it.
    /// </summary>
    public const string NotificationsXmlNamespace = "http://dev.vendor.example/scada/notifications";

    /// <summary>
    /// Routes under backEndAccess, used with the credential-carrying
    /// NotificationsRequestBase_BackEnd requests in RequestBase.cs.
    /// </summary>
    public const string V2NotificationsGetResolveProjectPathsToAlarmDps_FullApiRoute = "api/v2/notifications/backEndAccess/get/resolveProjectPathsToAlarmDps";
    public const string V2NotificationsGetAlarms_FullApiRoute = "api/v2/notifications/backEndAccess/get/alarms";
    public const string V2NotificationsSetRequestToChangeAlarmState_FullApiRoute = "api/v2/notifications/backEndAccess/set/requestToChangeAlarmState";

    /// <summary>
    /// Routes under frontEndAccess for the v2 subscription, history, device and project info calls.
    /// </summary>
    public const string V2NotificationsGetSubscription_FullApiRoute = "api/v2/notifications/frontEndAccess/get/subscription";
    public const string V2NotificationsSetSubscription_FullApiRoute = "api/v2/notifications/frontEndAccess/set/subscription";
    public const string V2NotificationsGetAlarmHistory_FullApiRoute = "api/v2/notifications/frontEndAccess/get/alarmHistory";
    public const string V2NotificationsSetAlarmsToHistory_FullApiRoute = "api/v2/notifications/frontEndAccess/set/uploadAlarmsToHistory";

    public const string V2NotificationsSetDevice_FullApiRoute = "api/v2/notifications/frontEndAccess/set/device";

    public const string V2NotificationsGetProjectBaseInfoWithAlarmsDps_FullApiRoute = "api/v2/notifications/frontEndAccess/get/projectBaseInfoWithAlarmsDps";


    /// <summary>
    /// The v3 set adds device removal and has no back-end or project info routes; only these five
    /// have v3 derived fields below.
    /// </summary>
    public const string V3NotificationsSetDevice_FullApiRoute = "api/v3/notifications/frontEndAccess/set/device";
    public const string V3NotificationsRemoveDevice_FullApiRoute = "api/v3/notifications/frontEndAccess/remove/device";
    public const string V3NotificationsGetSubscription_FullApiRoute = "api/v3/notifications/frontEndAccess/get/subscription";
    public const string V3NotificationsSetSubscription_FullApiRoute = "api/v3/notifications/frontEndAccess/set/subscription";
    public const string V3NotificationsGetAlarmHistory_FullApiRoute = "api/v3/notifications/frontEndAccess/get/alarmHistory";


    /// <summary>
    /// Splits on '/' and drops the first segment. Example:
    /// "api/v3/notifications/frontEndAccess/get/subscription" becomes ["v3", "notifications",
    /// "frontEndAccess", "get", "subscription"].
    /// </summary>
    static string[] GetPathWithouApiPrefix(string fullPath)
    {
      return fullPath.Split('/').Skip(1).ToArray();
    }

    /// <summary>
    /// Keeps everything from the first '/' on, so the result starts with a slash:
    /// "api/v2/notifications/backEndAccess/get/alarms" becomes
    /// "/v2/notifications/backEndAccess/get/alarms". A route with no '/' would make IndexOf return
    /// -1 and Substring throw; every route here has one.
    /// </summary>
    static string GetPathWithouApiPrefixAsStr(string fullPath)
    {
      return fullPath.Substring(fullPath.IndexOf('/'));
    }

    /// <summary>
    /// Appends the query string, so "api/v3/notifications/frontEndAccess/get/alarmHistory" becomes
    /// "api/v3/notifications/frontEndAccess/get/alarmHistory?format=json".
    /// </summary>
    static string GetFullApiRoute_JsonParam(string fullPath)
    {
      return fullPath + "?format=json";
    }


    /// <summary>
    /// These initializers read const fields, which are fixed at compile time, so their textual
    /// order does not matter. An exception in any helper here would surface as a
    /// TypeInitializationException on first use of the class.
    /// </summary>
    public static readonly string[] V2NotificationsGetResolveProjectPathsToAlarmDps = GetPathWithouApiPrefix(V2NotificationsGetResolveProjectPathsToAlarmDps_FullApiRoute);
    public static readonly string[] V2NotificationsGetAlarms = GetPathWithouApiPrefix(V2NotificationsGetAlarms_FullApiRoute);
    public static readonly string[] V2NotificationsSetRequestToChangeAlarmState = GetPathWithouApiPrefix(V2NotificationsSetRequestToChangeAlarmState_FullApiRoute);

    public static readonly string[] V2NotificationsGetSubscription = GetPathWithouApiPrefix(V2NotificationsGetSubscription_FullApiRoute);
    public static readonly string[] V2NotificationsSetSubscription = GetPathWithouApiPrefix(V2NotificationsSetSubscription_FullApiRoute);
    public static readonly string[] V2NotificationsGetAlarmHistory = GetPathWithouApiPrefix(V2NotificationsGetAlarmHistory_FullApiRoute);
    public static readonly string[] V2NotificationsSetAlarmsToHistory = GetPathWithouApiPrefix(V2NotificationsSetAlarmsToHistory_FullApiRoute);

    public static readonly string[] V2NotificationsSetDevice = GetPathWithouApiPrefix(V2NotificationsSetDevice_FullApiRoute);

    public static readonly string[] V2NotificationsGetProjectBaseInfoWithAlarmsDps = GetPathWithouApiPrefix(V2NotificationsGetProjectBaseInfoWithAlarmsDps_FullApiRoute);


    /// <summary>
    /// String forms without the "api" prefix; unlike the arrays above, they keep the leading slash.
    /// </summary>
    public static readonly string V2NotificationsGetResolveProjectPathsToAlarmDps_WithoutApiPrefix = GetPathWithouApiPrefixAsStr(V2NotificationsGetResolveProjectPathsToAlarmDps_FullApiRoute);
    public static readonly string V2NotificationsGetAlarms_WithoutApiPrefix = GetPathWithouApiPrefixAsStr(V2NotificationsGetAlarms_FullApiRoute);
    public static readonly string V2NotificationsSetRequestToChangeAlarmState_WithoutApiPrefix = GetPathWithouApiPrefixAsStr(V2NotificationsSetRequestToChangeAlarmState_FullApiRoute);

    public static readonly string V2NotificationsGetSubscription_WithoutApiPrefix = GetPathWithouApiPrefixAsStr(V2NotificationsGetSubscription_FullApiRoute);
    public static readonly string V2NotificationsSetSubscription_WithoutApiPrefix = GetPathWithouApiPrefixAsStr(V2NotificationsSetSubscription_FullApiRoute);
    public static readonly string V2NotificationsGetAlarmHistory_WithoutApiPrefix = GetPathWithouApiPrefixAsStr(V2NotificationsGetAlarmHistory_FullApiRoute);
    public static readonly string V2NotificationsSetAlarmsToHistory_WithoutApiPrefix = GetPathWithouApiPrefixAsStr(V2NotificationsSetAlarmsToHistory_FullApiRoute);

    public static readonly string V2NotificationsSetDevice_WithoutApiPrefix = GetPathWithouApiPrefixAsStr(V2NotificationsSetDevice_FullApiRoute);

    public static readonly string V2NotificationsGetProjectBaseInfoWithAlarmsDps_WithoutApiPrefix = GetPathWithouApiPrefixAsStr(V2NotificationsGetProjectBaseInfoWithAlarmsDps_FullApiRoute);


    /// <summary>
    /// Full routes with "?format=json" appended, for callers that need the JSON format stated in
    /// the URL.
    /// </summary>
    public static readonly string V2NotificationsGetResolveProjectPathsToAlarmDps_FullApiRoute_JsonParam = GetFullApiRoute_JsonParam(V2NotificationsGetResolveProjectPathsToAlarmDps_FullApiRoute);
    public static readonly string V2NotificationsGetAlarms_FullApiRoute_JsonParam = GetFullApiRoute_JsonParam(V2NotificationsGetAlarms_FullApiRoute);
    public static readonly string V2NotificationsSetRequestToChangeAlarmState_FullApiRoute_JsonParam = GetFullApiRoute_JsonParam(V2NotificationsSetRequestToChangeAlarmState_FullApiRoute);

    public static readonly string V2NotificationsGetSubscription_FullApiRoute_JsonParam = GetFullApiRoute_JsonParam(V2NotificationsGetSubscription_FullApiRoute);
    public static readonly string V2NotificationsSetSubscription_FullApiRoute_JsonParam = GetFullApiRoute_JsonParam(V2NotificationsSetSubscription_FullApiRoute);
    public static readonly string V2NotificationsGetAlarmHistory_FullApiRoute_JsonParam = GetFullApiRoute_JsonParam(V2NotificationsGetAlarmHistory_FullApiRoute);
    public static readonly string V2NotificationsSetAlarmsToHistory_FullApiRoute_JsonParam = GetFullApiRoute_JsonParam(V2NotificationsSetAlarmsToHistory_FullApiRoute);

    public static readonly string V2NotificationsSetDevice_FullApiRoute_JsonParam = GetFullApiRoute_JsonParam(V2NotificationsSetDevice_FullApiRoute);

    public static readonly string V2NotificationsGetProjectBaseInfoWithAlarmsDps_FullApiRoute_JsonParam = GetFullApiRoute_JsonParam(V2NotificationsGetProjectBaseInfoWithAlarmsDps_FullApiRoute);




    /// <summary>
    /// v3 segment arrays, built the same way as the v2 ones.
    /// </summary>
    public static readonly string[] V3NotificationsSetDevice = GetPathWithouApiPrefix(V3NotificationsSetDevice_FullApiRoute);
    public static readonly string[] V3NotificationsRemoveDevice = GetPathWithouApiPrefix(V3NotificationsRemoveDevice_FullApiRoute);
    public static readonly string[] V3NotificationsGetSubscription = GetPathWithouApiPrefix(V3NotificationsGetSubscription_FullApiRoute);
    public static readonly string[] V3NotificationsSetSubscription = GetPathWithouApiPrefix(V3NotificationsSetSubscription_FullApiRoute);
    public static readonly string[] V3NotificationsGetAlarmHistory = GetPathWithouApiPrefix(V3NotificationsGetAlarmHistory_FullApiRoute);

    /// <summary>
    /// v3 prefix-less strings, each starting with "/v3/".
    /// </summary>
    public static readonly string V3NotificationsSetDevice_WithoutApiPrefix = GetPathWithouApiPrefixAsStr(V3NotificationsSetDevice_FullApiRoute);
    public static readonly string V3NotificationsRemoveDevice_WithoutApiPrefix = GetPathWithouApiPrefixAsStr(V3NotificationsRemoveDevice_FullApiRoute);
    public static readonly string V3NotificationsGetSubscription_WithoutApiPrefix = GetPathWithouApiPrefixAsStr(V3NotificationsGetSubscription_FullApiRoute);
    public static readonly string V3NotificationsSetSubscription_WithoutApiPrefix = GetPathWithouApiPrefixAsStr(V3NotificationsSetSubscription_FullApiRoute);
    public static readonly string V3NotificationsGetAlarmHistory_WithoutApiPrefix = GetPathWithouApiPrefixAsStr(V3NotificationsGetAlarmHistory_FullApiRoute);

    /// <summary>
    /// v3 full routes with the JSON format query.
    /// </summary>
    public static readonly string V3NotificationsSetDevice_FullApiRoute_JsonParam = GetFullApiRoute_JsonParam(V3NotificationsSetDevice_FullApiRoute);
    public static readonly string V3NotificationsRemoveDevice_FullApiRoute_JsonParam = GetFullApiRoute_JsonParam(V3NotificationsRemoveDevice_FullApiRoute);
    public static readonly string V3NotificationsGetSubscription_FullApiRoute_JsonParam = GetFullApiRoute_JsonParam(V3NotificationsGetSubscription_FullApiRoute);
    public static readonly string V3NotificationsSetSubscription_FullApiRoute_JsonParam = GetFullApiRoute_JsonParam(V3NotificationsSetSubscription_FullApiRoute);
    public static readonly string V3NotificationsGetAlarmHistory_FullApiRoute_JsonParam = GetFullApiRoute_JsonParam(V3NotificationsGetAlarmHistory_FullApiRoute);
  }
}
