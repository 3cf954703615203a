using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Zalrator.Communications.Drivers.Client.Arion
{
	public partial class ZalratorArionGroupAddress : GroupAddress
	{
		#region Private members
		private byte m_DeviceAddress;
		private byte m_FunctionCode;
		private byte m_DataLen;
		private ushort m_DataStartOffset;
		#endregion

		/// <summary>
		/// Constructs an Arion GroupAddress
		/// </summary>
		/// <param name="image">The image as owner</param>
		/// <param name="deviceAddress">The addres of the target device</param>
		/// <param name="functionCode">The function code</param>
		/// <param name="dataStartOffset">The start offset in the target device</param>
		/// <param name="dataLen">The data length</param>
		public ZalratorArionGroupAddress(VariableGroup group, byte deviceAddress, byte functionCode, ushort dataStartOffset, byte dataLen)
			: base(group)
		{
			this.m_DeviceAddress = deviceAddress;
			this.m_FunctionCode = functionCode;
			this.m_DataStartOffset = dataStartOffset;
			this.m_DataLen = dataLen;
		}

		#region Re-/Write
		/// <summary>
		/// Writes five bytes: address, function code and length as single bytes, then the start
		/// offset as a UInt16 in image endianness. Note the length precedes the offset, unlike the
		/// constructor's argument order.
		/// </summary>
		public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
		{
			GenericBitConverter.WriteUInt8(this.Image.Endianness, this.m_DeviceAddress, bw);
			GenericBitConverter.WriteUInt8(this.Image.Endianness, this.m_FunctionCode, bw);
			GenericBitConverter.WriteUInt8(this.Image.Endianness, this.m_DataLen, bw);
			GenericBitConverter.WriteUInt16(this.Image.Endianness, this.m_DataStartOffset, bw);
		}

		/// <summary>
		/// The five bytes in the order Write gives them (236's current group base declares it).
		/// </summary>
		public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
		{
			this.m_DeviceAddress = GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
			this.m_FunctionCode = GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
			this.m_DataLen = GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
			this.m_DataStartOffset = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
		}
		#endregion
	}
}
