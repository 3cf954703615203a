using System;
using System.Collections.Generic;
using System.Drawing;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// The shape of a wire as the schema edits it: the nearest point to a click, and a move.
	/// </summary>
	public interface ICurve : ICloneable
	{
		PointF FindNearestPoint(PointF P);
		PointF FindNearestPoint(PointF P, out float distance);
		void Move(SizeF offset);
	}

	/// <summary>
	/// Per segment state of an orthogonal wire: Movable (the user may drag it; never the end
	/// segments, which sit on the ports) and Moved (the user has dragged it, so rerouting keeps it).
	/// </summary>
	public class CurveOrthoDefFlag : ICloneable
	{
		public bool Movable;
		public bool Moved;

		public object Clone()
		{
			return MemberwiseClone();
		}
	}

	/// <summary>
	/// An orthogonal polyline: control points joined by segments that turn by a right angle at
	/// each point, the first segment having the given orientation. Each segment has its flags.
	/// </summary>
	public class CurveOrthoDef : ICloneable
	{
		public struct Segment
		{
			public PointF Start, End;
			public float Length
			{
				get { return Math.Abs(End.X - Start.X) + Math.Abs(End.Y - Start.Y); }
			}
		}

		private List<PointF> m_points;
		private List<CurveOrthoDefFlag> m_flags;
		private OrthoOrientation m_first_orientation;

		public CurveOrthoDef(int capacity, OrthoOrientation first_orientation)
		{
			m_points = new List<PointF>(capacity);
			m_flags = new List<CurveOrthoDefFlag>(capacity);
			m_first_orientation = first_orientation;
		}

		/// <summary>Fewer than two points make no segment.</summary>
		public bool IsEmpty { get { return m_points.Count < 2; } }
		public int ControlPointsCount { get { return m_points.Count; } }
		public int ControlSegmentsCount { get { return IsEmpty ? 0 : m_points.Count - 1; } }

		private OrthoOrientation GetSegmentOrientation(int index)
		{
			if (index % 2 == 0)
				return m_first_orientation;
			return m_first_orientation == OrthoOrientation.HORIZONTAL ? OrthoOrientation.VERTICAL : OrthoOrientation.HORIZONTAL;
		}

		public PointF GetControlPoint(int index) { return m_points[index]; }
		public List<PointF> GetAllControlPoints() { return new List<PointF>(m_points); }

		public Segment GetControlSegment(int index)
		{
			Segment s;
			s.Start = m_points[index];
			s.End = m_points[index + 1];
			return s;
		}

		/// <summary>A copy: changing it changes the curve only through SetSegmentFlags.</summary>
		public CurveOrthoDefFlag GetSegmentFlags(int index)
		{
			return m_flags[index].Clone() as CurveOrthoDefFlag;
		}

		public void SetSegmentFlags(int index, CurveOrthoDefFlag flags)
		{
			m_flags[index] = flags.Clone() as CurveOrthoDefFlag;
		}

		/// <summary>Copies of all segments' flags, in segment order.</summary>
		public List<CurveOrthoDefFlag> GetAllSegmentFlags()
		{
			List<CurveOrthoDefFlag> list = new List<CurveOrthoDefFlag>();
			foreach (CurveOrthoDefFlag f in m_flags)
				list.Add(f.Clone() as CurveOrthoDefFlag);
			return list;
		}

		/// <summary>
		/// Moves a segment with both its points (the neighbours stretch). perpendicular_only keeps
		/// only the part of the offset across the segment, so the wire stays orthogonal.
		/// </summary>
		public void MoveControlSegment(int index, SizeF offset, bool perpendicular_only)
		{
			if (perpendicular_only)
			{
				if (GetSegmentOrientation(index) == OrthoOrientation.HORIZONTAL)
					offset.Width = 0;
				else
					offset.Height = 0;
			}
			m_points[index] = m_points[index] + offset;
			m_points[index + 1] = m_points[index + 1] + offset;
		}

		/// <summary>
		/// Puts a bend at point, which lies on the segment: the segment is split in two around a
		/// new segment of zero length (so the orientations still alternate).
		/// </summary>
		public void InsertAt(int segment_index, PointF point)
		{
			m_points.Insert(segment_index + 1, point);
			m_points.Insert(segment_index + 1, point);
			m_flags.Insert(segment_index + 1, m_flags[segment_index].Clone() as CurveOrthoDefFlag);
			m_flags.Insert(segment_index + 1, m_flags[segment_index].Clone() as CurveOrthoDefFlag);
		}

		/// <summary>
		/// Takes out a segment's end and/or start point. Both together take out a zero length
		/// segment: its two neighbours, then in line, become one segment.
		/// </summary>
		public void RemoveAt(int segment_index, bool remove_end_point, bool remove_start_point)
		{
			if (remove_end_point)
			{
				m_points.RemoveAt(segment_index + 1);
				m_flags.RemoveAt(Math.Min(segment_index + 1, m_flags.Count - 1));
			}
			if (remove_start_point)
			{
				m_points.RemoveAt(segment_index);
				m_flags.RemoveAt(segment_index);
			}
		}

		public void Move(SizeF offset)
		{
			Move(offset, false);
		}

		/// <summary>Moves the whole curve; mark_moved also marks its movable segments as moved.</summary>
		public void Move(SizeF offset, bool mark_moved)
		{
			for (int i = 0; i < m_points.Count; i++)
				m_points[i] = m_points[i] + offset;
			if (mark_moved)
				foreach (CurveOrthoDefFlag f in m_flags)
					f.Moved = f.Movable;
		}

		public PointF FindNearestPoint(PointF P)
		{
			float distance;
			return FindNearestPoint(P, out distance);
		}

		/// <summary>The point of the curve nearest to P; an empty curve gives P at float.MaxValue.</summary>
		public PointF FindNearestPoint(PointF P, out float distance)
		{
			PointF best = P;
			distance = float.MaxValue;
			for (int i = 0; i + 1 < m_points.Count; i++)
			{
				PointF a = m_points[i], b = m_points[i + 1];
				float dx = b.X - a.X, dy = b.Y - a.Y;
				float len2 = dx * dx + dy * dy;
				float t = len2 == 0 ? 0 : ((P.X - a.X) * dx + (P.Y - a.Y) * dy) / len2;
				t = Math.Max(0, Math.Min(1, t));
				PointF q = new PointF(a.X + t * dx, a.Y + t * dy);
				float d = (float)Math.Sqrt((P.X - q.X) * (P.X - q.X) + (P.Y - q.Y) * (P.Y - q.Y));
				if (d < distance)
				{
					distance = d;
					best = q;
				}
			}
			return best;
		}

		public object Clone()
		{
			CurveOrthoDef c = new CurveOrthoDef(m_points.Count, m_first_orientation);
			c.m_points.AddRange(m_points);
			foreach (CurveOrthoDefFlag f in m_flags)
				c.m_flags.Add(f.Clone() as CurveOrthoDefFlag);
			return c;
		}
	}
}
