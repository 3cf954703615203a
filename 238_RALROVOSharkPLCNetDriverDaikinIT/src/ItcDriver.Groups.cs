using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.DaikinITc
{
    public partial class ItcDriver
    {
        /// <summary>The ITC section's group of the asked kind (read or write), as every net driver finds it.</summary>
        private bool TryFindItcGroup<TGroup>(uint deviceId, uint groupId, out TGroup group, out ItcDeviceAddress deviceAddress, out ItcGroupAddress groupAddress, out ErrorCode errorCode)
            where TGroup : VariableGroup
        {
            return m_ItcSection.TryFindGroup(deviceId, groupId, out group, out deviceAddress, out groupAddress, out errorCode);
        }
    }
}
