using System;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Whether a device carries data or an attribute.
    /// </summary>
    public enum DeviceRole
    {
        Data,
        Attribute,
        ServerChannel,
        // The device roles simple mode (240) tests for (a channel's controller, an input device, a
        // library device); new values that no device is given, so its checks of them never hold
        Controller,
        Input,
        Library,
        // The HMI device role 312's commissioning device filter leaves out; a new value no device is given
        HmiDeviceRole
    }
}
