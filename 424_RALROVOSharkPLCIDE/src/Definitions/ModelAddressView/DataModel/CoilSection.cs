/*
 * Exposes one bit of its parent block's buffer as a nullable coil value and holds a pending bool
 * to write, raising IsWritePending only when a write is queued or cleared.
 */
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using System;
using System.Diagnostics;

namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel
{
	/// <summary>
	/// Class representing a declared coil section in a protocol block
	/// </summary>
	[DebuggerDisplay("{Name}, Data = {Value}, DataToWrite ={ValueToWrite}")]
	internal sealed class CoilSection : BlockSection
    {
		#region Properties
		/// <summary>
		/// Get the selected bit from the block buffer
		/// </summary>

		public bool? Value
		{
			get
			{
				// The byte index is the offset divided by eight, truncated by the cast, and bits
				// count from the least significant: offset 13 reads byte 1 with mask 1 << 5, which
				// is 0x20.
				var buffer = Parent.Slice((ushort)(ElementOffset / 8.0), 1);
				if (buffer.IsEmpty)
					return null;

				var value = buffer.Span[0];
				var mask = 1 << (ElementOffset % 8);
				return (value & mask) > 0;
			}
		}

		private bool? m_ValueToWrite;
		public bool? ValueToWrite { get => m_ValueToWrite; set { var doNotify = (!value.HasValue && m_ValueToWrite.HasValue) || value.HasValue && !m_ValueToWrite.HasValue; ChangeProperty(ref m_ValueToWrite, value); if (doNotify) RaisePropertyChanged(nameof(IsWritePending)); } }
		public override bool IsWritePending => ValueToWrite.HasValue;
		#endregion

		#region C'Tor 
		public CoilSection(DataBlock parent, ushort offset) : base(parent, offset) { }
		#endregion

		#region Methods

		public override void OnDataChanged() => RaisePropertyChanged(nameof(Value));
		/// <summary>
		/// IsWriteProcessed is reset before the pending value is cleared, so IsWritePending is the
		/// last notification to be raised.
		/// </summary>
		public override void OnWriteProcessed()
		{
			IsWriteProcessed = false;
            ValueToWrite = null;
		}

		/// <summary>
		/// When nothing is pending, returns false and sets valueToWrite to false.
		/// </summary>
		public bool TryGetValueToWrite(out bool valueToWrite)
		{
			valueToWrite = ValueToWrite ?? false;
			return ValueToWrite != null;
		}

		#endregion
	}
}
