using System.Linq;
using System.Threading.Tasks;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Written from its callers (155's and 396's create and search commands) and the dialogs of 155: the
    /// wizards that find SMA Net devices on a channel and add them to it. Create: the serial number, the device read
    /// (address, type, its variables), what was found. Search: the search settings, the search, the devices found,
    /// those marked for import added. A device is added with its address, serial number and type, named by the naming
    /// generator; the variables a device reports are shown, not turned into groups (no part gives their layout).
    /// </summary>
    public static class SmaNetHelpers
    {
        public static async Task ProcessCreateDeviceCmd(Item channel, IDeviceNamingGenerator namingGenerator)
        {
            var result = await PrevNextDialogLogic.Create<CreateSmaNetDeviceResult>((prev, res) =>
                    prev == null ? PrevNextDialogLogic.CreateStage(new CreateSmaNetDeviceAddressDialog(channel))
                    : prev is CreateSmaNetDeviceAddressDialog ? PrevNextDialogLogic.CreateStage(new CreateSmaNetDeviceProgressDialog(prev.Result), true)
                    : prev is CreateSmaNetDeviceProgressDialog ? PrevNextDialogLogic.CreateStage(new CreateSmaNetDeviceFoundDialog(prev.Result), false, true, 2, isLastStep: true)
                    : null)
                .ShowAsync(GT._("Create SmaNet device"))
                .OnResult();

            if (result != null)
                await AddDevices(channel, new[] { CreateDevice(namingGenerator.GetDeviceName(result.DeviceType, result.SerialNumber), result.Address, result.SerialNumber, result.DeviceType) });
        }

        public static async Task ProcessSearchForDevicesCmd(Item channel, IDeviceNamingGenerator namingGenerator)
        {
            var result = await PrevNextDialogLogic.Create<DetectSmaNetDeviceResult>((prev, res) =>
                    prev == null ? PrevNextDialogLogic.CreateStage(new DetectSmaNetDeviceAddressDialog(channel))
                    : prev is DetectSmaNetDeviceAddressDialog ? PrevNextDialogLogic.CreateStage(new DetectSmaNetDeviceProgressDialog(prev.Result, namingGenerator), true)
                    : prev is DetectSmaNetDeviceProgressDialog ? PrevNextDialogLogic.CreateStage(new DetectSmaNetDeviceFoundDialog(prev.Result), false, true, 2, isLastStep: true)
                    : null)
                .ShowAsync(GT._("Search SmaNet devices"))
                .OnResult();

            if (result?.Devices != null)
                await AddDevices(channel, result.Devices.Where(x => x.Import).Select(x => CreateDevice(x.Name, x.Address, x.SerialNumber, x.DeviceType)).ToArray());
        }

        private static GeneratedDevice CreateDevice(string name, ushort address, uint serialNumber, string deviceType)
        {
            var parameters = new SmaNetDeviceParameters();
            SmaNetDeviceParameters.DeviceAddress.Set(parameters, address);
            SmaNetDeviceParameters.SerialNumber.Set(parameters, serialNumber);
            SmaNetDeviceParameters.DeviceType.Set(parameters, deviceType);

            var device = new GeneratedDevice(name);
            device.Properties.AddRange(new object[] { DeviceProperties.DeviceParameters, parameters });
            return device;
        }

        private static Task<bool> AddDevices(Item channel, GeneratedDevice[] devices)
        {
            var description = new GenerateChannelDevices { Channel = channel };
            description.Devices.AddRange(devices);
            return ChannelHelpers.GenerateChannel(description);
        }
    }
}
