using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.HwTools;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
    public class WplcPlatform : ResourcePlatform
    {
        public WplcPlatform(PlatformId platformId, int deviceNumericId, 
            string configurationTypeId, string resourceRuntimeName,
            string resourceHwCapsName, string resourceVersionName,
            Assembly sourceAssembly) 
            : base(platformId, deviceNumericId, configurationTypeId, resourceRuntimeName, 
                resourceHwCapsName, resourceVersionName, sourceAssembly)
        {
        }

        /// <summary>
        /// Older runtimes get a bit-packed date decoding. Newer ones start from the base
        /// translation and replace it only for the PartA 1 layouts below.
        /// </summary>
        public override string TranslateFwVersion(PlcBasicInfo basicInfo)
        {
            // The threshold is tested against the runtime revision, not the firmware fields, so
            // the same firmware fields decode differently depending on the runtime reporting them.
            if (basicInfo.RuntimeVersion.Revision < 0x14933)
            {
                var version = basicInfo.FirmwareVersion.PartA + 2014;
                // Month is the high nibble of PartB. Day joins the low two bits of PartB, shifted
                // up by two, with PartC shifted right by six. The counter joins bit 0 of PartC,
                // shifted up by ten, with PartD.
                var month = basicInfo.FirmwareVersion.PartB >> 4;
                var day = ((basicInfo.FirmwareVersion.PartB & 3) << 2) | (basicInfo.FirmwareVersion.PartC >> 6);
                var bitCounter = ((basicInfo.FirmwareVersion.PartC & 1) << 10) | (basicInfo.FirmwareVersion.PartD);

                // The counter is split into whole 366-day years and then 31-day months. Example:
                // PartA 1, PartB 0x23, PartC 0x41, PartD 5 gives version 2015, month 2, day 13 and
                // counter 1029. That makes 2 years with remainder 297, so month2 is 10, day2 is 19
                // and year is 2017.
                var year = bitCounter / 366;
                var month2 = (bitCounter - year * 366) / 31 + 1;
                var day2 = (bitCounter - year * 366) % 31 + 1;
                year = year + version;

                // For that example the text is "2015.2.13 (19.10.2017" followed directly by the
                // maturity text and ")", with no separator before the maturity.
                return
                    $"{version}.{month}.{day} ({day2}.{month2}.{year}{basicInfo.FirmwareVersion.Maturity.ToString()})";
            }
            /*
             *   PFC100 & PFC200 FW since 2014.2:
             *  
             *  [OTC] OURControlPointLinuxTarget: ver. 01.1B.59(Beta)  2015/05/12 @ 14:15 Apply: -97
             */

            var res1 = base.TranslateFwVersion(basicInfo);
            // Any other PartA value, or a PartB/PartC combination not matched below, keeps the
            // base translation in res1.
            if (basicInfo.FirmwareVersion.PartA == 0x1) /* 2014+ */
            {
                // year is read only in the PartB 2 branch, where it is 2016.
                var year = 2014+basicInfo.FirmwareVersion.PartB;

                if (basicInfo.FirmwareVersion.PartB == 0x2)
                {
                    if (basicInfo.FirmwareVersion.PartC == 0)
                    {
                        // Example: PartC 0 and PartD 7 yield "2016.2.1 (rev 7 - " plus the
                        // maturity text and ")".
                        res1 = $"{year}.2.1 (rev {basicInfo.FirmwareVersion.PartD} - {basicInfo.FirmwareVersion.Maturity.ToString()})";
                    }
                }
                else if (basicInfo.FirmwareVersion.PartB >= 0x5)
                {
                    if ((basicInfo.FirmwareVersion.PartC == 0) )
                    {
                        // From PartB 5 upward the text is a fixed prefix with PartD and the
                        // maturity appended, so the computed year is not shown.
                        res1 = $"Master ee77c85/{basicInfo.FirmwareVersion.PartD}-{basicInfo.FirmwareVersion.Maturity.ToString()}";
                    }
                }
            }
            return res1;
        }
    }

    /// <summary>
    /// A platform with two runtime images: the default one set up by the base constructor, and a
    /// next one chosen for newer firmware.
    /// </summary>
    public class WplcPlatform_PFC100 : WplcPlatform
    {
        public WplcPlatform_PFC100(PlatformId platformId, int deviceNumericId,
            string configurationTypeId, string resourceRuntimeName,
            string resourceHwCapsName, string resourceVersionName,
            string nextRuntimeName, string nextResourceVersionName,
            Assembly sourceAssembly)
            : base(platformId, deviceNumericId, configurationTypeId, resourceRuntimeName, resourceHwCapsName, resourceVersionName, sourceAssembly)
        {
            // The result may be null, which TryGetRuntimeStream tolerates by falling back to a
            // default version.
            m_NextRuntimeVersion = LoadRtVersionDescription(
                sourceAssembly, $"RALROVO.SharkPLC.IDE.Resources.Versions.{nextResourceVersionName}.xml");

            // A new image stream is opened on every call, as the caller disposes the one it gets.
            m_NextRuntimeImageStream = () =>
                    sourceAssembly.GetManifestResourceStream(
                        $"RALROVO.SharkPLC.IDE.Resources.RTImages.{nextRuntimeName}");
        }

        /// <summary>
        /// The out values start at the default image and version, so they are set even when Match
        /// fails and false is returned.
        /// </summary>
        public override bool TryGetRuntimeStream(PlcBasicInfo info, out Stream rtFile, out PlcBasicInfoVersion uploadedVersion)
        {
            rtFile = DefaultRuntimeImageFile;
            uploadedVersion = DefaultRuntimeVersion != null ? DefaultRuntimeVersion.Version : default(PlcBasicInfoVersion);

            if (Match(info))
            {
                var v7 = new PlcBasicInfoFwVersion(2, 7, 0, 0, PlcBasicInfoFwMaturity.Final);

                var versionInfo = info.FirmwareVersion;
                // A null firmware version keeps the default image.
                if (versionInfo != null && v7.Compare(versionInfo) <= 0)
                {
                    // GetManifestResourceStream returns null for a missing resource, so rtFile can
                    // be null here.
                    rtFile = m_NextRuntimeImageStream();
                    uploadedVersion = m_NextRuntimeVersion != null ? m_NextRuntimeVersion.Version : default(PlcBasicInfoVersion);
                }

                // true means only that the platform matched, whichever image was picked.
                return true;
            }

            return false;
        }

        private RtVersionDescription m_NextRuntimeVersion;
        private Func<Stream> m_NextRuntimeImageStream;
    }

    /// <summary>
    /// Static field initializers run in textual order, so each platform field must stay above any
    /// prototype field that references it, or the prototype would capture null.
    /// </summary>
    internal static class CaldelioWplcPlatforms
    {
        /// <summary>
        /// Runtime image resource names. Devices of one hardware family share a file.
        /// </summary>
        private const string m_RtImageFilename = "sharkrt.oblerio.sh";
        private const string m_RtImageFilenamePFC200 = "sharkrt.oblerio2.sh";
        private const string m_RtImageFilenamew811x = "sharkrt.w811x.sh";
        private const string m_RtImageFilenameCC100 = "sharkrt.wagocc100.sh";
        private const string m_PowerHwPrototypeName = "KBUS.Oblerio_Kontakttechnik.750-8x0x.1.v1_1";

        /// <summary>
        /// Ids 1 and 2 differ only in id and hardware caps resource. Both switch to the second
        /// image and the rt.calnedor2 version on newer firmware.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        internal static IControllerPlatform m_wplc750_8101_Platform = new WplcPlatform_PFC100(
            PlatformId.digichange20140113, 1, "config.param.caldelio_wplc",
            m_RtImageFilename, "wplc750_8101", "rt.calnedor",
            m_RtImageFilenamePFC200, "rt.calnedor2",
            Assembly.GetExecutingAssembly());

        [Export(typeof(IControllerPlatform))]
        internal static IControllerPlatform m_wplc750_8102_Platform = new WplcPlatform_PFC100(
            PlatformId.digichange20140113, 2, "config.param.caldelio_wplc", m_RtImageFilename, 
            "wplc750_8102", "rt.calnedor",
            m_RtImageFilenamePFC200, "rt.calnedor2",
            Assembly.GetExecutingAssembly());

        /// <summary>
        /// A plain WplcPlatform, so there is no firmware-based image switch. It belongs to its own
        /// prototype rather than the bus one.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        public static IControllerPlatform m_wplc751_9301_Platform = new WplcPlatform(
            PlatformId.digichange20140113, 3,"config.param.caldelio_wplc",
            m_RtImageFilenameCC100, "wplc751_9301", "rt.domatcc100",
            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Ids 5 and 6 share the w811x image and version resource.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        public static IControllerPlatform m_wplc750_8111_Platform = new WplcPlatform(
           PlatformId.digichange20140113, 5, "config.param.caldelio_wplc",
           m_RtImageFilenamew811x, "wplc750_8111", "rt.calnedor811x",
           Assembly.GetExecutingAssembly());

        [Export(typeof(IControllerPlatform))]
        public static IControllerPlatform m_wplc750_8112_Platform = new WplcPlatform(
            PlatformId.digichange20140113, 6, "config.param.caldelio_wplc",
            m_RtImageFilenamew811x, "wplc750_8112", "rt.calnedor811x",
            Assembly.GetExecutingAssembly());



        /// <summary>
        /// Groups the four bus-based platforms under one prototype id, whose new devices get bus
        /// position 1.
        /// </summary>
        [Export(typeof(IControllerPrototype))]
        private static IControllerPrototype m_domatwplc_Prototype =
            new KbusPowerAutoDevicePrototype(m_PowerHwPrototypeName, new[] { m_PowerHwPrototypeName }, new []{ m_wplc750_8101_Platform, m_wplc750_8102_Platform, m_wplc750_8111_Platform, m_wplc750_8112_Platform });

        private const string m_w751_931_DevicePrototype_v1_0 = "uPLCInternalBus.uPLC-Bus.w751-9301.1.v1_0";

        /// <summary>
        /// A single-platform prototype for id 3, using the base prototype behaviour unchanged.
        /// </summary>
        [Export(typeof(IControllerPrototype))]
        private static IControllerPrototype m_w751_9301_Prototype =
            new ControllerAutoDevicePrototype(m_w751_931_DevicePrototype_v1_0, new[] { m_w751_931_DevicePrototype_v1_0 }, new[] { m_wplc751_9301_Platform });
    }
}
