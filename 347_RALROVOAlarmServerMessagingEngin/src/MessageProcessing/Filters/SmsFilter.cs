/*
 * For SMS reactions, drops every group without an SMS-flagged alarm point and trims the remaining
 * groups to their flagged points; other reaction kinds pass through unchanged. The work is
 * deferred until Output is enumerated.
 */
using System.Collections.Generic;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts;

namespace RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing.Filters
{
  internal class SmsFilter : MessageApFilter
  {
    public const string SmsSendAllowedKey = "msg.sms.on";
    public const string SmsSendAllowedValue = "1";

    public const string SmsEnabledKey = "msg.sms.enabled";
    public const string SmsEnabledValue = "1";

    protected override IEnumerable<IEnumerable<AlarmPoint>> GetOutput()
    {
      if (Context.Reaction.Kind == ReactionSend.SendKind.Sms)
      {
        foreach (var aps in Input)
        {
          var hasSmsEnabledFlag = false;
          foreach (var ap in aps)
          {
            if (HasSmsFlag(ap))
            {
              hasSmsEnabledFlag = true;
              break;
            }
          }
          // E.g. a group [a flagged, b not] yields [a], and a group with no flagged point yields
          // nothing.
          if (hasSmsEnabledFlag)
            yield return GetSmsOnly(aps);
        }
      }
      else
      {
        foreach (var aps in Input)
          yield return aps;
      }
    }

    private IEnumerable<AlarmPoint> GetSmsOnly(IEnumerable<AlarmPoint> aplist)
    {
      foreach (var ap in aplist)
        if (HasSmsFlag(ap))
          yield return ap;
    }

    private static bool HasSmsFlag(AlarmPoint ap)
    {
      // A point counts as flagged when either metadata entry msg.sms.enabled or msg.sms.on exists
      // and its value is exactly "1".
      return ((ap.Metadata[SmsEnabledKey] != null && ap.Metadata[SmsEnabledKey].Value == SmsEnabledValue)
          || (ap.Metadata[SmsSendAllowedKey] != null && ap.Metadata[SmsSendAllowedKey].Value == SmsSendAllowedValue));
    }
  }
}
