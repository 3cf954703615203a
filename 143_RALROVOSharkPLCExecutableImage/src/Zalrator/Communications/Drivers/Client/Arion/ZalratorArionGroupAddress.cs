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
		public ZalratorArionGroupAddress(SharkExecutableImage image, byte deviceAddress, byte functionCode, ushort dataStartOffset, byte dataLen)
			: base(image)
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
			GenericBitConverter.WriteUInt8(this.m_Image.Endianness, this.m_DeviceAddress, bw);
			GenericBitConverter.WriteUInt8(this.m_Image.Endianness, this.m_FunctionCode, bw);
			GenericBitConverter.WriteUInt8(this.m_Image.Endianness, this.m_DataLen, bw);
			GenericBitConverter.WriteUInt16(this.m_Image.Endianness, this.m_DataStartOffset, bw);
		}
		#endregion
	}
}
