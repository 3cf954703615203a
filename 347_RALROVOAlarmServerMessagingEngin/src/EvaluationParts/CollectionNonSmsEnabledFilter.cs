/*
 * Drops alarm points on which neither SMS flag is "1" and keeps those on which either flag is;
 * elements that are not AlarmPoints are kept.
 */
using RALROVO.Core.Extensions;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Definition;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class CollectionNonSmsEnabledFilter : CollectionFilter
	{
		private const string m_SmsSendAllowedKey = "msg.sms.on";
		private const string m_SmsSendAllowedValue = "1";
		private const string m_SmsEnabledKey = "msg.sms.enabled";
		private const string m_SmsEnabledValue = "1";

		public CollectionNonSmsEnabledFilter()
		{
		}

		public CollectionNonSmsEnabledFilter(string id) : base(id)
		{
		}

		protected override bool FilterOut(object value)
		{
			var alarmPoint = value as AlarmPoint;
			if(alarmPoint == null)
				return false;
			return !HasSmsFlag(alarmPoint);
		}

		private static bool HasSmsFlag(AlarmPoint ap)
		{
			// Either key holding exactly "1" is enough; enabled "0" together with allowed "1"
			// still counts as flagged.
			return (ap.Metadata[m_SmsEnabledKey] != null && ap.Metadata[m_SmsEnabledKey].Value == m_SmsEnabledValue)
				|| (ap.Metadata[m_SmsSendAllowedKey] != null && ap.Metadata[m_SmsSendAllowedKey].Value == m_SmsSendAllowedValue);
		}
	}
}
