using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus {
    [SerializationGuidAttribute("9E32B491-50F9-6AB5-43DA-78698D53236A")]
    public struct SbusTelegramBase : IRalrovoSerializable {
        public ElementType ElementType;
        public int ElementCount;
        public int ElementAddress;

        public static int[] MaxElementCount = new int[] { 32, 128, 8, 8, 32, 1, 32 };
        public static byte[] WriteElementTypeCodes = new byte[] { 14, 11, 0, 13, 15, 12, 10 };
        public static byte[] ReadElementTypeCodes = new byte[] { 6, 2, 3, 5, 7, 4, 0 };

        public void ReadFrom(IReader reader) {
            // Missing attributes fall back to R, 0 and 0, the same defaults that WriteTo passes.
            this.ElementType = reader.ReadValueAsAttribute<ElementType>("http://dev.example/rt2com", "t", ElementType.R);
            this.ElementAddress = reader.ReadValueAsAttribute<Int32>("http://dev.example/rt2com", "a", 0);
            this.ElementCount = reader.ReadValueAsAttribute<Int32>("http://dev.example/rt2com", "c", 0);
        }

        public void WriteTo(IWriter writer) {
            writer.WriteValueAsAttribute<ElementType>("http://dev.example/rt2com", "t", this.ElementType, ElementType.R);
            writer.WriteValueAsAttribute<Int32>("http://dev.example/rt2com", "a", this.ElementAddress, 0);
            writer.WriteValueAsAttribute<Int32>("http://dev.example/rt2com", "c", this.ElementCount, 0);
        }

        /// <summary>
        /// Upper bound on ElementCount by type: 32 for R and T, 128 for the bit types I, O and F,
        /// and 1 for K. Any other type, such as C, also gets 32.
        /// </summary>
        public int GetElementCountLimit() {
            switch (this.ElementType) {
                case ElementType.R:
                case ElementType.T:
                    return 32;
                case ElementType.I:
                case ElementType.O:
                case ElementType.F:
                    return 128;
                case ElementType.K:
                    return 1;
                default:
                    return 32;
            }
        }

        public bool IsBitElement() {
            if ((this.ElementType == ElementType.F) || (this.ElementType == ElementType.I) || (this.ElementType == ElementType.O)) {
                return true;
            }
            return false;
        }

        #region IRalrovoSerialization Members

        public String DefaultName {
            get {
                return "sbusTlgBase";
            }
        }

        /// <summary>
        /// Reads the GUID from the SerializationGuidAttribute on this struct's runtime type.
        /// </summary>
        public Guid TypeId {
            get {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        #endregion
    }
}
