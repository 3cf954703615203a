using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Modules.Notifications.Shared.Data
{
	/// <summary>
	/// One user's subscription to alarms of data points in a project, with the channels used to
	/// deliver them.
	/// </summary>
	public class Subscription
	{
		//
		// Summary:
		//     Unique id of subscription.
		public int Id;
		//
		// Summary:
		//     Refer to server to get a list of subscriptions. May only be 
		//     single global.
		public Guid ProjectId;
		//
		// Summary:
		//     Refer to user server which sources from users database.
		public Guid UserId;
		//
		// Summary:
		//     Full name of subscribed user.
		public string UserFullName;
		//
		// Summary:
		//     True when client is recieving notifications about alarms which were once active 
		//     and just terminated its activity.
		public bool SendOnTermination;
		//
		// Summary:
		//     Created date.
		public DateTime Created;
		//
		// Summary:
		//     Last update.
		public DateTime LastUpdate;
		//
		// Summary:
		//     Reserved field.
		public int Version;
		//
		// Summary:
		//     Array of enabled notification channels
		public Channel[] Channels;
		//
		// Summary:
		//     List of subscribbed data points.
		public List<SubscriptionDp> Dps;
        public Guid AlarmGroupId;
        public int AlarmGroupVersion;
        public Guid AlarmGroupGraphId;
        public int AlarmGroupGraphVersion;
		//
		// Summary:
		//     Keyed settings of the subscription (its filters, SubscribeContant). The module's
		//     store has no column for them, so a stored subscription reads back with none.
		public List<SubscriptionAttribute> Attributes;


        public Subscription()
        {
            // Starts with an empty Dps list so callers can add points without a null check.
            Dps = new List<SubscriptionDp>();
            Attributes = new List<SubscriptionAttribute>();
        }


        /// <summary>
        /// The numeric values may be stored or sent, so existing values should not be renumbered.
        /// </summary>
        public enum Channel
        {
            Mail = 0,
            Push = 1,
            Sms = 2,
            // no channel: what an empty channel list is stored as (387 reads it back)
            None = -1
        }
	}



    public class SubscriptionAttribute
    {
        public string AttributeKey;
        public string AttributeValue;
    }

    /// <summary>
    /// Keys of the subscription attributes: the filters asking for the last info, the last alarm
    /// and the last alarm memory.
    /// </summary>
    public static class SubscribeContant
    {
        public const string FILTER_LAST_INFO = "filterLastInfo";
        public const string FILTER_LAST_ALARM = "filterLastAlarm";
        public const string FILTER_LAST_AM = "filterLastAm";
    }

    public class SubscriptionDp
    {
        //
        // Summary:
        //     Unique id of subs-dp row.
        public int Id;
        //
        // Summary:
        //     Id of subscribbed data point. 
        public Guid DpId;
        //
        // Summary:
        //     Flag whether point should be added to store during update.
        public bool DpToAddToStoreWhenUpdate;
        //
        // Summary:
        //     Flag wherther point should be removed from store during update.
        public bool DpToRemFromStoreWhenUpdate;
    }
}
