namespace RALROVO.AlarmServer.Messaging.EngineV2.Channels
{
    using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

    /// <summary>
    /// Shared state object; queue wrappers return the wrapped channel's instance, so every wrapper
    /// reports the same IsOk.
    /// </summary>
    public class ChannelInfo
    {
        /// <summary>
        /// indicates, whether the communication channel configured to accommodate traffic of this channel 
        /// is ok for its use
        /// </summary>
        public bool IsOk = false;
    }
}
