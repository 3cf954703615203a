/*
 * Holds what the attach dialog produced: broadcast or address-range scanning, the PLCs detected
 * and the one selected, and whether to download configuration. It also carries the host, port,
 * serial number and platform, plus the hardware-capabilities download status and raw capability
 * bytes.
 */
using System.Collections.Generic;

using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class AttachPlcDialogResult : PlcDialogResultBase
    {
        public bool Broadcast { get; set; }

        /// <summary>
        /// StartAddress and EndAddress bound the scanned address range.
        /// </summary>
        public byte StartAddress { get; set; }

        public byte EndAddress { get; set; }

        public IEnumerable<PlcBasicInfo> DetectedPLCs { get; set; }

        public PlcBasicInfo SelectedPLC { get; set; }

        public bool DownloadConfig { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }

        public long SerialNumber { get; set; }

        public IControllerPlatform Platform { get; set; }

        public ErrorCodes DownloadHwCapsStatus { get; set; }

        public byte[] RawHwCapabilities { get; set; }

    }
}
