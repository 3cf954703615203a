using RALROVO.SharkPLC.Compiler.STLib;
using System;
using System.Diagnostics;

namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel
{
	/// <summary>
	/// Class representing a declared array section in a protocol block
	/// </summary>
	[DebuggerDisplay("{Name}, Data = {Value}")]
	internal sealed class ByteArraySection : BlockSection
	{
		#region Properties

		/// <summary>
		/// Get the byte offset of the first byte in the block buffer
		/// </summary>
		private ushort BufferOffset => (ushort)(2 * ElementOffset);

		/// <summary>
		/// Buffer offset counts two bytes per element, e.g. element offset 3 starts at byte 6;
		/// length is the block type's byte size.
		/// </summary>
		public ReadOnlyMemory<byte> Value => Parent.Slice(BufferOffset, Parent.TypeByteSize);

		private Memory<byte> m_ValueToWrite = Memory<byte>.Empty;
		/// <summary>
		/// IsWritePending is raised only when the value switches between empty and non-empty, not
		/// when one pending value replaces another.
		/// </summary>
		public Memory<byte> ValueToWrite { get => m_ValueToWrite; set { var doNotify = value.IsEmpty && !m_ValueToWrite.IsEmpty || m_ValueToWrite.IsEmpty && !value.IsEmpty;  ChangeProperty(ref m_ValueToWrite, value);  if (doNotify) RaisePropertyChanged(nameof(IsWritePending)); } }
		public override bool IsWritePending => !m_ValueToWrite.IsEmpty;

		#endregion

		#region C'Tor

		public ByteArraySection(DataBlock parent, ushort offset) : base(parent, offset) { }

		#endregion

		#region Methods

		public override void OnDataChanged() => RaisePropertyChanged(nameof(Value));
		public override void OnWriteProcessed()
		{
			// Clearing the pending value also drops IsWritePending once a write is confirmed.
			ValueToWrite = Memory<byte>.Empty;
			IsWriteProcessed = false;
		}
		#endregion
	}
}
