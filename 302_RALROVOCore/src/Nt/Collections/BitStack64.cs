using System;
using System.Runtime.CompilerServices;

namespace RALROVO.Core.Nt.Collections
{
	/// <summary>
	/// Stack of up to 64 flags packed into one long; bit i holds the flag pushed at depth i, so
	/// Depth ranges 0 to 64.
	/// </summary>
	public struct BitStack64
	{
		private long m_Value;

		private byte m_Depth;

		public byte Depth
		{
			get
			{
				return this.m_Depth;
			}
		}

		public long Value
		{
			get
			{
				return this.m_Value;
			}
			set
			{
				this.m_Value = value;
			}
		}

		/// <summary>
		/// Gets the flag at a specified index
		/// </summary>
		public bool Get(int index)
		{
			return BitFlags.Get(this.m_Value, index);
		}

		/// <summary>
		/// Sets the flag at a specified index
		/// </summary>
		public void Set(int index, bool value)
		{
			BitFlags.Set(ref this.m_Value, index, value);
		}

		/// <summary>
		/// Pushes a boolean on to the bitstack
		/// This sets the bit at the current depth to the specified boolean
		/// and increases the depth by one
		/// </summary>
		/// <param name="value"></param>
		public void Push(bool value)
		{
			// Depth 64 means all 64 bits are in use, so a further push would index past the long.
			if (this.m_Depth >= 64)
			{
				BitStack64.ThrowMaxDepth();
			}
			this.Set(this.m_Depth, value);
			this.m_Depth += 1;
		}

		/// <summary>
		/// Pops a boolean off the bit stack
		/// This decreases the depth by one,
		/// returning the value of the bit at the new depth
		/// </summary>
		public bool Pop()
		{
			if (this.m_Depth == 0)
			{
				// Popping at depth zero would wrap the byte depth to 255, so it throws instead.
				BitStack64.ThrowMaxDepth();
			}
			// Depth is lowered first because the top flag sits at index Depth minus one.
			this.m_Depth -= 1;
			return this.Get(this.m_Depth);
		}

		/// <summary>
		/// Sets the depth and value to 0
		/// </summary>
		public void Reset()
		{
			this.m_Value = 0L;
			this.m_Depth = 0;
		}

		private static void ThrowMaxDepth()
		{
			throw new InvalidOperationException("Operation would shift depth out of range");
		}

		/// <summary>
		/// Shifts the bitstack by the specified number of bits, adjusting the depth accordingly
		/// Returns the bitstack as it was before the shift
		/// </summary>
		public BitStack64 Shift(int tokenIndex)
		{
			// The struct is copied before any change, so the caller gets the pre-shift state even
			// when tokenIndex is zero.
			BitStack64 result = this;
			if (tokenIndex > 0)
			{
				// Example: depth 60 shifted by 5 gives 65, which exceeds the 64 available bits and
				// throws.
				if (tokenIndex + this.m_Depth > 64)
				{
					BitStack64.ThrowMaxDepth();
				}
				this.m_Depth = (byte)(this.m_Depth + tokenIndex);
				this.m_Value <<= tokenIndex;
			}
			else if (tokenIndex < 0)
			{
				tokenIndex = -tokenIndex;
				if (tokenIndex > this.m_Depth)
				{
					BitStack64.ThrowMaxDepth();
				}
				this.m_Depth = (byte)(this.m_Depth - tokenIndex);
				// Arithmetic right shift copies the sign bit, so if bit 63 was set, the vacated
				// high bits fill with ones rather than zeros.
				this.m_Value >>= tokenIndex;
			}
			return result;
		}
	}
}
