/*
 * Holds the items added by a device configuration download, copied into its own list when the
 * object is built.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class DownloadDeviceConfigurationResult
    {
        public List<Item> Devices { get; set; } = new List<Item>();

        public DownloadDeviceConfigurationResult(List<Item> addedDevices)
        {
            // A null argument leaves Devices as an empty list rather than null.
            if (addedDevices != null)
            {
                Devices.AddRange(addedDevices);
            }
        }
    }
}
