/*
 * Holds one user's notification subscription for a project: the channels it goes out on, its
 * datapoint entries, and the alarm group and graph it refers to, each paired with a version
 * number.
 */
#region USING_DIRECTIVES

using System;
using System.Collections.Generic;

#endregion

namespace RALROVO.SCADA.Modules.Notifications.Data
{
    internal class Subscription
    {
        #region PUBLIC_DATA

        public enum Channel
        {
            Mail,
            Push
        }

        public int Id;
        public Guid ProjectId;
        public Guid UserId;
        public string UserFullName;
        public bool SendOnTermination;
        public DateTime Created;
        public DateTime LastUpdate;
        public int Version;
        public Subscription.Channel[] Channels;
        public List<SubscriptionDp> Dps;
        public Guid AlarmGroupId;
        public int AlarmGroupVersion;
        public Guid AlarmGroupGraphId;
        public int AlarmGroupGraphVersion;

        #endregion

        #region CTR

        public Subscription()
        {
            // Dps starts empty rather than null, so entries can be added right after construction.
            Dps = new List<SubscriptionDp>();
        }

        #endregion
    } /* class Subscription */
} /* namespace RALROVO.SCADA.Modules.Notifications.Data */
