/*
 * Holds one exception entry of a time program: a 32-bit From–To range paired with a Value. Each
 * setter raises a property-change notification through the base class. Clone copies all three
 * fields into a new object, and Equals and GetHashCode cover all three.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
	public class ScheduleExceptionDefinition<T> : PropertyChangedNotifierBase, ICloneable, IEquatable<ScheduleExceptionDefinition<T>>
	{
		private uint m_From;

		private uint m_To;

		private T m_Value;

		public uint From
		{
			get
			{
				return m_From;
			}
			set
			{
				DoPropertyChange(ref m_From, "From", value);
			}
		}

		public uint To
		{
			get
			{
				return m_To;
			}
			set
			{
				DoPropertyChange(ref m_To, "To", value);
			}
		}

		public T Value
		{
			get
			{
				return m_Value;
			}
			set
			{
				DoPropertyChange(ref m_Value, "Value", value);
			}
		}

		public object Clone()
		{
			return new ScheduleExceptionDefinition<T>
			{
				From = From,
				To = To,
				Value = Value
			};
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ScheduleExceptionDefinition<T>);
		}

		public override int GetHashCode()
		{
			// The three parts are combined with XOR, and a null Value contributes 0. For example,
			// From 5 and To 5 cancel to 0, which leaves only Value's hash.
			return From.GetHashCode() ^ To.GetHashCode() ^ (Value?.GetHashCode() ?? 0);
		}

		public bool Equals(ScheduleExceptionDefinition<T> other)
		{
			if (!(other != null) || other.From != From || other.To != To)
			{
				return false;
			}
			return EqualityComparer<T>.Default.Equals(other.Value, Value);
		}
	}
}
