/*
 * Carries what a write needs, the telegram block and the element address. Both are persisted under
 * the names tb and ea and read back in the order they are written.
 */
using System.Diagnostics.CodeAnalysis;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus {
    [SerializationGuidAttribute("CA11E0D1-DFF9-5484-4C4B-16186EE38E10")]
    public class SbusWriteElement : WriteElement {
        /// <summary>
        /// SbusTelegramBase is a struct, so this getter returns a copy; changing its fields needs
        /// the whole value assigned back.
        /// </summary>
        public SbusTelegramBase TelegramBase { get; set; }
        public SbusElementAddress ElementAddress { get; set; }

        public override void ReadFrom(IReader reader) {
            this.TelegramBase = reader.ReadObject<SbusTelegramBase>("http://dev.example/rt2com", "tb");
            this.ElementAddress = reader.ReadObject<SbusElementAddress>("http://dev.example/rt2com", "ea");
        }

        public override void WriteTo(IWriter writer) {
            writer.WriteObject("http://dev.example/rt2com", "tb", this.TelegramBase);
            writer.WriteObject("http://dev.example/rt2com", "ea", this.ElementAddress);
        }
    }
}
