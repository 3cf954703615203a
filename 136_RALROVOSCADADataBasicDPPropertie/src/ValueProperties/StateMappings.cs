using System;
using System.Collections.Generic;

using RALROVO.Core;
using RALROVO.Core.Utility;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	/// <summary>
	/// Defines a StateMapping (used for analog->text conversions)
	/// </summary>
	[SerializationGuid("6532001F-B3CA-410f-8341-3BEFDC464B6A")]
	public struct StateMapping
		: IRalrovoSerializable
	{
		/// <summary>
		/// Empty value.
		/// </summary>
		public static readonly StateMapping Empty = new StateMapping();

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="andMask">The AndMask.</param>
		/// <param name="nopMask">The NopMask.</param>
		/// <param name="text">The Text.</param>
		/// <param name="alarmState">If true, then the state maps to an alert.</param>
		public StateMapping(ulong andMask, ulong nopMask, string text, bool alarmState)
		{
			// Explicit constructors on a struct must assign every field, which is why all four are
			// set here.
			this.AndMask = andMask;
			this.NopMask = nopMask;
			this.Text = text;
			this.AlarmState = alarmState;
		}

		#region equality operators

		/// <summary>
		/// Equals operator.
		/// </summary>
		/// <param name="x">X.</param>
		/// <param name="y">Y.</param>
		/// <returns>If they are equal.</returns>
		public static bool operator ==(StateMapping x, StateMapping y)
		{
			// Text is compared ordinally and case-sensitively.
			return x.AlarmState == y.AlarmState &&
				x.AndMask == y.AndMask &&
				x.NopMask == y.NopMask &&
				x.Text == y.Text;
		}

		/// <summary>
		/// Unequals operator.
		/// </summary>
		/// <param name="x">X.</param>
		/// <param name="y">Y.</param>
		/// <returns>If they are not equal.</returns>
		public static bool operator !=(StateMapping x, StateMapping y)
		{
			return !(x == y);
		}

		#endregion

		/// <summary>
		/// Determines is a value fits a mapping.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>true, if the value fits the mapping.</returns>
		public bool ValueFits(ulong value)
		{
			// Bits set in NopMask are ignored; every other bit of value must equal AndMask. For
			// example, AndMask 0x4 and NopMask 0x1 match 0x4 and 0x5 but not 0x6.
			return (value | this.NopMask) == (this.AndMask | this.NopMask);
		}

		/// <summary>
		/// Produces the result of the standard algorithm (result = AndMask | (value & NopMask))
		/// </summary>
		/// <param name="value">The value to act on.</param>
		/// <returns>The result.</returns>
		public ulong ProduceMaskedOutput(ulong value)
		{
			// With AndMask 0x4, NopMask 0x3 and value 0xF, the result is 0x4 | 0x3 = 0x7.
			return this.AndMask | (value & this.NopMask);
		}

		/// <summary>
		/// Produces the inverted result of the standard algorithm (result = (~AndMask & ~NopMask) | (value & NopMask))
		/// </summary>
		/// <param name="value">The value to act on.</param>
		/// <returns>The result.</returns>
		public ulong ProduceInvertedMaskedOutput(ulong value)
		{
			// With AndMask 0x4, NopMask 0x3 and value 0x1, the result is (~0x4 & ~0x3) | 0x1,
			// which is every bit except 0x4, 0x2 and 0x1, plus 0x1.
			return (~this.AndMask & ~this.NopMask) | (value & this.NopMask);
		}

		#region Equals, ToString, GetHashCode

		/// <summary>
		/// Checks if the value is the same.
		/// </summary>
		/// <param name="obj">The value to check against.</param>
		/// <returns>true, if they are same.</returns>
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != typeof(StateMapping))
				return false;

			return this == (StateMapping)obj;
		}

		/// <summary>
		/// GetHashCode.
		/// </summary>
		/// <returns>The hashcode.</returns>
		public override int GetHashCode()
		{
			// The sum is computed unchecked and truncated to its low 32 bits. Text and AlarmState
			// are left out, which still agrees with ==.
			return (int)(AndMask + NopMask);
		}

		/// <summary>
		/// ToString.
		/// </summary>
		/// <returns>string.</returns>
		public override string ToString()
		{
			return String.Format("{0} [0x{1:X}|0x{2:X}|alr: {3}]", this.Text, this.AndMask, this.NopMask, this.AlarmState);
		}

		#endregion

		/// <summary>
		/// Gets/sets the AndMask.
		/// </summary>
		public ulong AndMask;

		/// <summary>
		/// Gets/sets the NopMask.
		/// </summary>
		public ulong NopMask;

		/// <summary>
		/// Gets/sets the Text.
		/// </summary>
		public string Text;

		/// <summary>
		/// Gets/sets whether or not this map indicates an alarm state.
		/// </summary>
		public bool AlarmState;

		#region IRalrovoSerializable Members

		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }
		public string DefaultName { get { return "stateMapping"; } }

		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
		{
			// AlarmState is stored as an attribute, so it has to be read before the child
			// elements, matching the write order.
			this.AlarmState = reader.ReadValueAsAttribute<bool>("http://dev.example/scada/basic-props", "alr", false);
			this.AndMask = reader.ReadValueAsElement<ulong>("http://dev.example/scada/basic-props", "and", 0x0);
			this.NopMask = reader.ReadValueAsElement<ulong>("http://dev.example/scada/basic-props", "nop", 0x0);
			// A missing text reads as "???" rather than null.
			this.Text = reader.ReadValueAsElement<string>("http://dev.example/scada/basic-props", "text", "???").InternSafe();
		}

		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
		{
			writer.WriteValueAsAttribute<bool>("http://dev.example/scada/basic-props", "alr", this.AlarmState);
			writer.WriteValueAsElement<ulong>("http://dev.example/scada/basic-props", "and", this.AndMask);
			writer.WriteValueAsElement<ulong>("http://dev.example/scada/basic-props", "nop", this.NopMask);
			writer.WriteValueAsElement<string>("http://dev.example/scada/basic-props", "text", this.Text);
		}

		#endregion
	}

	/// <summary>
	/// Holds a collection of mappings.
	/// </summary>
	[SerializationGuid("7A927CA8-F0B3-4c64-B4F4-410E04BFF24A")]
	public struct StateMappings
		: IRalrovoSerializable
	{
		/// <summary>
		/// Clones the struct. This is needed for histories so that the mappings are not
		/// unintentionally modified after they are placed in the history.
		/// </summary>
		/// <returns></returns>
		public StateMappings Clone()
		{
			// The array is copied element by element; since StateMapping is a struct, each entry
			// is copied too, though its strings are shared.
			StateMappings ret;
			if (this.Mappings != null)
			{
				int l = this.Mappings.Length;
				ret.Mappings = new StateMapping[l];
				for (int i = 0; i < l; i++)
					ret.Mappings[i] = this.Mappings[i];
			}
			else
				ret.Mappings = null;

			return ret;
		}

		/// <summary>
		/// Clone equality operator.
		/// </summary>
		/// <param name="x">X.</param>
		/// <param name="y">Y.</param>
		/// <returns>If they are equal.</returns>
		public static bool operator ==(StateMappings x, StateMappings y)
		{
			// Unlike StandardVisualPropertiesValue, this compares element by element and in order,
			// so the same mappings in a different order are unequal.
			if (x.Mappings == null && y.Mappings == null)
				return true;
			else if ((x.Mappings == null && y.Mappings != null) ||
					 (x.Mappings != null && y.Mappings == null))
				return false;
			else
			{
				int l;
				if ((l = x.Mappings.Length) == y.Mappings.Length)
				{
					for (int i = 0; i < l; i++)
					{
						if (x.Mappings[i] != y.Mappings[i]) return false;
					}
					return true;
				}
				else return false;
			}
		}

		/// <summary>
		/// Clone unequals operator.
		/// </summary>
		/// <param name="x">X.</param>
		/// <param name="y">Y.</param>
		/// <returns>If they are not equal.</returns>
		public static bool operator !=(StateMappings x, StateMappings y)
		{
			return !(x == y);
		}

		#region Equals, ToString, GetHashCode

		/// <summary>
		/// Checks if the value is the same.
		/// </summary>
		/// <param name="obj">The value to check against.</param>
		/// <returns>true, if they are same.</returns>
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != typeof(StateMappings))
				return false;

			return this == (StateMappings)obj;
		}

		/// <summary>
		/// GetHashCode.
		/// </summary>
		/// <returns>The hashcode.</returns>
		public override int GetHashCode()
		{
			// Only the length is used, which keeps the hash consistent with the element-wise ==.
			if (this.Mappings != null)
				return this.Mappings.Length;
			else
				return 0;
		}

		#endregion

		/// <summary>
		/// Gets/sets the array of StateMapping structures.
		/// </summary>
		public StateMapping[] Mappings;

		#region IRalrovoSerializable Members

		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }
		public string DefaultName { get { return "stateMappings"; } }

		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
		{
			// A missing list leaves Mappings as it was; an empty array is written as nothing and
			// therefore reads back as null.
			IList<StateMapping> mappings = reader.ReadListOfObjects<StateMapping>("http://dev.example/scada/basic-props", "m", "s");
			if (mappings != null)
			{
				this.Mappings = new StateMapping[mappings.Count];
				mappings.CopyTo(this.Mappings, 0);
			}
		}

		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
		{
			if (this.Mappings != null && this.Mappings.Length > 0)
				writer.WriteListOfObjects<StateMapping>("http://dev.example/scada/basic-props", "m", "s", this.Mappings);
		}

		#endregion
	}
}
