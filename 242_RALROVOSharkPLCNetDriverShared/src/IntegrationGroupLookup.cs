using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.NetDriver.Shared
{
    /// <summary>
    /// The group lookup the net drivers' read and write calls share (238's ITC driver, 290's text parsers; written
    /// from their calls): the device of the section by its id and, in it, the group of the asked kind (read or write)
    /// by its id; an unknown device or group is reported by its error code.
    /// </summary>
    public static class IntegrationGroupLookup
    {
        public static bool TryFindGroup<TGroup, TDeviceAddress, TGroupAddress>(this IntegrationDriverSection section, uint deviceId, uint groupId,
            out TGroup group, out TDeviceAddress deviceAddress, out TGroupAddress groupAddress, out ErrorCode errorCode)
            where TGroup : VariableGroup
            where TDeviceAddress : DeviceAddress
            where TGroupAddress : IntegrationGroupAddress
        {
            group = null;
            deviceAddress = null;
            groupAddress = null;
            errorCode = ErrorCode.InvalidDeviceId;
            foreach (IntegrationDevice device in section.Devices)
            {
                if (device.DeviceAddress is TDeviceAddress typedDevice && typedDevice.DeviceId == deviceId)
                {
                    deviceAddress = typedDevice;
                    errorCode = ErrorCode.InvalidGroupId;
                    foreach (VariableGroup variableGroup in device.VariableGroups)
                    {
                        if (variableGroup is TGroup typedGroup && variableGroup.GroupAddress is TGroupAddress typedGroupAddress && typedGroupAddress.GroupId == groupId)
                        {
                            group = typedGroup;
                            groupAddress = typedGroupAddress;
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
