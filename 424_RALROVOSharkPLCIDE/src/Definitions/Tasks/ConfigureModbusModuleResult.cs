using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Carries optional hooks for a Modbus module configuration task; each hook may be left null.
    /// </summary>
    public class ConfigureModbusModuleResult : DriverCommandCommissioningResult
    {
        /// <summary>
        /// Optional callback that is called before the action is executed.
        /// </summary>
        public Func<ActionConfigureModbusModuleResult, ErrorCodes> OnBeforeAction { get; set; }

        /// <summary>
        /// Optional callback that is called before the device is configured.
        /// </summary>
        public Func<ActionConfigureModbusModuleResult, ErrorCodes> OnBeforeWriteProperty { get; set; }

        /// <summary>
        /// Optional callback that is called before the execution is successfully completed and the changes are written to the device.
        /// </summary>
        public Func<ActionConfigureModbusModuleResult, ErrorCodes> OnWritePropertyComplete { get; set; }

        /// <summary>
        /// Optional callback that is called when the task is completed.
        /// </summary>
        public Action<ActionConfigureModbusModuleResult> OnActionComplete { get; set; }
    }


    /// <summary>
    /// Context handed to every hook, describing the target module and the connection used to
    /// configure it.
    /// </summary>
    public class ActionConfigureModbusModuleResult
    {
        public SharkClient<byte> Client { get; set; }
        public byte SscpAddress { get; set; }
        public byte DeviceAddress { get; set; }
        public uint ChannelId { get; set; }
        public Parameters Params { get; set; }
        /// <summary>
        /// Hooks receive this token so they can observe cancellation of the running task.
        /// </summary>
        public System.Threading.CancellationToken CancellationToken { get; set; }
    }
}
