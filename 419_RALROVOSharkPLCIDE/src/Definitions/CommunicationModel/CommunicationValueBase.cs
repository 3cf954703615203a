using System;
using System.Collections.Generic;
using RALROVO.Core.Collections;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
	/// <summary>
	/// Provides the base functionality for communication values.
	/// </summary>
	public abstract class CommunicationValueBase<TSegment, TSelf> : PropertyChangedNotifierBase, ICommunicationValueNode
		where TSegment : CommunicationValueSegmentBase<TSelf, TSegment>
		where TSelf : CommunicationValueBase<TSegment, TSelf>
	{
		protected TSegment m_RootSegment;
		private DateTime m_LastCommunicated;

		/// <summary>
		/// Gets the deep list of (simple) communicated values.
		/// </summary>
		protected ListBuffer<TSegment> m_SubValues;

		/// <summary>
		/// Gets the type definition.
		/// </summary>
		public abstract ITypeDefinition Type { get; }

		/// <summary>
		/// Gets the sub-value list.
		/// </summary>
		public ReadOnlySpan<TSegment> SubValues
		{
			get => m_SubValues.AsSpan();
		}
		
		/// <summary>
		/// Gets the sub-value list.
		/// </summary>
		public IReadOnlyList<TSegment> SubValuesList
		{
			get => m_SubValues.AsSegment();
		}

		/// <summary>
		/// The last communication time.
		/// </summary>
		public DateTime LastCommunicated
		{
			get => m_LastCommunicated;
		}

		/// <summary>
		/// Gets the root segment.
		/// </summary>
		public TSegment RootSegment
		{
			get => m_RootSegment;
		}

		ICommunicationValueSegment ICommunicationValueNode.RootSegment
		{
			get => m_RootSegment;
		}

		IReadOnlyList<ICommunicationValueSegment> ICommunicationValueNode.SubValuesList
		{
			get => m_SubValues.AsCastedSegment<ICommunicationValueSegment, TSegment>();
		}

		/// <summary>
		/// Creates the communication value.
		/// </summary>
		/// <param name="initialSize">The initial buffer size.</param>
		public CommunicationValueBase(int initialSize = 0)
		{
			m_SubValues = new ListBuffer<TSegment>(initialSize);
		}

		/// <summary>
		/// Tries to get the current value to write.
		/// </summary>
		/// <param name="valueToWrite">The value to write.</param>
		/// <param name="sourcedSegments">Optional list to collect segments with updated values.</param>
		/// <returns>True if successful, false otherwise.</returns>
		public Boolean TryGetValueToWrite(out Value valueToWrite, List<ICommunicationValueSegment> sourcedSegments = null)
		{
			var readOnlySpan = SubValues;
			int idx = 0;

			return RootSegment.TryGetValueToWrite(readOnlySpan, ref idx, out valueToWrite, sourcedSegments);
		}

        /// <summary>
        /// Sets the root value first so the LastCommunicated notification follows the new value.
        /// </summary>
        public virtual void UpdateReadValue(Value value, DateTime timeStamp)
        {
            RootSegment.SetValue(value, true);
            DoPropertyChange(ref m_LastCommunicated, nameof(LastCommunicated), timeStamp);
        }

        protected abstract TSegment CreateSegmentNode(TSelf owner, int offset, ITypeDefinition type, int depth, int valueIndex);

		/// <summary>
		/// Creates a node.
		/// </summary>
		/// <param name="createIfNotPresent">True if the node shall be created if not present.</param>
		/// <param name="offset">The node offset.</param>
		/// <param name="type">The node type definition.</param>
		/// <param name="depth">The node depth.</param>
		/// <param name="valueIndex">The value index.</param>
		/// <returns>The leaf node item.</returns>
		public TSegment GetCreateSegmentNode(Boolean createIfNotPresent, ITypeDefinition type, Int32 offset, Int32 depth, Int32 valueIndex)
		{
			// Segments are kept sorted by offset, then depth, then value index; the binary search
			// and the insert position rely on that order.
			TSegment ret;
			var size = type.Size;
			lock (m_SubValues)
			{
				// Do the binary search...
				ReadOnlySpan<TSegment> span = m_SubValues.AsSpan();
				int minVal = 0;
				int maxVal = span.Length - 1;

				while (minVal <= maxVal)
				{
					int midVal = minVal + ((maxVal - minVal) / 2);
					var curItem = span[midVal];

					if (curItem.Offset == offset)
					{
						if (curItem.Depth == depth)
						{
							if (curItem.ValueIndex == valueIndex)
							{
								return curItem;
							}
							else
							{
								if (curItem.ValueIndex < valueIndex)
								{
									minVal = midVal + 1;
								}
								else
								{
									maxVal = midVal - 1;
								}
							}
						}
						else
						{
							if (curItem.Depth < depth)
							{
								minVal = midVal + 1;
							}
							else
							{
								maxVal = midVal - 1;
							}
						}
					}
					else
					{
						if (curItem.Offset < offset)
						{
							minVal = midVal + 1;
						}
						else
						{
							maxVal = midVal - 1;
						}
					}
				}

				// On a miss, minVal is the insertion point that keeps the sort order.
				if (!createIfNotPresent)
				{
					return default;
				}

				ret = CreateSegmentNode((TSelf)this, offset, type, depth, valueIndex);

				// Insertion happens under the lock, so concurrent callers cannot add the same key
				// twice.
				m_SubValues.Insert(minVal, ret);
            }

            // Filling the new segment from the current root value happens outside the lock; a
            // segment created before any read has no value.
            Value value = RootSegment.Value;

            if (value != null)
            {
                var findSimpleValue = FindSimpleValue(value, offset, type, depth, valueIndex);

                ret.SetValue(findSimpleValue, false);
            }

			return ret;
		}

		/// <summary>
		/// Walks down the value tree one level per loop, choosing the first child that starts at or
		/// before the offset and ends at or after offset plus size. For example, offset 4 with size
		/// 2 matches a child at offset 0 of size 8, and the search continues inside it.
		/// </summary>
		private static Value FindSimpleValue(Value value, Int32 offset, ITypeDefinition type, Int32 depth, Int32 valueIndex)
		{
			Int32 size = type.Size;

			Int32 subCtr = 0;
			while (true)
			{
				if (value == null)
				{
					return null;
				}

				var subs = value.SubData;
				if (subs == null || subs.Length == 0)
				{
					return null;
				}

				Value found = null;

				Int32 i = 0;
				for (; i < subs.Length; i++)
				{
					var sub = subs[i];
					if (sub.Offset > offset)
					{
						break;
					}

					if (sub.Offset + sub.Type.Size >= offset + size)
					{
						found = sub;
						subCtr++;
						break;
					}
				}

				// A match needs the exact offset and size, found at the level given by depth; a
				// larger enclosing value only narrows the search.
				if (found != null && found.Offset == offset && found.Type.Size == size && subCtr == depth)
				{
					// Bit-flag values select the child by valueIndex instead of by offset, and an
					// index beyond the children gives null.
					if (value.Type is IBitFlagsType)
					{
						if (subs.Length <= valueIndex)
						{
							return null;
						}

						found = subs[valueIndex];
						i = valueIndex;
					}

					return found;
				}

				value = found;
			}
		}
	}
}
