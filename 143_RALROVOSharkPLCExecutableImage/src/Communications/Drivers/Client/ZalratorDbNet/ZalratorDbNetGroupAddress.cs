/*
 * Serializes a DB.Net group's target device and variable selection into an image part and reads it
 * back, with every field in the image's endianness. Write and Read share one layout: the device
 * address byte, the password as four bytes and the function byte. The Variable function then adds
 * the wid and the variable type byte, and the matrix types add four more 16-bit fields. Any other
 * function value ends the record after the function byte.
 */
using System;
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.ZalratorDbNet
{
	public class ZalratorDbNetGroupAddress : GroupAddress
	{
		#region Private members
		private byte m_DeviceAddress;
		private UInt32 m_DevicePassword;
		private ZalratorDbNetFunction m_Function;
		private UInt16 m_Wid;
		private ZalratorDbnetVariableType m_VariableType;
		private UInt16 m_Column;
		private UInt16 m_Row;
		private UInt16 m_ColumnCount;
		private UInt16 m_RowCount;
		#endregion

		/// <summary>
		/// Stores every argument as given, even the wid, type and matrix fields that Write skips
		/// for the chosen function or type.
		/// </summary>
		public ZalratorDbNetGroupAddress(VariableGroup group, byte deviceAddress, UInt32 devicePassword, ZalratorDbNetFunction function, UInt16 wid, ZalratorDbnetVariableType variableType, UInt16 column, UInt16 row, UInt16 columnCount, UInt16 rowCount)
			: base(group)
		{
			this.m_DeviceAddress = deviceAddress;
			this.m_DevicePassword = devicePassword;
			this.m_Function = function;
			this.m_Wid = wid;
			this.m_VariableType = variableType;
			this.m_Column = column;
			this.m_Row = row;
			this.m_ColumnCount = columnCount;
			this.m_RowCount = rowCount;
		}

		#region Re-/Write
		/// <summary>
		/// Worked sizes: Memory gives 1+4+1 = 6 bytes, Variable with Integer gives 6+2+1 = 9 bytes,
		/// and Variable with MatrixFloat gives 9+8 = 17 bytes.
		/// </summary>
		public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
		{
			GenericBitConverter.WriteUInt8(this.Image.Endianness, this.m_DeviceAddress, bw);
			GenericBitConverter.WriteUInt32(this.Image.Endianness, this.m_DevicePassword, bw);
			// The enum is narrowed to a byte, so only its low eight bits are stored; every defined
			// value fits.
			GenericBitConverter.WriteUInt8(this.Image.Endianness, (Byte)this.m_Function, bw);
			switch (this.m_Function)
			{
				case ZalratorDbNetFunction.Variable:
					{
						GenericBitConverter.WriteUInt16(this.Image.Endianness, this.m_Wid, bw);
						GenericBitConverter.WriteUInt8(this.Image.Endianness, (Byte)this.m_VariableType, bw);
						// Integer, Long and Float write nothing after the type byte.
						switch (this.m_VariableType)
						{
							case (ZalratorDbnetVariableType.MatrixInteger):
							case (ZalratorDbnetVariableType.MatrixLong):
							case (ZalratorDbnetVariableType.MatrixFloat):
								{
									GenericBitConverter.WriteUInt16(this.Image.Endianness, this.m_Column, bw);
									GenericBitConverter.WriteUInt16(this.Image.Endianness, this.m_Row, bw);
									GenericBitConverter.WriteUInt16(this.Image.Endianness, this.m_ColumnCount, bw);
									GenericBitConverter.WriteUInt16(this.Image.Endianness, this.m_RowCount, bw);
								}
								break;
						}
					}
					break;
			}
		}

		/// <summary>
		/// Must consume exactly the bytes Write produced, in the same order, or later reads from
		/// the stream start at the wrong position.
		/// </summary>
		public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
		{
			this.m_DeviceAddress = GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
			this.m_DevicePassword = GenericBitConverter.ReadUInt32(this.Image.Endianness, br);
			// The byte is cast with no range check, so a value that matches no case ends the
			// record here.
			this.m_Function = (ZalratorDbNetFunction)GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
			switch (this.m_Function)
			{
				case ZalratorDbNetFunction.Variable:
					{
						this.m_Wid = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
						this.m_VariableType = (ZalratorDbnetVariableType)GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
						// For non-matrix types the column, row and count fields keep whatever
						// values they already held.
						switch (this.m_VariableType)
						{
							case (ZalratorDbnetVariableType.MatrixInteger):
							case (ZalratorDbnetVariableType.MatrixLong):
							case (ZalratorDbnetVariableType.MatrixFloat):
								{
									this.m_Column = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
									this.m_Row = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
									this.m_ColumnCount = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
									this.m_RowCount = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
								}
								break;
						}
					}
					break;
			}
		}
		#endregion

	}
}
