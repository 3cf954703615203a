/*
 * Defines the back-end request and response bases and the current-alarms payloads that travel
 * through them. Each back-end request turns its token or its login data into ServerCredentials.
 * The paged variant adds offset, count, server state and project ids, and a typed Copy.
 * GetNotificationsAlarmsRequest and GetNotificationsAlarmsResponse use those bases to move
 * per-project lists of alarm data point items, and the same item type is reused when alarms are
 * uploaded to history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Server;
using RALROVO.SCADA.Shared.RemoteAccess;

using Newtonsoft.Json;


namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  /// <summary>
  /// Base for backEndAccess requests. It carries either a token or a domain, login and password
  /// set, all serialized in the request body under lowercase JSON names, and exposes them as
  /// server credentials.
  /// </summary>
  public abstract class NotificationsRequestBase_BackEnd
  {
    [JsonProperty(PropertyName = "token")]
    public string Token;

    [JsonProperty(PropertyName = "domain")]
    public string Domain;

    [JsonProperty(PropertyName = "login")]
    public string Login;

    [JsonProperty(PropertyName = "password")]
    public string Password;

    /// <summary>
    /// Builds a new ServerCredentials on each read. A non-empty Token wins, so Token "abc" with
    /// Login "u" gives token credentials. Only a null or empty Token falls through to Login,
    /// Password as a clear-text PasswordEntry, and Domain.
    /// </summary>
    public ServerCredentials Credentials
    {
      get
      {
        if (!String.IsNullOrEmpty(Token))
          return new ServerCredentials(Token);

        return new ServerCredentials(Login, new PasswordEntry(PasswordEncoding.ClearText, Password), Domain);
      }
    }
  }


  /// <summary>
  /// Adds paging (offset and count), a server-state echo and a project filter.
  /// </summary>
  public abstract class NotificationsRequestBase_BackEnd_OffsetCount : NotificationsRequestBase_BackEnd, IOffsetAndCountRequest, IServerCredentialsEnvelope
  {
    /// <summary>
    /// Offset and Count are properties, not fields, so they can satisfy IOffsetAndCountRequest.
    /// </summary>
    [JsonProperty(PropertyName = "offset")]
    public int Offset { get; set; }

    [JsonProperty(PropertyName = "count")]
    public int Count { get; set; }

    /// <summary>
    /// ServerState echoes the value from a previous NotificationsResponseBase_BackEnd_OffsetCount,
    /// which has a property of the same name.
    /// </summary>
    [JsonProperty(PropertyName = "serverState")]
    public string ServerState { get; set; }

    [JsonProperty(PropertyName = "projectIds")]
    public Guid[] ProjectIds { get; set; }

    /// <summary>
    /// T must be the object's own type or a type it derives from or implements, since the cloned
    /// object is cast to T; any other T throws InvalidCastException. Setting copy.ProjectIds
    /// through T works because IOffsetAndCountRequest exposes it.
    /// </summary>
    public T Copy<T>() where T : IOffsetAndCountRequest
    {
      T copy = (T) this.MemberwiseClone();

      if (this.ProjectIds != null)
      {
        // A fresh array stops the copy and the original from sharing ProjectIds; a null ProjectIds
        // stays null.
        copy.ProjectIds = this.ProjectIds.Select(projId => projId).ToArray();
      }

      return copy;
    }
  }


  /// <summary>
  /// Paging response base: the caller passes NextOffset back as Offset to fetch the next page.
  /// </summary>
  public abstract class NotificationsResponseBase_BackEnd_OffsetCount : INextOffsetResponse
  {
    /// <summary>
    /// ServerTime is a field, not a property, so the INextOffsetResponse interface cannot require
    /// it.
    /// </summary>
    [JsonProperty(PropertyName = "serverTime")]
    public DateTime ServerTime;

    [JsonProperty(PropertyName = "nextOffset")]
    public int NextOffset { get; set; }

    [JsonProperty(PropertyName = "serverState")]
    public string ServerState { get; set; }
  }


  /// <summary>
  /// Current alarms query. From is nullable, so a missing value goes out as JSON null instead of
  /// DateTime.MinValue.
  /// </summary>
  public class GetNotificationsAlarmsRequest : NotificationsRequestBase_BackEnd_OffsetCount
  {
    [JsonProperty(PropertyName = "from")]
    public DateTime? From;

    [JsonProperty(PropertyName = "pendingOnly")]
    public bool PendingOnly;

  }

  /// <summary>
  /// Projects starts empty so a page with no projects still enumerates.
  /// </summary>
  public class GetNotificationsAlarmsResponse : NotificationsResponseBase_BackEnd_OffsetCount
  {
    [JsonProperty(PropertyName = "projects")]
    public List<CurrentNotificationsAlarmProjectItem> Projects;

    public GetNotificationsAlarmsResponse()
    {
      this.Projects = new List<CurrentNotificationsAlarmProjectItem>();
    }
  }

  public class CurrentNotificationsAlarmProjectItem
  {
    [JsonProperty(PropertyName = "projectId")]
    public Guid ProjectId;

    /// <summary>
    /// A version string for the project's data; nothing here compares or parses it.
    /// </summary>
    [JsonProperty(PropertyName = "projectDataVersion")]
    public string ProjectDataVersion;

    [JsonProperty(PropertyName = "alarms")]
    public List<CurrentNotificationsAlarmDpItem> Alarms;

    public CurrentNotificationsAlarmProjectItem()
    {
      this.Alarms = new List<CurrentNotificationsAlarmDpItem>();
    }
  }

  /// <summary>
  /// One data point's alarm. DateTime fields that are not set hold DateTime.MinValue, and
  /// ItemIdentifier fields hold their default. The timestamps pair with their users action by
  /// action, such as ack, mask, block and shelve.
  /// </summary>
  public class CurrentNotificationsAlarmDpItem
  {
    [JsonProperty(PropertyName = "dpId")]
    public Guid DpId;

    [JsonProperty(PropertyName = "alarmStatus")]
    public NotificationsAlarmStatus AlarmStatus;

    // The alarm's life, as the kernel's current alarms give it (GetAlarms) and as a client
    // uploads it to the history (the same item).
    [JsonProperty(PropertyName = "dpName")]
    public string DpName;

    [JsonProperty(PropertyName = "alarmLogId")]
    public RALROVO.SCADA.Shared.Alarms.LogId AlarmLogId;

    [JsonProperty(PropertyName = "isInhibitionActive")]
    public bool IsInhibitionActive;

    [JsonProperty(PropertyName = "timeZone")]
    public string TimeZone;

    [JsonProperty(PropertyName = "message")]
    public string Message;

    /// <summary>
    /// Priority is a double, like Importance in NotificationsAlarmStatus.
    /// </summary>
    [JsonProperty(PropertyName = "priority")]
    public double Priority;

    [JsonProperty(PropertyName = "dpChangeTimeStamp")]
    public DateTime DpChangeTimeStamp;

    [JsonProperty(PropertyName = "dpChangeValue")]
    public string DpChangeValue;

    [JsonProperty(PropertyName = "alarmState")]
    public RALROVO.SCADA.Shared.Data.AlarmState AlarmState;

    [JsonProperty(PropertyName = "causeTimeStamp")]
    public DateTime CauseTimeStamp;

    [JsonProperty(PropertyName = "causeValue")]
    public string CauseValue;

    [JsonProperty(PropertyName = "alarmTimeStamp")]
    public DateTime AlarmTimeStamp;

    [JsonProperty(PropertyName = "ackTimeStamp")]
    public DateTime AckTimeStamp;

    [JsonProperty(PropertyName = "ackUser")]
    public ItemIdentifier AckUser;

    [JsonProperty(PropertyName = "maskTimeStamp")]
    public DateTime MaskTimeStamp;

    [JsonProperty(PropertyName = "maskUser")]
    public ItemIdentifier MaskUser;

    [JsonProperty(PropertyName = "unmaskTimeStamp")]
    public DateTime UnmaskTimeStamp;

    [JsonProperty(PropertyName = "unmaskUser")]
    public ItemIdentifier UnmaskUser;

    [JsonProperty(PropertyName = "blockTimeStamp")]
    public DateTime BlockTimeStamp;

    [JsonProperty(PropertyName = "blockUser")]
    public ItemIdentifier BlockUser;

    [JsonProperty(PropertyName = "unblockTimeStamp")]
    public DateTime UnblockTimeStamp;

    [JsonProperty(PropertyName = "unblockUser")]
    public ItemIdentifier UnblockUser;

    [JsonProperty(PropertyName = "shelveTimeStamp")]
    public DateTime ShelveTimeStamp;

    [JsonProperty(PropertyName = "shelveUser")]
    public ItemIdentifier ShelveUser;

    [JsonProperty(PropertyName = "unshelveTimeStamp")]
    public DateTime UnshelveTimeStamp;

    [JsonProperty(PropertyName = "unshelveUser")]
    public ItemIdentifier UnshelveUser;

    [JsonProperty(PropertyName = "returnToNormalTimeStamp")]
    public DateTime ReturnToNormalTimeStamp;

    [JsonProperty(PropertyName = "alarmInstructions")]
    public string AlarmInstructions;
  }

  /// <summary>
  /// The alarm status block shared by current alarm items and resolved data points (the "cas"
  /// member).
  /// </summary>
  public class NotificationsAlarmStatus
  {
    [JsonProperty(PropertyName = "user")]
    public string User;

    [JsonProperty(PropertyName = "importance")]
    public double Importance;

    [JsonProperty(PropertyName = "occurredTime")]
    public DateTime OccurredTime;

    [JsonProperty(PropertyName = "acknowledgedTime")]
    public DateTime AcknowledgedTime;

    [JsonProperty(PropertyName = "memoryAppearedTime")]
    public DateTime MemoryAppearedTime;

    [JsonProperty(PropertyName = "valueAsString")]
    public string ValueAsString;


    [JsonProperty(PropertyName = "unit")]
    public string Unit;

    [JsonProperty(PropertyName = "logLine")]
    public string LogLine;

    [JsonProperty(PropertyName = "incidentId")]
    public Guid IncidentId;

    [JsonProperty(PropertyName = "lastChangeTime")]
    public DateTime LastChangeTime;

    /// <summary>
    /// With no JsonProperty, default Newtonsoft settings write this public field under its own name
    /// "State", unlike the lowercase names above.
    /// </summary>
    public NotificationsAlarmState State;
  }
}
