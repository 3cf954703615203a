/*
 * Stores list items in a sequence of arrays instead of one contiguous array, so growing the list
 * never copies more than one segment. Every segment except the last holds exactly
 * m_MaxFragmentCapacity slots. Because of that, the indexer, GetIndexPosition, Insert, RemoveAt
 * and CopyTo find item k at segment k / m_MaxFragmentCapacity, offset k % m_MaxFragmentCapacity.
 * ResizeIfNeeded and ExpandBuffer keep that shape by first widening the last segment up to the
 * maximum and only then appending a new one, while m_Capacity tracks the total slot count. Insert
 * and RemoveAt shift items across segment boundaries one slot at a time, and BinarySearch and Sort
 * work purely through the indexer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.Collections
{
    public class SegmentedList<T> : IList<T>, IEnumerable, IList
    {
        /// <summary>
        /// Capacity and segment length given to the constructor; Initialize rebuilds the segments
        /// from these two values, both at construction and on Clear.
        /// </summary>
        private int m_InitialCapacity;
        private int m_InitialMaxFragmentCapacity;
        /// <summary>
        /// Length of every segment but the last, and the divisor in all index-to-position math;
        /// only Initialize assigns it, always from m_InitialMaxFragmentCapacity.
        /// </summary>
        private int m_MaxFragmentCapacity;

        /// <summary>
        /// Segments in list order; only the last may be shorter than m_MaxFragmentCapacity, and
        /// Initialize always adds at least one, which ResizeIfNeeded relies on when it reads the
        /// last entry.
        /// </summary>
        private List< T[] > m_Buffers;
        /// <summary>
        /// Sum of all segment lengths; m_Count never exceeds it.
        /// </summary>
        private int m_Capacity;
        private int m_Count;

        public int Capacity
        {
            get { return m_Capacity; }
        }

        /// <summary>
        /// Rejects maxFragmentCapacity below 4 and an initialCapacity of zero or less with
        /// ArgumentOutOfRangeException before allocating anything.
        /// </summary>
        public SegmentedList( int initialCapacity, int maxFragmentCapacity )
        {
            if ( maxFragmentCapacity < 4 )
            {
                throw new ArgumentOutOfRangeException( "maxFragmentCapacity" );
            }

            if ( initialCapacity <= 0 )
            {
                throw new ArgumentOutOfRangeException( "initialCapacity" );
            }

            m_InitialCapacity = initialCapacity;
            m_InitialMaxFragmentCapacity = maxFragmentCapacity;

            m_Buffers = new List< T[] >();
            Initialize();
        }

        /// <summary>
        /// Pre-allocates initialCapacity slots as full segments plus one remainder segment. For
        /// initialCapacity 2500 and maximum 1000, bufferCount = 2499 / 1000 = 2 and the last size
        /// is 1 + 2499 % 1000 = 500, giving segments of 1000, 1000 and 500. The -1/+1 form makes an
        /// exact multiple such as 2000 yield two full segments and no extra empty one.
        /// </summary>
        private void Initialize()
        {
            m_MaxFragmentCapacity = m_InitialMaxFragmentCapacity;
            m_Capacity = m_InitialCapacity;
            m_Count = 0;

            int bufferCount = ( m_InitialCapacity - 1 ) / m_MaxFragmentCapacity;
            int fragmenSize = 1 + ( m_InitialCapacity - 1 ) % m_MaxFragmentCapacity;

            for ( int i = 0; i <= bufferCount; i++ )
            {
                if ( i < bufferCount )
                {
                    m_Buffers.Add( new T [ m_MaxFragmentCapacity ] );
                }
                else
                {
                    m_Buffers.Add( new T[ fragmenSize ] );
                }
            }
        }

        /// <summary>
        /// Defaults to four preallocated slots in one segment, with segments allowed to grow to
        /// 1000 items.
        /// </summary>
        public SegmentedList()
            : this( 4, 1000 )
        {
        }

        #region IList<T> Members

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int IndexOf( T item )
        {
            throw new NotImplementedException();
        }

        public void Insert( int index, T item )
        {
            // Inserting at Count is an append, which CheckIndex would otherwise reject because it
            // only accepts 0 to Count - 1.
            if ( index == m_Count )
            {
                Add( item );
                return;
            }

            CheckIndex( index );

            // Capacity must grow before the shift, because the current last item moves into slot
            // m_Count.
            this.ResizeIfNeeded( 1 );

            int bufferPos;
            int pos;
            GetIndexPosition( index, out bufferPos, out pos );

            int lastElementBufferPos;
            int lastElementElementPos;
            // Position of slot m_Count, which the current last item moves into.
            GetIndexPosition( m_Count, out lastElementBufferPos, out lastElementElementPos );

            // Walks segments from last to first, so each carried item lands in a slot the previous
            // iteration already freed. With segment length 4, segments [a b c d][e f], Count 6 and
            // X inserted at 1: segment 1 shifts to [e e f], takes d into slot 0 to give [d e f],
            // segment 0 shifts to [a b b c], and X fills it as [a X b c].
            for ( int i = lastElementBufferPos; i >= bufferPos; i-- )
            {
                int startPos;
                if ( i == bufferPos )
                {
                    startPos = pos;
                }
                else
                {
                    startPos = 0;
                }

                int length;
                if ( i == lastElementBufferPos )
                {
                    length = lastElementElementPos - startPos;
                }
                else
                {
                    length = m_MaxFragmentCapacity - 1 - startPos;
                }

                // The carry must happen before the Array.Copy below, which overwrites slot
                // m_MaxFragmentCapacity - 1 of this segment.
                if ( i < lastElementBufferPos )
                {
                    m_Buffers[ i + 1 ][ 0 ] = m_Buffers[ i ][ m_MaxFragmentCapacity - 1 ];
                }

                if ( length > 0 )
                {
                    Array.Copy( m_Buffers[ i ], startPos, m_Buffers[ i ], startPos + 1, length );
                }


            }
            m_Buffers[ bufferPos ][ pos ] = item;
            m_Count++;
        }

        /// <summary>
        /// Maps a flat index to segment and offset; index 1003 with segment length 1000 gives
        /// segment 1, offset 3. This holds only while every earlier segment is full length.
        /// </summary>
        private void GetIndexPosition( int index, out int bufferIndex, out int elementIndex )
        {
            bufferIndex = index / m_MaxFragmentCapacity;
            elementIndex = index % m_MaxFragmentCapacity;
        }

        /// <summary>
        /// Shifts every later item one slot left and pulls each following segment's first item into
        /// the previous segment's last slot. The vacated final slot keeps its old value; only the
        /// lowered m_Count marks it unused.
        /// </summary>
        public void RemoveAt( int index )
        {
            CheckIndex( index );

            int firstElementBufferPos;
            int pos;
            GetIndexPosition( index, out firstElementBufferPos, out pos );

            int lastElementBufferPos;
            int lastElementElementPos;
            GetIndexPosition( m_Count - 1, out lastElementBufferPos, out lastElementElementPos );

            for ( int i = firstElementBufferPos; i <= lastElementBufferPos; i++ )
            {
                int startPos;
                if ( i == firstElementBufferPos )
                {
                    startPos = pos;
                }
                else
                {
                    startPos = 0;
                }

                // startPos now points at the first item to move, one past the removed slot or past
                // the slot the carry will refill.
                startPos++;

                int length;
                if ( i == lastElementBufferPos )
                {
                    length = lastElementElementPos - startPos + 1;
                }
                else
                {
                    length = m_MaxFragmentCapacity - startPos;
                }
                if ( length > 0 )
                {
                    Array.Copy( m_Buffers[ i ], startPos, m_Buffers[ i ], startPos - 1, length );
                }
                if ( i < lastElementBufferPos )
                {
                    // This runs after the copy, because the copy is what frees this last slot.
                    m_Buffers[ i ][ m_MaxFragmentCapacity - 1 ] = m_Buffers[ i + 1 ][ 0 ];
                }
            }

            m_Count--;
        }

        private void CheckIndex( int index )
        {
            if ( index < 0 || index >= m_Count )
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Bounds are checked against Count rather than Capacity, so preallocated slots past the
        /// end can't be read or written.
        /// </summary>
        public T this[ int index ]
        {
            get
            {
                if ( index >= 0 && index < m_Count )
                {
                    return m_Buffers[ index / m_MaxFragmentCapacity ][ index % m_MaxFragmentCapacity ];
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
            set
            {
                if ( index >= 0 && index < m_Count )
                {
                    m_Buffers[ index / m_MaxFragmentCapacity ][ index % m_MaxFragmentCapacity ] = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        #endregion

        #region ICollection<T> Members

        /// <summary>
        /// Count is raised before the write because the indexer setter rejects index m_Count.
        /// </summary>
        public void Add( T item )
        {
            ResizeIfNeeded( 1 );
            m_Count++;
            this[ m_Count - 1 ] = item;
        }

        /// <summary>
        /// Grows only when the request doesn't fit. A last segment shorter than the maximum is
        /// widened by four times the larger of the request and its length, capped at the maximum; a
        /// full one gets a new segment of min(4 × request, maximum). Adding to a full default list
        /// of 4 makes its segment 4 + min(16, 996) = 20 long. When fewer slots were added than
        /// requested, it recurses with the difference.
        /// </summary>
        private void ResizeIfNeeded( int numberOfNewItems )
        {
            if ( m_Count + numberOfNewItems > m_Capacity )
            {
                T [] lastBuffer = m_Buffers[ m_Buffers.Count - 1 ];
                int newItemsCount;
                if ( lastBuffer.Length < m_MaxFragmentCapacity )
                {
                    newItemsCount = Math.Min( 4 * Math.Max( numberOfNewItems, lastBuffer.Length ), m_MaxFragmentCapacity - lastBuffer.Length );
                    T[] newBuffer = new T [ lastBuffer.Length + newItemsCount ];
                    Array.Copy( lastBuffer, 0, newBuffer, 0, lastBuffer.Length );
                    // Capacity changes only by the growth, since the old segment's length is
                    // swapped out for the new one's.
                    m_Capacity = m_Capacity - lastBuffer.Length + newBuffer.Length;
                    m_Buffers[ m_Buffers.Count - 1 ] = newBuffer;
                }
                else
                {
                    newItemsCount = Math.Min( 4 * numberOfNewItems,m_MaxFragmentCapacity);
                    m_Capacity = m_Capacity + newItemsCount;
                    m_Buffers.Add( new T [ newItemsCount ] );
                }
                numberOfNewItems -= newItemsCount;
                if ( numberOfNewItems > 0 )
                {
                    ResizeIfNeeded( numberOfNewItems );
                }
            }
        }

        /// <summary>
        /// Grows just enough to fit newItemsCount more items. Each pass adds the remaining
        /// shortfall, limited to what the last segment can still take or to one full new segment.
        /// With Count 0, Capacity 4, maximum 1000 and a request of 2500, passes widen the segment
        /// to 1000, then add segments of 1000 and 500.
        /// </summary>
        public void ExpandBuffer( int newItemsCount )
        {
            while ( m_Count + newItemsCount > m_Capacity )
            {
                int numberofNewItemsPerIteration = m_Count + newItemsCount - m_Capacity;
                T[] lastBuffer =  m_Buffers.Count > 0 ? m_Buffers[ m_Buffers.Count - 1 ] : null ;
                if ( lastBuffer == null || lastBuffer.Length == m_MaxFragmentCapacity )
                {
                    numberofNewItemsPerIteration = Math.Min( m_MaxFragmentCapacity, numberofNewItemsPerIteration );
                    m_Buffers.Add( new T[ numberofNewItemsPerIteration ] );
                    m_Capacity += numberofNewItemsPerIteration;
                }
                else if ( lastBuffer.Length < m_MaxFragmentCapacity )
                {
                    numberofNewItemsPerIteration = Math.Min( m_MaxFragmentCapacity - lastBuffer.Length, numberofNewItemsPerIteration );
                    Array.Resize( ref lastBuffer, lastBuffer.Length + numberofNewItemsPerIteration );
                    m_Buffers[ m_Buffers.Count - 1 ] = lastBuffer;
                    m_Capacity += numberofNewItemsPerIteration;
                }
            }
        }

        /// <summary>
        /// Drops all segments and reallocates the initial layout, so capacity shrinks back to the
        /// constructor value.
        /// </summary>
        public void Clear()
        {
            m_Buffers.Clear();
            Initialize();
        }

        /// <summary>
        /// Not Implemented.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains( T item )
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Copies the Count items in order from arrayIndex on: earlier segments whole, the last one
        /// only up to the final item. Nothing is copied when Count is 0.
        /// </summary>
        public void CopyTo( T[] array, int arrayIndex )
        {
            if ( m_Count > 0 )
            {
                int bufferPos;
                int pos;
                GetIndexPosition( m_Count - 1, out bufferPos, out pos );

                for ( int index = 0; index <= bufferPos; index++ )
                {
                    if ( index < bufferPos )
                    {
                        m_Buffers[ index ].CopyTo( array, arrayIndex );
                        arrayIndex += m_Buffers[ index ].Length;
                    }
                    else
                    {
                        Array.Copy( m_Buffers[ index ], 0, array, arrayIndex, pos + 1 );
                    }
                }
            }
        }

        public int Count
        {
            get { return m_Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Not implemeted.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove( T item )
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IEnumerable<T> Members

        /// <summary>
        /// Reads the segments directly and stops after Count items, so unused slots at the end are
        /// never yielded.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            int currentPos = 0;
            foreach ( T[] buffer in m_Buffers )
            {
                foreach ( T item in buffer )
                {
                    if ( currentPos++ < m_Count )
                    {
                        yield return item;
                    }
                    else
                    {
                        yield break;
                    }
                }
            }
        }


        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Same walk as the generic enumerator, with items returned as object.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            int currentPos = 0;
            foreach ( T[] buffer in m_Buffers )
            {
                foreach ( T item in buffer )
                {
                    if ( currentPos++ < m_Count )
                    {
                        yield return item;
                    }
                    else
                    {
                        yield break;
                    }
                }
            }
        }

        #endregion

        #region IList Members

        /// <summary>
        /// Not Supported
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Add( object value )
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not Supported
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Contains( object value )
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not Supported.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int IndexOf( object value )
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The runtime type of value must equal T exactly, so an instance of a type derived from T
        /// is rejected with ArgumentException.
        /// </summary>
        public void Insert( int index, object value )
        {
            if ( value == null )
            {
                throw new ArgumentNullException( "value" );
            }

            if ( value.GetType() != typeof( T ) )
            {
                throw new ArgumentException( "this is a generic collection" );
            }

            Insert( index, (T) value );
        }

        public bool IsFixedSize
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Not Supported.
        /// </summary>
        /// <param name="value"></param>
        public void Remove( object value )
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The setter casts with (T), so a value of another type throws InvalidCastException.
        /// </summary>
        object IList.this[ int index ]
        {
            get
            {
                return this[ index ];
            }
            set
            {
                this[ index ] = (T) value;
            }
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Not Supported.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="index"></param>
        public void CopyTo( Array array, int index )
        {
            throw new NotImplementedException();
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        #endregion

        /// <summary>
        /// Binary search over a list already sorted by the same comparer. It returns a matching
        /// index or, when none exists, the bitwise complement of the insertion point: searching 7
        /// in [2, 5, 9] ends with lowerBound 2 and returns ~2 = -3.
        /// </summary>
        public int BinarySearch( T newValue, IComparer< T > comparer )
        {
            int lowerBound = 0;
            int upperBound = m_Count - 1;
            while (lowerBound <= upperBound)
            {
                int keyIndex = (upperBound + lowerBound)/2;
                T key = this[ keyIndex ];
                int comparisonResult = comparer.Compare(key, newValue);
                if (comparisonResult < 0 )
                {
                    // The user is to the right of center.
                    lowerBound = keyIndex + 1;                                
                } 
                else if (comparisonResult > 0)
                {
                    // The user is to the left of center.
                    upperBound = keyIndex - 1;                
                }
                else 
                {
                    return keyIndex; //found the number
                }
            }
            return ~lowerBound; //does not found the number
        }

        /// <summary>
        /// Reserves room for the whole sequence at once, so the Adds that follow don't regrow
        /// segment by segment; the sequence is enumerated twice, once by Count() and once by the
        /// loop.
        /// </summary>
        public void AddRange( System.Collections.Generic.IEnumerable<T> items )
        {
            ResizeIfNeeded( items.Count() );
            foreach ( T item in items )
            {
                Add( item );
            }
        }

        /// <summary>
        /// Sorts the elements in this segmented list
        /// </summary>
        /// <param name="comparer"></param>
        public void Sort( IComparer<T> comparer )
        {
            // Shell sort: gaps start at Count / 2 and halve down to 1, and each pass is an
            // insertion sort over items that far apart. It sorts in place through the indexer and
            // does not keep equal items in their original order.
            for ( int gap = Count / 2; gap > 0; gap = gap / 2 )
            {
                for ( int i = 0; i < m_Count - gap; i++ )
                {
                    int j = i + gap;
                    T item = this[ j ];
                    for ( ; j >= gap && comparer.Compare( this[ j - gap ], item ) > 0; j -= gap )
                    {
                        this[ j ] = this[ j - gap ];
                    }
                    this[ j ] = item;
                }
            }
        }

        #region TestSupport

        /// <summary>
        /// Returns the live segment list, so changes made through it bypass the Count and Capacity
        /// bookkeeping.
        /// </summary>
        public List<T[]> Buffers_TestSupport_DoNotMakePublic
        {
            get { return m_Buffers; }
        }


        #endregion
    }
}
