/*
 * Drops alarm points on which either SMS flag is "1" and keeps the rest, the complement of
 * CollectionNonSmsEnabledFilter for AlarmPoints; other elements are kept.
 */
using RALROVO.Core.Extensions;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Definition;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class CollectionSmsEnabledFilter : CollectionFilter
	{
		private const string m_SmsSendAllowedKey = "msg.sms.on";
		private const string m_SmsSendAllowedValue = "1";
		private const string m_SmsEnabledKey = "msg.sms.enabled";
		private const string m_SmsEnabledValue = "1";

		public CollectionSmsEnabledFilter()
		{
		}

		public CollectionSmsEnabledFilter(string id) : base(id)
		{
		}

		protected override bool FilterOut(object value)
		{
			var alarmPoint = value as AlarmPoint;
			if(alarmPoint == null)
				return false;
			// A point with enabled "1" is dropped even when the allowed key is absent.
			return HasSmsFlag(alarmPoint);
		}

		private static bool HasSmsFlag(AlarmPoint ap)
		{
			return (ap.Metadata[m_SmsEnabledKey] != null && ap.Metadata[m_SmsEnabledKey].Value == m_SmsEnabledValue)
				|| (ap.Metadata[m_SmsSendAllowedKey] != null && ap.Metadata[m_SmsSendAllowedKey].Value == m_SmsSendAllowedValue);
		}
	}
}
