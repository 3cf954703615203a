/*
 * Groups Sbus read elements under one telegram address and fans a received response out to them.
 * SetValues hands every element the same buffer together with the group's telegram, so each
 * element decodes from the start of that buffer according to the telegram's element type.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus {
    [SerializationGuidAttribute("3D48576D-599E-9D92-46B7-9F11BC847CAE")]
    public class SbusReadGroup : ReadGroup<SbusReadElement> {
        private SbusTelegramBase m_Address;

        public SbusTelegramBase Address {
            get {
                return this.m_Address;
            }
            set {
                this.m_Address = value;
            }
        }
        public SbusReadGroup() {

        }

        public SbusReadGroup(TimeSpan updatePeriod)
            : base(updatePeriod)
        {            
        }

        /// <summary>
        /// The telegram is read before base state, the reverse of SbusReadElement but matching this
        /// class's WriteTo.
        /// </summary>
        public override void ReadFrom(IReader reader) {
            this.m_Address = reader.ReadObject<SbusTelegramBase>("http://dev.example/rt2com", "a");
            base.ReadFrom(reader);
        }

        public override void WriteTo(IWriter writer) {
            writer.WriteObject("http://dev.example/rt2com", "a", this.m_Address);
            base.WriteTo(writer);
        }

        public void SetValues(byte[] buffer, int maxOffset) {
            for (int a = 0; a < this.m_ReadElements.Length; a++) {
                this.m_ReadElements[a].UpdateDriverValue(this.Address, buffer, maxOffset);
            }
        }

        /// <summary>
        /// Decided by the first element only; an empty group is never a TPG group.
        /// </summary>
        public bool IsTpgGroup() {
            if (this.ElementsCount > 0) {
                return this.m_ReadElements[0].Address.IsTpgElement();
            }
            return false;
        }
    }
}
