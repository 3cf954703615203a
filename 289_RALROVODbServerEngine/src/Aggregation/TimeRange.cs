/*
 * Computes aggregates of stored time-series samples over one inclusive UTC window, optionally
 * filling gaps at and between its borders. A caller first marks the indexes of samples that fall
 * into the window through MarkValueIndex, then calls PrepareInterpolation to fix border points
 * from neighbouring samples. Each aggregate hands a closure to ScanRelevantElements, either
 * directly or through GetValuesInterpolation. The scan turns marked samples and gaps into segments
 * clipped to the window by ClipLine and passes each segment of one or two points to the closure,
 * which ends the scan by returning false. DataQuality reads the covered time stored by
 * ComputeDataContent.
 */
using System;
using System.Collections.Generic;

using RALROVO.Core.Collections;

using RALROVO.Db.Server.DataStorage;
using RALROVO.Db.Server.Shared;


namespace RALROVO.Db.Server.Engine.Aggregation
{
    public class TimeRange
    {
        /// <summary>
        /// Kept only to be returned by Flag; no logic in this class reads it.
        /// </summary>
        private readonly int m_Flag;

        /// <summary>
        /// Both window bounds are inclusive: IsInside accepts a stamp equal to either one.
        /// </summary>
        private readonly DateTime m_UtcBegin;
        private readonly DateTime m_UtcEnd;

        private readonly InterpolationType m_Interpolation;
        /// <summary>
        /// Largest gap allowed between a window edge and a sample used to fill it; beyond it,
        /// neighbour searches stop and borders fall back to the default value.
        /// </summary>
        private readonly TimeSpan m_MaxNeighborDistance;
        /// <summary>
        /// Value used for border points and gap points that cannot be derived from samples.
        /// </summary>
        private readonly double m_DefaultValue;

        /// <summary>
        /// Stays -1 until the first MarkValueIndex call; the indexes refer to the list later passed
        /// to the aggregates.
        /// </summary>
        private int m_StartIndex;  // included
        private int m_LastIndex;   // included

        /// <summary>
        /// Border points at UtcBegin and UtcEnd set by PrepareInterpolation; ScanRelevantElements
        /// reads them only when interpolation is on, so they must be prepared before such an
        /// aggregate runs.
        /// </summary>
        private TimeValue m_Begin;
        private TimeValue m_End;

        /// <summary>
        /// Window time covered by clipped segments, stored by ComputeDataContent and read by
        /// DataQuality.
        /// </summary>
        private TimeSpan m_DataContent;

        public TimeRange( int flag,
                          DateTime utcBegin, DateTime utcEnd,
                          InterpolationType interpolation, TimeSpan maxNeighborDistance, double defaultValue )
        {
            this.m_Flag = flag;

            this.m_UtcBegin = utcBegin;
            this.m_UtcEnd = utcEnd;

            this.m_Interpolation = interpolation;
            this.m_MaxNeighborDistance = maxNeighborDistance;
            this.m_DefaultValue = defaultValue;

            // The -1 sentinel keeps Evaluation false and ValuesCount zero until a sample is
            // marked.
            this.m_StartIndex = -1;
            this.m_LastIndex = -1;
        }


        internal int Flag { get { return m_Flag; } }


        internal bool WithInterpolation
        {
            get { return m_Interpolation != InterpolationType.None; }
        }


        private static bool IsInterpolation( InterpolationType mode )
        {
            return mode != InterpolationType.None;
        }


        internal DateTime UtcBegin { get { return m_UtcBegin; } }
        internal DateTime UtcEnd { get { return m_UtcEnd; } }


        /// <summary>
        /// Touching counts as overlap: a window ending at 10:00 overlaps a span starting at 10:00.
        /// The result is exactly the negation of IsOutside.
        /// </summary>
        internal bool IsOverlap( DateTime timeFrom, DateTime timeTo )
        {
            if ( m_UtcEnd  < timeFrom ) return false;
            if ( timeTo   < m_UtcBegin ) return false;

            return true;
        }


        internal bool IsInside( DateTime stamp )
        {
            return ( m_UtcBegin <= stamp ) && ( stamp <= m_UtcEnd );
        }


        /// <summary>
        /// True only when the whole span lies within the window, edges included.
        /// </summary>
        internal bool IsInside( DateTime timeFrom, DateTime timeTo )
        {
            return ( m_UtcBegin <= timeFrom ) && ( timeTo <= m_UtcEnd );
        }


        internal bool IsOutside( DateTime timeFrom, DateTime timeTo )
        {
            return ( timeTo < m_UtcBegin ) || ( m_UtcEnd < timeFrom );
        }


        internal int StartIndex { get { return m_StartIndex; } }

        internal bool Evaluation { get { return m_StartIndex >= 0; } }


