/*
 * Serial-port device extension that shows as "Serial port (UniPi2)" in the GUI and, when the image
 * is built, yields a SerialPortImageDeviceExt tagged OpenDevice_UniPi.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.SharkPLC.ExecutableImage;

	public class ModbusRpiSerialPortDeviceExtension : SerialPortDeviceExtension
	{
		#region Overrides of DeviceExtensionBase<SerialPortDeviceExtension>

		/// <summary>
		/// Name of device extension type for presentation in GUI.
		/// </summary>
		public override string Name
		{
			get
			{
				return @"Serial port (UniPi2)";
			}
		}

		public override IImageDeviceExtension GetCorrespondingImageSection(ApplicationModel.Infrastructure.Document.Item controller,
			ApplicationModel.Infrastructure.Document.Item channel, ApplicationModel.Infrastructure.Document.Item device)
		{
			// Controller, channel and device are ignored; only this extension's assigned port
			// numbers and the fixed type shape the section.
			return new SerialPortImageDeviceExt(AssignedPortNumbersProperty.Get(this), DeviceExtensionType.OpenDevice_UniPi);
		}
		#endregion
	}
}
