using System;
using RALROVO.Core2.Rest.RemoteData;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
    /// <summary>
    /// Changes one project's subscription, so it routes by a single ProjectId.
    /// </summary>
    public class SetSubscriptionRequestV3 : ProjectIdIncludedRequest
    {
        //
        // Summary:
        //     Optional. Update to an existing subscription.
        public Guid ProjectId;
        //
        // Summary:
        //     If dps were enabled and notifications for them was altered.
        public Guid[] DpsToAdd;
        //
        // Summary:
        //     If dps were enabled and notifications for them is not disabled yet.
        public Guid[] DpsToRemove;
        //
        // Summary:
        //     Do recieve notifications once alarm is no longer active?
        public bool SendOnTermination;
        //
        // Summary:
        //     Channels via which notifications are received.
        public SubscriptionChannel[] Channels;

        public override Guid GetProjectId()
        {
            return this.ProjectId;
        }

    }
}
