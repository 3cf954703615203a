namespace RALROVO.SCADA.Shared.RemoteAccess
{
    using RALROVO.Core2.Rest.RemoteData;
    /// <summary>
    /// Item response for remote action getNewVersionInfo. It contains more metadata than <see cref="GetNewVersionInfoRequestV3Item"/>
    /// </summary>
    public class GetNewVersionInfoResponseV3Item : GetNewVersionInfoItemBase
    {
        /// <summary>
        /// Set to true if a newer version is available.
        /// </summary>
        public bool Changed;
    }
}
