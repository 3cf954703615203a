/*
 * Plain data holders passed between the SmaNet create, set-address and detect dialogs and the
 * tasks they start. The progress dialogs copy them, let a task fill the copy and copy the results
 * back.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Parameters
    /// </summary>
    public class CreateSmaNetDeviceResult
    {
        /// <summary>
        /// Channel item the new device belongs to; it is carried through unchanged to the task.
        /// </summary>
        public Item ItemChannel { get; set; }
        /// <summary>
        /// Stored as ushort here, while the found dialog exposes it as uint.
        /// </summary>
        public ushort Address { get; set; }
        public uint SerialNumber { get; set; }
        /// <summary>
        /// Device type with version ('030018100110')
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// List of available device variables.
        /// </summary>
        public IEnumerable<SmaNetVariableModel> AvailableVariables { get; set; }
    }

    /// <summary>
    /// Parameters
    /// </summary>
    public class SetSmaNetDeviceAddressResult
    {
        public Item Channel { get; set; }
        public ushort Address { get; set; }
        public uint SerialNumber { get; set; }
    }

    public class DetectedSmaNetDevice : ApplicationModel.ViewModelBase
    {
        private bool m_Import = false;
        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged.
        /// </summary>
        public bool Import { get { return m_Import; } set { m_Import = value; RaisePropertyChanged("Import"); } }
        public ushort Address { get; set; }
        public uint SerialNumber { get; set; }
        /// <summary>
        /// Device type with version ('03691500480')
        /// </summary>
        public string DeviceType { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Parameters
    /// </summary>
    public class DetectSmaNetDeviceResult
    {
        public Item Channel { get; set; }
        public SmaNetDetectionType DetectionType { get; set; }
        public ushort ExpectedDeviceCount { get; set; }
        /// <summary>
        /// A public field, not a property. The detection progress dialog fills it from the task's
        /// copy on success, and the found dialog sorts it by Name.
        /// </summary>
        public DetectedSmaNetDevice[] Devices;
        /// <summary>
        /// When true, the found dialog reports how many existing devices of the channel match a
        /// detected serial number.
        /// </summary>
        public bool Readdress { get; set; }
    }
}
