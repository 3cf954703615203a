/*
 * Describes a FenteVoCan server variable address as two single-byte fields, an order and a kind,
 * that Write emits and Read consumes in the same order.
 */
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Can;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Can.Communications.Drivers.Server
{
    public class FenteVoCanVariableAddress : ServerVariableAddress
    {
        public enum VariableKind : byte
        {
            Data = 0,
            CommError = 1
        }

        public byte VariableOrder { get; set; }

        public VariableKind Kind { get; set; }

        /// <summary>
        /// Defaults to order 0 with the Data kind.
        /// </summary>
        public FenteVoCanVariableAddress(SharkExecutableImage image)
            :
            this(image, 0, VariableKind.Data)
        {
        }

        public FenteVoCanVariableAddress(SharkExecutableImage image, byte variableOrder, VariableKind kind)
            :
            base(image)
        {
            VariableOrder = variableOrder;
            Kind = kind;
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            // Order is written before kind. Read relies on this same sequence, so changing it here
            // requires changing Read too.
            GenericBitConverter.WriteUInt8(Image.Endianness, VariableOrder, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)Kind, bw);
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            VariableOrder = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            // The cast accepts any byte, so values other than 0 or 1 yield unnamed VariableKind
            // values rather than an error.
            Kind = (VariableKind)GenericBitConverter.ReadUInt8(Image.Endianness, br);
        }
    }
}
