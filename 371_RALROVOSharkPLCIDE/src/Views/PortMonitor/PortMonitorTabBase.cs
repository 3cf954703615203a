using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.PortMonitor
{
    /// <summary>
    /// Written from its callers (the port monitor views of 371 and 424's Modbus one): the port monitor
    /// tab of one channel, telling whether the channel's port monitor is enabled and when that changes.
    /// </summary>
    public class PortMonitorTabBase : PropertyChangedNotifierBase, IDisposable
    {
        private readonly IDisposable m_EnabledSubscription;

        public Item Channel { get; }

        public bool Enabled => ChannelProperties_Communication.PortMonitorEnabledProperty.Get(Channel);

        public PortMonitorTabBase(Item channel)
        {
            Channel = channel;
            m_EnabledSubscription = channel.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(Enabled)),
                ChannelProperties_Communication.PortMonitorEnabledProperty.Name);
        }

        public void Dispose()
        {
            m_EnabledSubscription.Dispose();
        }
    }
}