        /// <summary>
        /// The first call sets StartIndex and LastIndex to the same index; later calls can only
        /// raise LastIndex. Marking 5, then 3, then 8 gives StartIndex 5 and LastIndex 8, so
        /// indexes must arrive in ascending order for StartIndex to be the lowest.
        /// </summary>
        internal void MarkValueIndex( int valueIndex )
        {
            if ( m_StartIndex == -1 )
            {
                m_StartIndex = valueIndex;
                m_LastIndex = valueIndex;
            }

            if ( valueIndex > m_LastIndex )
            {
                m_LastIndex = valueIndex;
            }
        }


        /// <summary>
        /// Point at the sample's start time, used as the right end of a gap before the sample.
        /// </summary>
        private static TimeValue CreateByTimestamp( StoredValue item )
        {
            return new TimeValue( InterpolationState.Real,
                item.Timestamp, GetDouble( item.Value ), item.Interval );
        }


        /// <summary>
        /// Point at the sample's GoodThrough time, used as the left end of a gap after the sample.
        /// </summary>
        private static TimeValue CreateByGoodThrough( StoredValue item )
        {
            return new TimeValue( InterpolationState.Real,
                item.GoodThrough, GetDouble( item.Value ), item.Interval );
        }


        /// <summary>
        /// Walks backwards from StartIndex, skipping samples that begin after UtcBegin. The first
        /// sample covering UtcBegin yields a point stamped at UtcBegin with its value. The first
        /// sample ending before UtcBegin yields its GoodThrough point if it lies within
        /// m_MaxNeighborDistance; otherwise the search stops. On failure the out value has state
        /// None and a MinValue stamp.
        /// </summary>
        private bool GetLeftNeighbor( IList<StoredValue> scanValues, out TimeValue neighbor )
        {
            // Get value on the left side (preceding).
            for ( int iScanLeft = m_StartIndex; iScanLeft >= 0; --iScanLeft )
            {
                StoredValue scanValue = scanValues[ iScanLeft ];

                // Use preceding scan value if border is inside its covering interval.
                if ( ( scanValue.Timestamp <= m_UtcBegin ) && ( m_UtcBegin <= scanValue.GoodThrough ) )
                {
                    neighbor = new TimeValue( InterpolationState.Real,
                        m_UtcBegin, GetDouble( scanValue.Value ), scanValue.Interval );

                    return true;
                }

                // Use preceding scan value when it is close enough.
                if ( scanValue.GoodThrough < m_UtcBegin )
                {
                    // Example: GoodThrough 09:58, a distance of one minute and UtcBegin 10:00 give
                    // 09:59 < 10:00, so there is no neighbour and older samples are not tried.
                    if ( scanValue.GoodThrough.Add( m_MaxNeighborDistance ) < m_UtcBegin ) break;

                    neighbor = CreateByGoodThrough( scanValue );

                    return true;
                }
            }

            // Take default value when there is no good neighbour.
            neighbor = new TimeValue( InterpolationState.None, DateTime.MinValue, 0, new TimeSpan() );

            return false;
        }


        /// <summary>
        /// Mirror of GetLeftNeighbor: walks forward from LastIndex, skipping samples that end
        /// before UtcEnd. A sample covering UtcEnd yields a point stamped at UtcEnd; a sample
        /// starting after UtcEnd yields its start point if it lies within m_MaxNeighborDistance. On
        /// failure the stamp is MaxValue and the state None.
        /// </summary>
        private bool GetRightNeighbor( IList<StoredValue> scanValues, out TimeValue neighbor )
        {
            // Get value on the right side (subsequent).
            for ( int iScanRight = m_LastIndex; iScanRight < scanValues.Count; ++iScanRight )
            {
                StoredValue scanValue = scanValues[ iScanRight ];

                // Use subsequent scan value if border is inside its covering interval.
                if ( ( scanValue.Timestamp <= m_UtcEnd ) && ( m_UtcEnd <= scanValue.GoodThrough ) )
                {
                    neighbor = new TimeValue( InterpolationState.Real,
                        m_UtcEnd, GetDouble( scanValue.Value ), scanValue.Interval );

                    return true;
                }

                // Use subsequent scan value when it is close enough.
                if ( m_UtcEnd < scanValue.Timestamp )
                {
                    if ( m_UtcEnd.Add( m_MaxNeighborDistance ) < scanValue.Timestamp ) break;

                    neighbor = CreateByTimestamp( scanValue );

                    return true;
                }
            }

            // Take default value when there is no good neighbour.
            neighbor = new TimeValue( InterpolationState.None, DateTime.MaxValue, 0, new TimeSpan() );

            return false;
        }


