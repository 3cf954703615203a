/*
 * Carries the settings for an MBUS meter detection: the address type, a byte address range from
 * StartAddress to EndAddress, an index for the meter to create, and an array of per-meter explore
 * results.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Nt;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Rpc.MbusTasks
{
    public class DetectMbusMeterResult : DriverCommandCommissioningResult
    {
        public MbusAddressType AddressType { get; set; }
        public byte StartAddress { get; set; }
        public byte EndAddress { get; set; }
        public int IndexForCreatedMeter { get; set; }

        public ExploreMbusMeterResult[] Meters;
    }
}
