/*
 * Turns the firmware fields an Oblerio controller reports into display text, choosing the layout
 * by runtime revision. On older runtimes the year, version and build date are bit-packed into the
 * firmware parts. Newer runtimes use the base text, which is replaced only for a few firmware
 * numbers.
 */
using System.Reflection;
using SscpPlatformId = RALROVO.Drivers.SscpParser.PlatformId;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
    public class WplcPlatform : ResourcePlatform
    {
        public WplcPlatform(SscpPlatformId platformId, int deviceNumericId, string configurationTypeId, string resourceRuntimeName, string resourceHwCapsName, string resourceVersionName, Assembly sourceAssembly)
            : base(platformId, deviceNumericId, configurationTypeId, resourceRuntimeName, resourceHwCapsName, resourceVersionName, sourceAssembly)
        { }

        public override string TranslateFwVersion(Drivers.SscpParser.PlcBasicInfo basicInfo)
        {
            // Below this runtime revision the firmware parts are unpacked by hand.
            if (basicInfo.RuntimeVersion.Revision < 84275)
            {
                int year = basicInfo.FirmwareVersion.PartA + 2014;
                int major = basicInfo.FirmwareVersion.PartB >> 4;
                // Minor joins the low two bits of PartB with the bits of PartC above bit 5. For
                // example, PartB 2 and PartC 64 give (2<<2)|(64>>6) = 8|1 = 9.
                int minor = ((basicInfo.FirmwareVersion.PartB & 0b11) << 2) | (basicInfo.FirmwareVersion.PartC >> 6);

                int yearDay =   ((basicInfo.FirmwareVersion.PartC & 0b1) << 10) | basicInfo.FirmwareVersion.PartD;
                // The day count is split into 366-day years and 31-day months. For example,
                // yearDay 400 gives yearPart 1 and remainder 34, so month 2 and day 4; yearPart
                // then becomes an offset added to year.
                int yearPart = yearDay / 366;
                int month = (yearDay - yearPart * 366) / 31 + 1;
                int day   = (yearDay - yearPart * 366) % 31 + 1;

                yearPart += year;

                return $"{year}.{major}.{minor} ({day}.{month}.{yearPart}{basicInfo.FirmwareVersion.Maturity})";
            }
            else
            {
                // The base text is kept unless PartA is 1 and PartC is 0, with PartB equal to 2 or
                // at least 5.
                string retVal = base.TranslateFwVersion(basicInfo);

                if (basicInfo.FirmwareVersion.PartA == 1)
                {
                    int year = 2014 + basicInfo.FirmwareVersion.PartB;
                    if (basicInfo.FirmwareVersion.PartB == 2)
                    {
                        if (basicInfo.FirmwareVersion.PartC == 0)
                            retVal = $"{year}.2.1 (rev {basicInfo.FirmwareVersion.PartD} - {basicInfo.FirmwareVersion.Maturity})";
                    }
                    else if (basicInfo.FirmwareVersion.PartB >= 5)
                    {
                        if (basicInfo.FirmwareVersion.PartC == 0)
                            retVal = $"Master ee77c85/{basicInfo.FirmwareVersion.PartD}-{basicInfo.FirmwareVersion.Maturity}";
                    }
                }

                return retVal;
            }
        }
    }
}
