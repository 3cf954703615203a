using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.DaikinITc
{
    public partial class ItcDriver
    {
        /// <summary>
        /// Finds the device of the ITC section by its id and, in it, the group of the asked kind
        /// (read or write) by its id; an unknown device or group is reported by its error code.
        /// </summary>
        private bool TryFindItcGroup<TGroup>(uint deviceId, uint groupId, out TGroup group, out ItcDeviceAddress deviceAddress, out ItcGroupAddress groupAddress, out ErrorCode errorCode)
            where TGroup : VariableGroup
        {
            group = null;
            groupAddress = null;
            deviceAddress = null;
            errorCode = ErrorCode.InvalidDeviceId;
            foreach (IntegrationDevice device in m_ItcSection.Devices)
            {
                if (device.DeviceAddress is ItcDeviceAddress itcDevice && itcDevice.DeviceId == deviceId)
                {
                    deviceAddress = itcDevice;
                    errorCode = ErrorCode.InvalidGroupId;
                    foreach (var variableGroup in device.VariableGroups)
                    {
                        if (variableGroup is TGroup typed && variableGroup.GroupAddress is ItcGroupAddress itcGroup && itcGroup.GroupId == groupId)
                        {
                            group = typed;
                            groupAddress = itcGroup;
                            errorCode = ErrorCode.Ok;
                            return true;
                        }
                    }
                    return false;
                }
            }
            return false;
        }
    }
}
