/*
 * Holds one CAN port's number, bit rate and optional redundancy port, and moves them to and from a
 * binary stream whose layout depends on a format version. Write and Read must be given the same
 * endianness and version, or the fields will not line up. Versions below 2 carry only the port
 * number and bit rate, while version 2 and later add the redundancy flag and redundancy port after
 * them. Equality and hashing use all four fields.
 */
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Can
{
    public class CanPortParameters
    {
        public ushort CanPortNumber;
        public CanPortBitRates BitRate;

        public bool EnableRedundancy;
        public ushort CanRedundancyPortNumber;

        /// <summary>
        /// Redundancy starts off with port 0, so callers who want it must set both fields after
        /// construction.
        /// </summary>
        public CanPortParameters(ushort canPortNumber, CanPortBitRates bitRate)
        {
            CanPortNumber = canPortNumber;
            BitRate = bitRate;
            EnableRedundancy = false;
            CanRedundancyPortNumber = 0;
        }

        public void Write(Endianness endian, BinaryWriter bw, ulong version)
        {
            GenericBitConverter.WriteUInt16(endian, CanPortNumber, bw);
            GenericBitConverter.WriteUInt32(endian, (uint)BitRate, bw);
            // For versions below 2 the redundancy fields are not written at all, so a port with
            // redundancy enabled is stored as if it had none.
            if (version >= 2)
            {
                GenericBitConverter.WriteBool(endian, EnableRedundancy, bw);
                GenericBitConverter.WriteUInt16(endian, CanRedundancyPortNumber, bw);
            }
        }

        public void Read(Endianness endian, BinaryReader br, ulong version)
        {
            CanPortNumber = GenericBitConverter.ReadUInt16(endian, br);
            BitRate = (CanPortBitRates)GenericBitConverter.ReadUInt32(endian, br);
            // Below version 2 nothing is read for redundancy, so these two fields keep whatever
            // values they held before the call.
            if (version >= 2)
            {
                EnableRedundancy = GenericBitConverter.ReadBool(endian, br);
                CanRedundancyPortNumber = GenericBitConverter.ReadUInt16(endian, br);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is CanPortParameters pars)
                return Equals(pars);

            return false;
        }

        public bool Equals(CanPortParameters other)
        {
            return CanPortNumber == other.CanPortNumber &&
                   BitRate == other.BitRate &&
                   EnableRedundancy == other.EnableRedundancy &&
                   CanRedundancyPortNumber == other.CanRedundancyPortNumber;
        }

        /// <summary>
        /// Each field is folded in by multiplying by 397 and XOR-ing, and unchecked lets the
        /// product wrap instead of throwing. For example, port 1 with bit rate value 0, redundancy
        /// false and redundancy port 0 gives 1, then 397, then 157609, and finally 62570773.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = CanPortNumber.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)BitRate;
                hashCode = (hashCode * 397) ^ EnableRedundancy.GetHashCode();
                hashCode = (hashCode * 397) ^ CanRedundancyPortNumber.GetHashCode();
                return hashCode;
            }
        }
    }
}
