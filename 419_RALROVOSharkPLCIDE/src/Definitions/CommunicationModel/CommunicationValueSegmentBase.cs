using System;
using System.Collections.Generic;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
	/// <summary>
	/// A part of a communication value: the sub-value of the owner's value at Offset (Length bytes
	/// of Type), at Depth levels below the root and, inside bit flags, at ValueIndex. The owner keeps
	/// its segments sorted by offset, depth and value index.
	/// </summary>
	public abstract class CommunicationValueSegmentBase<TOwner, TSelf> : PropertyChangedNotifierBase, ICommunicationValueSegment
		where TOwner : CommunicationValueBase<TSelf, TOwner>
		where TSelf : CommunicationValueSegmentBase<TOwner, TSelf>
	{
		private readonly TOwner m_Owner;
		private readonly ITypeDefinition m_Type;
		private readonly int m_Offset;
		private readonly int m_Depth;
		private readonly int m_ValueIndex;
		private Value m_Value;
		private Value m_ValueToWrite;

		protected CommunicationValueSegmentBase(TOwner owner, int offset, ITypeDefinition type, int depth, int valueIndex)
		{
			m_Owner = owner;
			m_Offset = offset;
			m_Type = type;
			m_Depth = depth;
			m_ValueIndex = valueIndex;
		}

		public TOwner Owner => m_Owner;

		ICommunicationValueNode ICommunicationValueSegment.Owner => m_Owner;

		public Value Value => m_Value;

		public Value ValueToWrite
		{
			get => m_ValueToWrite;
			set => DoPropertyChange(ref m_ValueToWrite, nameof(ValueToWrite), value);
		}

		public int Offset => m_Offset;

		public int Length => m_Type?.Size ?? 0;

		public int Depth => m_Depth;

		public int ValueIndex => m_ValueIndex;

		public ITypeDefinition Type => m_Type;

		/// <summary>
		/// Sets the read value; with writeToChildren, the owner's segments inside this one get
		/// their parts of it.
		/// </summary>
		public void SetValue(Value value, bool writeToChildren = true)
		{
			DoPropertyChange(ref m_Value, nameof(Value), value);

			if (!writeToChildren || m_Owner == null)
			{
				return;
			}

			foreach (var segment in m_Owner.SubValues)
			{
				if (ReferenceEquals(segment, this) || !Contains(segment))
				{
					continue;
				}

				segment.SetValue(value == null ? null : FindSubValue(value, segment.Offset, segment.Type, segment.Depth - m_Depth, segment.ValueIndex), false);
			}
		}

		public bool TryGetValueToWrite(out Value valueToWrite, List<ICommunicationValueSegment> sourcedSegments = null)
		{
			var segments = m_Owner.SubValues;
			int idx = 0;
			// Skips the segments before this one, then composes from this one's own.
			while (idx < segments.Length && !Contains(segments[idx]))
			{
				idx++;
			}

			return TryGetValueToWrite(segments, ref idx, out valueToWrite, sourcedSegments);
		}

		/// <summary>
		/// The value to write for this segment: its own ValueToWrite, or else its read value with the
		/// values to write of the segments inside it (segments[idx] onwards, sorted) put in. idx is left
		/// after the last segment inside this one. False when nothing inside it is to be written.
		/// </summary>
		public bool TryGetValueToWrite(ReadOnlySpan<TSelf> segments, ref int idx, out Value valueToWrite, List<ICommunicationValueSegment> sourcedSegments)
		{
			if (m_ValueToWrite != null)
			{
				while (idx < segments.Length && (ReferenceEquals(segments[idx], this) || Contains(segments[idx])))
				{
					idx++;
				}

				valueToWrite = m_ValueToWrite;
				sourcedSegments?.Add(this);
				return true;
			}

			var composed = m_Value;
			bool any = false;
			while (idx < segments.Length)
			{
				var segment = segments[idx];
				if (ReferenceEquals(segment, this))
				{
					idx++;
					continue;
				}

				if (!Contains(segment))
				{
					break;
				}

				idx++;
				if (segment.TryGetValueToWrite(segments, ref idx, out var subValue, sourcedSegments))
				{
					// Without a read value there is nothing to put the part into.
					if (composed == null)
					{
						continue;
					}

					composed = ReplaceSubValue(composed, subValue, segment.Offset, segment.Type, segment.Depth - m_Depth, segment.ValueIndex);
					any = true;
				}
			}

			valueToWrite = any ? composed : null;
			return any;
		}

		/// <summary>
		/// Whether the segment lies inside this one: within its bytes and deeper.
		/// </summary>
		private bool Contains(TSelf segment)
		{
			return segment.Depth > m_Depth
			       && segment.Offset >= m_Offset
			       && segment.Offset + segment.Length <= m_Offset + Length;
		}

		/// <summary>
		/// The sub-value at offset, of the type's size, depth levels below value (the owner's
		/// search, from this segment's value).
		/// </summary>
		private static Value FindSubValue(Value value, int offset, ITypeDefinition type, int depth, int valueIndex)
		{
			var size = type.Size;
			int level = 0;
			while (value != null)
			{
				var subs = value.SubData;
				if (subs == null || subs.Length == 0)
				{
					return null;
				}

				int i = FindChild(subs, offset, size);
				if (i < 0)
				{
					return null;
				}

				var found = subs[i];
				level++;
				if (found.Offset == offset && found.Type.Size == size && level == depth)
				{
					if (value.Type is IBitFlagsType)
					{
						return subs.Length <= valueIndex ? null : subs[valueIndex];
					}

					return found;
				}

				value = found;
			}

			return null;
		}

		/// <summary>
		/// A copy of value with the sub-value that FindSubValue finds replaced by part; value itself
		/// when there is no such sub-value.
		/// </summary>
		private static Value ReplaceSubValue(Value value, Value part, int offset, ITypeDefinition type, int depth, int valueIndex)
		{
			if (depth <= 0 || value.SubData == null || value.SubData.Length == 0)
			{
				return value;
			}

			var subs = value.SubData;
			int i = FindChild(subs, offset, type.Size);
			if (i < 0)
			{
				return value;
			}

			var found = subs[i];
			Value replaced;
			if (depth == 1 && found.Offset == offset && found.Type.Size == type.Size)
			{
				if (value.Type is IBitFlagsType)
				{
					if (subs.Length <= valueIndex)
					{
						return value;
					}

					i = valueIndex;
				}

				replaced = part;
			}
			else
			{
				replaced = ReplaceSubValue(found, part, offset, type, depth - 1, valueIndex);
			}

			if (ReferenceEquals(replaced, subs[i]))
			{
				return value;
			}

			var newSubs = (Value[])subs.Clone();
			newSubs[i] = replaced;
			return Value.Create(newSubs, value.Type, value.Data, value.Offset);
		}

		/// <summary>
		/// The first sub-value that starts at or before offset and ends at or after offset + size.
		/// </summary>
		private static int FindChild(Value[] subs, int offset, int size)
		{
			for (int i = 0; i < subs.Length; i++)
			{
				var sub = subs[i];
				if (sub.Offset > offset)
				{
					break;
				}

				if (sub.Offset + sub.Type.Size >= offset + size)
				{
					return i;
				}
			}

			return -1;
		}
	}
}
