/*
 * Holds one schedule entry of a time program: a 16-bit From point paired with a Value. Each setter
 * raises a property-change notification through the base class, and copying and equality use both
 * fields.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
	public class ScheduleDefinition<T> : PropertyChangedNotifierBase, ICloneable, IEquatable<ScheduleDefinition<T>>
	{
		private ushort m_From;

		private T m_Value;

		public ushort From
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
			return new ScheduleDefinition<T>
			{
				From = From,
				Value = Value
			};
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ScheduleDefinition<T>);
		}

		public override int GetHashCode()
		{
			// A null Value contributes 0, so From alone then decides the hash.
			return From.GetHashCode() ^ (Value?.GetHashCode() ?? 0);
		}

		public bool Equals(ScheduleDefinition<T> other)
		{
			if (!(other != null) || other.From != From)
			{
				return false;
			}
			return EqualityComparer<T>.Default.Equals(other.Value, Value);
		}
	}
}