        /// <summary>
        /// Sets m_Begin. A neighbour covering UtcBegin is used as it is. When the window starts
        /// inside a gap between the neighbour and the first marked sample, the checks run in order.
        /// The result is a real linear value if the first sample begins within the neighbour's
        /// prolongation limit, the default value for Default and LinearWithDefault, then an
        /// interpolated or copied value if the first sample begins within m_MaxNeighborDistance of
        /// UtcBegin. Any other case, including no neighbour, gives the default value.
        /// </summary>
        private void PrepareInterpolationLeftBorder( InterpolationType mode, IList<StoredValue> scanValues )
        {
            TimeValue neighbor;
            if ( GetLeftNeighbor( scanValues, out neighbor ) )
            {
                if ( neighbor.Stamp == m_UtcBegin )
                {
                    m_Begin = neighbor;
                    return;
                }

                StoredValue first = scanValues[ m_StartIndex ];
                if ( ( neighbor.Stamp < m_UtcBegin ) && ( m_UtcBegin < first.Timestamp ) )
                {
                    // Real border value.
                    if ( first.Timestamp <= neighbor.StampProlongationLimit )
                    {
                        // Example: a neighbour at 09:59 with value 10 and a 60 s interval (limit
                        // 10:00:06), a first sample at 10:00:05 with value 20 and UtcBegin
                        // 10:00:00 give a fraction of 60/65, about 19.23.
                        double value = TimeValue.GetIntersection( neighbor, m_UtcBegin, CreateByTimestamp( first ) );
                        m_Begin = new TimeValue( InterpolationState.Real, m_UtcBegin, value, neighbor.Interval );
                        return;
                    }

                    // Default value when it cannot be inferred by any other mean.
                    if ( ( mode == InterpolationType.Default ) ||
                        ( mode == InterpolationType.LinearWithDefault ) )
                    {
                        m_Begin = new TimeValue( InterpolationState.Default, m_UtcBegin, m_DefaultValue, neighbor.Interval );
                        return;
                    }

                    // Interpolated value.
                    if ( first.Timestamp <= m_UtcBegin.Add( m_MaxNeighborDistance ) )
                    {
                        // Only Linear, DoubleProlonged and Copy are handled here; other modes
                        // reach the default-value fallback below.
                        if ( ( mode == InterpolationType.DoubleProlonged ) ||
                            ( mode == InterpolationType.Linear ) )
                        {
                            double value = TimeValue.GetIntersection( neighbor, m_UtcBegin, CreateByTimestamp( first ) );
                            m_Begin = new TimeValue( InterpolationState.Interpolated, m_UtcBegin, value, neighbor.Interval );
                            return;
                        }
                        else if ( mode == InterpolationType.Copy )
                        {
                            m_Begin = new TimeValue( InterpolationState.Copied, m_UtcBegin, neighbor.Value, neighbor.Interval );
                            return;
                        }
                    }
                }
            }

            // Takes the interval from the sample before StartIndex, or from StartIndex itself when
            // it is 0, so the index never becomes -1.
            int srcIndex = ( m_StartIndex > 0 ) ? m_StartIndex - 1 : m_StartIndex;
            m_Begin = new TimeValue( InterpolationState.Default, m_UtcBegin, m_DefaultValue, scanValues[ srcIndex ].Interval );
        }


        /// <summary>
        /// Mirror of the left border for m_End, with the last marked sample's GoodThrough as the
        /// gap's left end. Copy here carries the last marked sample's value forward, just as the
        /// left side carries the earlier neighbour's value.
        /// </summary>
        private void PrepareInterpolationRightBorder( InterpolationType mode, IList<StoredValue> scanValues )
        {
            TimeValue neighbor;
            if ( GetRightNeighbor( scanValues, out neighbor ) )
            {
                if ( neighbor.Stamp == m_UtcEnd )
                {
                    m_End = neighbor;
                    return;
                }

                StoredValue last = scanValues[ m_LastIndex ];
                if ( ( last.GoodThrough < m_UtcEnd ) && ( m_UtcEnd < neighbor.Stamp ) )
                {
                    // Real border value.
                    if ( neighbor.Stamp <= last.GoodThroughProlongationLimit )
                    {
                        double value = TimeValue.GetIntersection( CreateByGoodThrough( last ), m_UtcEnd, neighbor );
                        m_End = new TimeValue( InterpolationState.Real, m_UtcEnd, value, last.Interval );
                        return;
                    }

                    // Default value when it cannot be inferred by any other mean.
                    if ( ( mode == InterpolationType.Default ) ||
                        ( mode == InterpolationType.LinearWithDefault ) )
                    {
                        m_End = new TimeValue( InterpolationState.Default, m_UtcEnd, m_DefaultValue, last.Interval );
                        return;
                    }

                    // Interpolated value.
                    if ( m_UtcEnd <= last.GoodThrough.Add( m_MaxNeighborDistance ) )
                    {
                        if ( ( mode == InterpolationType.DoubleProlonged ) ||
                            ( mode == InterpolationType.Linear ) )
                        {
                            double value = TimeValue.GetIntersection( CreateByGoodThrough( last ), m_UtcEnd, neighbor );
                            m_End = new TimeValue( InterpolationState.Interpolated, m_UtcEnd, value, last.Interval );
                            return;
                        }
                        else if ( mode == InterpolationType.Copy )
                        {
                            m_End = new TimeValue( InterpolationState.Copied, m_UtcEnd, GetDouble( last.Value ), last.Interval );
                            return;
                        }
                    }
                }
            }

            // Fallback default border, taking its interval from the last marked sample.
            m_End = new TimeValue( InterpolationState.Default, m_UtcEnd, m_DefaultValue, scanValues[ m_LastIndex ].Interval );
        }


        /// <summary>
        /// Must follow the MarkValueIndex calls, since both border searches start from StartIndex
        /// and LastIndex. It runs even when interpolation is None, but the scan then ignores
        /// m_Begin and m_End.
        /// </summary>
        public void PrepareInterpolation( IList<StoredValue> scanValues )
        {
            PrepareInterpolationLeftBorder( m_Interpolation, scanValues );
            PrepareInterpolationRightBorder( m_Interpolation, scanValues );
        }


        /// <summary>
        /// Number of marked positions from StartIndex to LastIndex, and 0 before any mark; for
        /// example, 4 to 9 gives 6.
        /// </summary>
        private int ValuesCount
        {
            get
            {
                if ( ( m_StartIndex >= 0 ) && ( m_LastIndex >= m_StartIndex ) )
                {
                    return m_LastIndex - m_StartIndex + 1;
                }
                else
                {
                    return 0;
                }
            }
        }


        /// <summary>
        /// Only bool, long and double samples enter the scan; null and any other type are skipped.
        /// </summary>
        private static bool IsSupported( object value )
        {
            if ( value != null )
            {
                if ( ( value is bool ) || ( value is long ) || ( value is double ) )
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Called with a reused buffer of one or two points per segment. It must copy what it
        /// keeps, since the next ClipLine clears the list. Returning false ends the whole scan.
        /// </summary>
        internal delegate bool FunctionEvaluator( IList<TimeValue> points );


        /// <summary>
        /// Emits the sample's constant value from Timestamp to GoodThrough as flat segments no
        /// longer than Interval, each clipped to the window. Example: 10:00 with a one-minute
        /// interval and GoodThrough 10:02:30 gives 10:00 to 10:01, 10:01 to 10:02 and 10:02 to
        /// 10:02:30. Returns false as soon as the evaluator does.
        /// </summary>
        private bool GenerateSteps( StoredValue sv, List<TimeValue> buf, FunctionEvaluator aggregationEvaluator )
        {
            double gapFilling = GetDouble( sv.Value );
            // A sample shorter than one interval becomes a single segment.
            if ( sv.Timestamp.Add( sv.Interval ) > sv.GoodThrough )
            {
                if ( ClipLine( buf, sv.Timestamp, sv.GoodThrough, gapFilling, sv.Interval ) ) // stop premature if source returns false.
                {
                    if ( !aggregationEvaluator( buf ) ) return false;
                }
            }
            else
            {
                DateTime stamp = sv.Timestamp;
                DateTime next = sv.Timestamp.Add( sv.Interval );
                while ( next < sv.GoodThrough )
                {
                    if ( ClipLine( buf, stamp, next, gapFilling, sv.Interval ) ) // stop premature if source returns false.
                    {
                        if ( !aggregationEvaluator( buf ) ) return false;
                    }
                    stamp = next;
                    next = next.Add( sv.Interval );
                }

                // The final partial step always ends exactly at GoodThrough.
                if ( ClipLine( buf, stamp, sv.GoodThrough, gapFilling, sv.Interval ) ) // stop premature if source returns false.
                {

                    if ( !aggregationEvaluator( buf ) ) return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Covers the gap between one sample's end and the next sample's start with a straight
        /// segment, but only when the next start lies before prev's prolongation limit of 1.1
        /// intervals. Example: GoodThrough 10:01 with a 60 s interval gives a limit of 10:01:06, so
        /// a next sample at 10:01:05 is bridged and one at 10:01:10 leaves the gap empty.
        /// </summary>
        private bool BridgeValues( TimeValue prev, TimeValue next,
                                   List<TimeValue> buf,
                                   FunctionEvaluator aggregationEvaluator )
        {
            // Continue with gap filling value to ensure correct integral computation.
            if ( prev.Stamp < next.Stamp )
            {
                if ( next.Stamp < prev.StampProlongationLimit )
                {
                    // Double polonged, therefore same values.
                    if ( ClipLine( buf, prev, next ) )
                    {
                        if ( !aggregationEvaluator( buf ) ) return false;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Fills the gap from prev to next according to mode. Linear and DoubleProlonged draw one
        /// straight segment. The other modes insert points every prev.Interval after prev.Stamp,
        /// valued by the default, a linear intersection or prev's value, and join neighbouring
        /// points by segments, ending with one into next. Example with Copy: prev at 10:00 with
        /// value 5, a one-minute interval and next at 10:03 with value 8 give points at 10:01 and
        /// 10:02 with value 5, and a last segment rising from 5 to 8.
        /// </summary>
        private bool InterpolateValues( InterpolationType mode, TimeValue prev, TimeValue next,
                                        List<TimeValue> buf,
                                        FunctionEvaluator aggregationEvaluator )
        {
            if ( mode == InterpolationType.None )
            {
                throw new NotSupportedException( "Interpolation mode is mandatory." );
            }

            // Equal stamps leave no gap, so nothing is emitted.
            if ( prev.Stamp == next.Stamp )
            {
                return true;
            }

            if ( ( mode == InterpolationType.Linear ) || ( mode == InterpolationType.DoubleProlonged ) )
            {
                if ( ClipLine( buf, prev, next ) ) // stop premature if source returns false.
                {
                    if ( !aggregationEvaluator( buf ) ) return false;
                }

                return true;
            }

            DateTime prevStamp = prev.Stamp + prev.Interval;
            TimeValue prevPoint = prev;
            while ( prevStamp < next.Stamp )
            {
                // A mode not listed below leaves interPoint as the
                // zeroed struct with a MinValue stamp.
                TimeValue interPoint = new TimeValue();
                if ( mode == InterpolationType.Default )
                {
                    interPoint = new TimeValue( InterpolationState.Default, prevStamp, m_DefaultValue, prev.Interval );
                }
                else if ( ( mode == InterpolationType.LinearWithDefault ) || ( mode == InterpolationType.LinearExtended ) )
                {
                    // With LinearExtended or LinearWithDefault, the example above would give 6 at
                    // 10:01 and 7 at 10:02.
                    double value = TimeValue.GetIntersection( prev, prevStamp, next );
                    interPoint = new TimeValue( InterpolationState.Interpolated, prevStamp, value, prev.Interval );
                }
                else if ( mode == InterpolationType.Copy )
                {
                    interPoint = new TimeValue( InterpolationState.Copied, prevStamp, prev.Value, prev.Interval );
                }

                // Columns (Algorithms) makes a copy of buf!
                if ( ClipLine( buf, prevPoint, interPoint ) ) // stop premature if source returns false.
                {
                    if ( !aggregationEvaluator( buf ) ) return false;
                }

                // Stepping always uses prev's interval, not next's.
                prevStamp = prevStamp + prev.Interval;
                prevPoint = interPoint;
            }

            if ( ClipLine( buf, prevPoint, next ) ) // stop premature if source returns false.
            {
                if ( !aggregationEvaluator( buf ) ) return false;
            }

            return true;
        }


        /// <summary>
        /// Works in three phases. First comes a leading gap from m_Begin to the first marked
        /// sample, when interpolating and that sample starts after UtcBegin. Then each marked
        /// sample's steps, followed by a bridge or interpolation toward the next marked index. Last
        /// comes a trailing gap from the last sample's GoodThrough to m_End. Reads scanValues at
        /// StartIndex and LastIndex, so samples must have been marked first. A false from any step
        /// returns at once.
        /// </summary>
        private void ScanRelevantElements( InterpolationType mode, IList<StoredValue> scanValues,
                                           FunctionEvaluator aggregationEvaluator )
        {
            // One two-slot buffer serves every segment; each ClipLine clears it before refilling.
            List<TimeValue> two = new List<TimeValue>( 2 );

            if ( IsInterpolation( mode ) && m_UtcBegin < scanValues[ m_StartIndex ].Timestamp )
            {
                StoredValue cur = scanValues[ m_StartIndex ];
                if ( !InterpolateValues( mode, m_Begin, CreateByTimestamp( cur ), two, aggregationEvaluator ) )
                {
                    return;
                }
            }

            for ( int i = m_StartIndex; i <= m_LastIndex; ++i )
            {
                StoredValue cur = scanValues[ i ];
                // Unsupported samples produce neither steps nor a link to the following index.
                if ( IsSupported( cur.Value ) )
                {
                    if ( !GenerateSteps( cur, two, aggregationEvaluator ) )
                    {
                        return;
                    }

                    if ( i + 1 <= m_LastIndex )
                    {
                        TimeValue curValue = CreateByGoodThrough( cur );
                        TimeValue nextValue = CreateByTimestamp( scanValues[ i + 1 ] );

                        // Without interpolation only short gaps are bridged; longer gaps
                        // contribute nothing.
                        if ( mode == InterpolationType.None )
                        {
                            if ( !BridgeValues( curValue, nextValue, two, aggregationEvaluator ) )
                            {
                                return;
                            }
                        }
                        else if ( cur.GoodThroughProlongationLimit >= nextValue.Stamp )
                        {
                            // With interpolation, a gap within the current sample's prolongation
                            // limit is bridged, and only a longer one is filled by the mode.
                            if ( !BridgeValues( curValue, nextValue, two, aggregationEvaluator ) )
                            {
                                return;
                            }
                        }
                        else
                        {
                            if ( !InterpolateValues( mode, curValue, nextValue, two, aggregationEvaluator ) )
                            {
                                return;
                            }
                        }
                    }
                }
            } // for-each values

            if ( IsInterpolation( mode ) && ( scanValues[ m_LastIndex ].GoodThrough < m_UtcEnd ) )
            {
                StoredValue cur = scanValues[ m_LastIndex ];
                // The trailing gap's result is ignored because nothing follows it.
                InterpolateValues( mode, CreateByGoodThrough( cur ), m_End, two, aggregationEvaluator );
                return;
            }
        }


        /// <summary>
        /// Share of the window covered by data, from the value ComputeDataContent stored: 45
        /// minutes of content in a one-hour window gives 0.75. A window of zero or negative length
        /// gives 0, as does one whose content was never computed.
        /// </summary>
        internal double DataQuality
        {
            get
            {
                double totalSeconds = ( m_UtcEnd - m_UtcBegin ).TotalSeconds;
                if ( totalSeconds > 0 )
                {
                    return m_DataContent.TotalSeconds / totalSeconds;
                }
                else
                {
                    return 0.0;
                }
            }
        }


        // ------------------------------------------------------------------------


        internal void ComputeDataContent( IList<StoredValue> values )
        {
            // Scans without interpolation, so only sample steps and short bridged gaps count. Each
            // two-point segment adds its duration, while single points add nothing.
            TimeSpan extent = new TimeSpan();
            FunctionEvaluator contentEvaluator = delegate( IList<TimeValue> pts )
            {
                if ( pts.Count == 2 )
                {
                    TimeSpan span = pts[ 1 ].Stamp - pts[ 0 ].Stamp;
                    extent = extent.Add( span );
                }
                return true;
            };

            ScanRelevantElements( InterpolationType.None, values, contentEvaluator );
            this.m_DataContent = extent;
        }


        // ------------------------------------------------------------------------


        private static double GetDouble( object value )
        {
            // A bool maps to 1 or 0 and a long widens to double; any other type, null included,
            // counts as 0.
            if ( value is bool ) return ( (bool)value ) ? 1.0 : 0.0;
            if ( value is long ) return (long)value;
            if ( value is double ) return ( (double)value );
            return 0.0;
        }


        /// <summary>
        /// Clips a flat segment of constant value to the window into line. A segment fully outside
        /// gives no points and false. One ending exactly at UtcBegin, or starting exactly at
        /// UtcEnd, gives a single point there. Otherwise each end is kept if it is inside, or moved
        /// to the window edge it crosses. Example: window 10:00 to 11:00 and segment 09:30 to 10:15
        /// with value 7 give (10:00, 7) and (10:15, 7).
        /// </summary>
        private bool ClipLine( List<TimeValue> line,
                               DateTime timestamp, DateTime goodThrough, double value,
                               TimeSpan interval )
        {
            line.Clear();

            if ( IsOutside( timestamp, goodThrough ) )
            {
                return false;
            }

            if ( goodThrough == m_UtcBegin )
            {
                line.Add( new TimeValue( InterpolationState.Real, goodThrough, value, interval ) );
                return true;
            }

            if ( timestamp == m_UtcEnd )
            {
                line.Add( new TimeValue( InterpolationState.Real, timestamp, value, interval ) );
                return true;
            }

            // line may be single point if all others lie outside the range!
            // single point is enough to compute integral: rectangle with height zero.

            if ( IsInside( timestamp ) )
            {
                line.Add( new TimeValue( InterpolationState.Real, timestamp, value, interval ) );
            }
            else if ( ( timestamp < m_UtcBegin ) && ( m_UtcBegin < goodThrough ) )
            {
                line.Add( new TimeValue( InterpolationState.Real, m_UtcBegin, value, interval ) );
            }

            if ( IsInside( goodThrough ) )
            {
                line.Add( new TimeValue( InterpolationState.Real, goodThrough, value, interval ) );
            }
            else if ( ( timestamp < m_UtcEnd ) && ( m_UtcEnd < goodThrough ) )
            {
                line.Add( new TimeValue( InterpolationState.Real, m_UtcEnd, value, interval ) );
            }

            return ( line.Count > 0 );
        }


        /// <summary>
        /// Same clipping for a sloped segment from prev to next: ends inside the window are kept as
        /// they are, and a crossed edge gets a point marked Interpolated with the linear value
        /// there. Example: prev at 09:50 with value 0, next at 10:10 with value 20 and a window
        /// starting at 10:00 give (10:00, 10) followed by next.
        /// </summary>
        private bool ClipLine( List<TimeValue> line, TimeValue prev, TimeValue next )
        {
            line.Clear();

            if ( IsOutside( prev.Stamp, next.Stamp ) )
            {
                return false;
            }

            if ( next.Stamp == m_UtcBegin )
            {
                line.Add( next );
                return true;
            }

            if ( prev.Stamp == m_UtcEnd )
            {
                line.Add( prev );
                return true;
            }

            // line may be single point if all others lie outside the range!
            // single point is enough to compute integral: rectangle with height zero.

            if ( IsInside( prev.Stamp ) )
            {
                line.Add( prev );
            }
            else if ( ( prev.Stamp < m_UtcBegin ) && ( m_UtcBegin < next.Stamp ) )
            {
                double value = TimeValue.GetIntersection( prev, m_UtcBegin, next );
                line.Add( new TimeValue( InterpolationState.Interpolated, m_UtcBegin, value, prev.Interval ) );
            }

            if ( IsInside( next.Stamp ) )
            {
                line.Add( next );
            }
            else if ( ( prev.Stamp < m_UtcEnd ) && ( m_UtcEnd < next.Stamp ) )
            {
                double value = TimeValue.GetIntersection( prev, m_UtcEnd, next );
                line.Add( new TimeValue( InterpolationState.Interpolated, m_UtcEnd, value, prev.Interval ) );
            }

            return ( line.Count > 0 );
        }


        /// <summary>
        /// Maps each interpolation state to the one-letter origin stored in results; an unlisted
        /// state throws.
        /// </summary>
        private static char GetOrigin( InterpolationState state )
        {
            switch ( state )
            {
                case InterpolationState.None: return 'N';
                case InterpolationState.Real: return 'R';
                case InterpolationState.Interpolated: return 'I';
                case InterpolationState.Copied: return 'C';
                case InterpolationState.Default: return 'D';

                default: throw new NotImplementedException( "Unknown interpolation state: '" + state + "'." );
            }
        }


        // ------------------------------------------------------------------------


        internal TimePoint Min( IList<StoredValue> values )
        {
            // Keeps the smallest value among all emitted points, including border and gap points;
            // on equal values the earliest point found stays. Null when no point was emitted.
            TimePoint min = null;
            FunctionEvaluator minimumEvaluator = delegate( IList<TimeValue> pts )
            {
                foreach ( TimeValue pt in pts )
                {
                    if ( min == null )
                    {
                        min = new TimePoint( GetOrigin( pt.State ), pt.Stamp, pt.Value );
                    }
                    else if ( pt.Value < min.Value )
                    {
                        min.Origin = GetOrigin( pt.State );
                        min.Stamp = pt.Stamp;
                        min.Value = pt.Value;
                    }
                }
                return true;
            };

            ScanRelevantElements( m_Interpolation, values, minimumEvaluator );

            return min;
        }


        /// <summary>
        /// Same as Min, with the largest value.
        /// </summary>
        internal TimePoint Max( IList<StoredValue> values )
        {
            TimePoint max = null;
            FunctionEvaluator maximumEvaluator = delegate( IList<TimeValue> pts )
            {
                foreach ( TimeValue pt in pts )
                {
                    if ( max == null )
                    {
                        max = new TimePoint( GetOrigin( pt.State ), pt.Stamp, pt.Value );
                    }
                    else if ( pt.Value > max.Value )
                    {
                        max.Origin = GetOrigin( pt.State );
                        max.Stamp = pt.Stamp;
                        max.Value = pt.Value;
                    }
                }
                return true;
            };

            ScanRelevantElements( m_Interpolation, values, maximumEvaluator );

            return max;
        }


        /// <summary>
        /// Integrates over the covered time with the trapezoid rule, giving value-hours. Returns 0
        /// when values exist but no two-point segment was emitted.
        /// </summary>
        internal TimePoint Integral( IList<StoredValue> values )
        {
            bool evaluated = false;
            double sum = 0;
            FunctionEvaluator integralEvaluator = delegate( IList<TimeValue> pts )
            {
                if ( pts.Count == 2 )
                {
                    // Each segment adds twice its trapezoid area; the halving happens in the final
                    // division.
                    double trapez = ( pts[ 1 ].Stamp - pts[ 0 ].Stamp ).TotalSeconds *
                        ( pts[ 0 ].Value + pts[ 1 ].Value );
                    sum += trapez;
                    evaluated = true;
                }
                return true;
            };

            ScanRelevantElements( m_Interpolation, values, integralEvaluator );

            if ( evaluated )
            {
                // 2 * 3600.0 for time, in hours
                sum = sum / ( 2 * 3600.0 );
                // Example: 30 minutes at a constant 4 sums 1800 times 8 = 14400, and 14400 / 7200
                // = 2.
                return new TimePoint( GetOrigin( InterpolationState.None ), null, sum );
            }

            // Values available, but not inside time range.
            if ( values.Count > 0 )
            {
                return new TimePoint( GetOrigin( InterpolationState.None ), null, 0 );
            }

            return null;
        }


        /// <summary>
        /// Time-weighted mean over covered time only: the sum of trapezoid terms divided by twice
        /// the covered seconds, so unbridged gaps carry no weight. Example: 10 minutes at 2 and 20
        /// minutes at 5 give (600 times 4 + 1200 times 10) / (2 times 1800) = 4. Null when no
        /// segment of positive length was emitted.
        /// </summary>
        internal TimePoint WeightedAvg( IList<StoredValue> values )
        {
            bool evaluated = false;
            double sum = 0;
            double time = 0;

            FunctionEvaluator weightedAvgEvaluator = delegate( IList<TimeValue> pts )
            {
                if ( pts.Count == 2 )
                {
                    double seconds = ( pts[ 1 ].Stamp - pts[ 0 ].Stamp ).TotalSeconds;
                    double trapez = seconds * ( pts[ 0 ].Value + pts[ 1 ].Value );
                    time += seconds;
                    sum += trapez;
                    evaluated = true;
                }
                return true;
            };

            ScanRelevantElements( m_Interpolation, values, weightedAvgEvaluator );

            if ( evaluated && ( time > 0 ) )
            {
                double value = sum / ( 2 * time );
                return new TimePoint( GetOrigin( InterpolationState.None ), null, value );
            }

            return null;
        }


        /// <summary>
        /// Records the first emitted point and returns false, so the scan stops right after it.
        /// </summary>
        internal TimePoint First( IList<StoredValue> values )
        {
            TimePoint first = null;
            FunctionEvaluator firstEvaluator = delegate( IList<TimeValue> pts )
            {
                foreach ( TimeValue pt in pts )
                {
                    if ( first == null )
                    {
                        first = new TimePoint( GetOrigin( pt.State ), pt.Stamp, pt.Value );
                        return false;
                    }
                }
                return true;
            };

            ScanRelevantElements( m_Interpolation, values, firstEvaluator );

            return first;
        }


        /// <summary>
        /// Overwrites its result with every emitted point, so the last point of the scan wins;
        /// there is no early stop.
        /// </summary>
        internal TimePoint Last( IList<StoredValue> values )
        {
            TimePoint last = null;
            FunctionEvaluator lastEvaluator = delegate( IList<TimeValue> pts )
            {
                foreach ( TimeValue pt in pts )
                {
                    if ( last == null )
                    {
                        last = new TimePoint( GetOrigin( pt.State ), pt.Stamp, pt.Value );
                    }
                    else
                    {
                        last.Origin = GetOrigin( pt.State );
                        last.Stamp = pt.Stamp;
                        last.Value = pt.Value;
                    }
                }
                return true;
            };

            ScanRelevantElements( m_Interpolation, values, lastEvaluator );

            return last;
        }


        // ------------------------------------------------------------------------


        private SegmentedList<TimeValue> GetValuesInterpolation( IList<StoredValue> values )
        {
            SegmentedList<TimeValue> points = new SegmentedList<TimeValue>( this.ValuesCount, 1200 );
            // Collects points in strictly increasing stamp order. A point not later than the last
            // kept one, such as the shared end and start of adjacent segments, is dropped and the
            // first copy kept.
            FunctionEvaluator interpolationEvaluator = delegate( IList<TimeValue> pts )
            {
                foreach ( TimeValue pt in pts )
                {
                    if ( points.Count == 0 )
                    {
                        points.Add( pt );
                    }
                    else if ( points[ points.Count - 1 ].Stamp < pt.Stamp )
                    {
                        points.Add( pt );
                    }
                }
                return true;
            };

            ScanRelevantElements( m_Interpolation, values, interpolationEvaluator );

            return points;
        }


        /// <summary>
        /// Public form of the interpolated series, with each point's state turned into its origin
        /// letter.
        /// </summary>
        public SegmentedList<TimePoint> GetInterpolation( IList<StoredValue> values )
        {
            SegmentedList<TimeValue> pts = GetValuesInterpolation( values );

            SegmentedList<TimePoint> result = new SegmentedList<TimePoint>( pts.Count, 1200 );
            foreach ( TimeValue pt in pts )
            {
                result.Add( new TimePoint( GetOrigin( pt.State ), pt.Stamp, pt.Value ) );
            }

            return result;
        }


        /// <summary>
        /// Median of the interpolated points' values after sorting with
        /// TimeValueValueComparer.Default, counting each point once regardless of the time it
        /// spans. Example: sorted values 1, 3, 4, 9 give (3 + 4) / 2 = 3.5; an odd count takes the
        /// middle one. Null when no point exists.
        /// </summary>
        internal TimePoint Median( IList<StoredValue> values )
        {
            SegmentedList<TimeValue> points = GetValuesInterpolation( values );
            points.Sort( TimeValueValueComparer.Default );

            if ( points.Count > 0 )
            {
                // n is the upper middle index: 4 points give n = 2, so the values at indexes 1 and
                // 2 are averaged.
                int n = points.Count / 2;

                double median;
                if ( points.Count % 2 == 1 )
                {
                    median = points[ n ].Value;
                }
                else
                {
                    median = ( points[ n - 1 ].Value + points[ n ].Value ) / 2;
                }

                return new TimePoint( GetOrigin( InterpolationState.None ), null, median );
            }
            else
            {
                return null;
            }
        }


        // ------------------------------------------------------------------------
    }
}
