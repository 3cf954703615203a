using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using RALROVO.Diagrams.Wpf.Utilities;

namespace RALROVO.AlvoTix.IDE.Gadgets.LineRouting
{
	/// <summary>
	/// Layout of the obstacles (boxes) inside the routing boundary. The free space is cut along
	/// the obstacle edges into continuous spaces: for the horizontal orientation one row per band
	/// between two neighbouring y edges, each row split along x where an obstacle starts or ends
	/// (interval_1 the x range, interval_2 the band); the vertical orientation the same with the
	/// axes swapped. Rows and the spaces in a row go in increasing coordinate order.
	/// </summary>
	public class PLCSchemaLayoutImpl2 : IOrthogonalLayout
	{
		protected RectangleF boundaryRect;
		protected List<RectangleF> horizontalObstacles = new List<RectangleF>();
		protected List<RectangleF> verticalObstacles = new List<RectangleF>();

		private ArrayList[] spaces = new ArrayList[2];
		private List<GridSpaceState>[] states = new List<GridSpaceState>[2];

		public PLCSchemaLayoutImpl2(RectangleF boundary)
		{
			boundaryRect = boundary;
		}

		public virtual RectangleF BoundaryRect
		{
			get { return boundaryRect; }
			set { boundaryRect = value; ResetCurrentLayout(); }
		}

		private List<RectangleF> Obstacles(OrthoOrientation o)
		{
			return o == OrthoOrientation.VERTICAL ? verticalObstacles : horizontalObstacles;
		}

		public virtual float ComputeDistanceToObstacle(PointF p, OrthoDirection dir)
		{
			OrthoOrientation o = (dir == OrthoDirection.EAST || dir == OrthoDirection.WEST) ? OrthoOrientation.HORIZONTAL : OrthoOrientation.VERTICAL;
			float dist;
			switch (dir)
			{
				case OrthoDirection.EAST: dist = boundaryRect.Right - p.X; break;
				case OrthoDirection.WEST: dist = p.X - boundaryRect.Left; break;
				case OrthoDirection.SOUTH: dist = boundaryRect.Bottom - p.Y; break;
				default: dist = p.Y - boundaryRect.Top; break;
			}
			foreach (RectangleF r in Obstacles(o))
			{
				float d = float.MaxValue;
				if (o == OrthoOrientation.HORIZONTAL && p.Y > r.Top && p.Y < r.Bottom)
					d = dir == OrthoDirection.EAST ? r.Left - p.X : p.X - r.Right;
				else if (o == OrthoOrientation.VERTICAL && p.X > r.Left && p.X < r.Right)
					d = dir == OrthoDirection.SOUTH ? r.Top - p.Y : p.Y - r.Bottom;
				if (d >= 0 && d < dist)
					dist = d;
			}
			return dist;
		}

		public float[] ComputeDistancesToObstacles(PointF p)
		{
			return new float[] {
				ComputeDistanceToObstacle(p, OrthoDirection.EAST), ComputeDistanceToObstacle(p, OrthoDirection.WEST),
				ComputeDistanceToObstacle(p, OrthoDirection.SOUTH), ComputeDistanceToObstacle(p, OrthoDirection.NORTH) };
		}

		public virtual bool IsInFilledSpace(PointF p, OrthoOrientation o)
		{
			if (!boundaryRect.Contains(p))
				return true;
			foreach (RectangleF r in Obstacles(o))
			{
				if (p.X > r.Left && p.X < r.Right && p.Y > r.Top && p.Y < r.Bottom)
					return true;
			}
			return false;
		}

		public virtual GridSpaceState GetSpaceType(PointF p, OrthoOrientation o)
		{
			return IsInFilledSpace(p, o) ? GridSpaceState.FILLED : GridSpaceState.FREE;
		}

		public PointF ComputeNearestFreePoint(PointF p, float gridDelta)
		{
			// rings of grid points around p, nearest ring first
			for (int ring = 0; ring <= 20; ring++)
			{
				for (int i = -ring; i <= ring; i++)
				{
					for (int j = -ring; j <= ring; j++)
					{
						if (Math.Max(Math.Abs(i), Math.Abs(j)) != ring)
							continue;
						PointF q = new PointF(p.X + i * gridDelta, p.Y + j * gridDelta);
						if (!IsInFilledSpace(q, OrthoOrientation.HORIZONTAL) && !IsInFilledSpace(q, OrthoOrientation.VERTICAL))
							return q;
					}
				}
			}
			return p;
		}

		public int NumberOfHorizontals { get { return GetContinuousSpacesGrid(OrthoOrientation.HORIZONTAL).Count; } }

		public int NumberOfVerticals { get { return GetContinuousSpacesGrid(OrthoOrientation.VERTICAL).Count; } }

		public virtual void ResetCurrentLayout()
		{
			horizontalObstacles.Clear();
			verticalObstacles.Clear();
			spaces[0] = spaces[1] = null;
		}

		public virtual void AddToCurrentLayout(IObstacle[] ObjectsToAdd)
		{
			foreach (IObstacle obs in ObjectsToAdd)
			{
				RectangleF[] shape = obs.GetObstacleShape();
				OrthoOrientation[] orient = obs.GetObstacleShapeOrientation();
				for (int i = 0; i < shape.Length; i++)
				{
					AddToCurrentLayout(new RectangleF[] { shape[i] }, (orient != null && i < orient.Length) ? orient[i] : OrthoOrientation.HORIZONTAL_VERTICAL);
				}
			}
		}

		public virtual void AddToCurrentLayout(RectangleF[] rectanglesToAdd)
		{
			AddToCurrentLayout(rectanglesToAdd, OrthoOrientation.HORIZONTAL_VERTICAL);
		}

		public void AddToCurrentLayout(RectangleF[] rectanglesToAdd, OrthoOrientation o)
		{
			foreach (RectangleF r in rectanglesToAdd)
			{
				if (o != OrthoOrientation.VERTICAL)
					horizontalObstacles.Add(r);
				if (o != OrthoOrientation.HORIZONTAL)
					verticalObstacles.Add(r);
			}
			spaces[0] = spaces[1] = null;
		}

		public Interval2D GetContinuousSpace(PointF p, OrthoOrientation o)
		{
			return GetContinuousSpace(GetContinuousSpaceIndex(p, o), o);
		}

		public Interval2D GetContinuousSpace(PointF p)
		{
			return GetContinuousSpace(p, OrthoOrientation.HORIZONTAL);
		}

		public Interval2D GetContinuousSpace(Index2D p, OrthoOrientation o)
		{
			IList grid = GetContinuousSpacesGrid(o);
			if (p.i < 0 || p.i >= grid.Count || p.j < 0 || p.j >= ((IList)grid[p.i]).Count)
				return Interval2D.Empty;
			return (Interval2D)((IList)grid[p.i])[p.j];
		}

		public Interval2D GetContinuousSpace(Index2D p)
		{
			return GetContinuousSpace(p, OrthoOrientation.HORIZONTAL);
		}

		public Index2D GetContinuousSpaceIndex(PointF p, OrthoOrientation o)
		{
			IList grid = GetContinuousSpacesGrid(o);
			// along: the coordinate on the spaces' length axis, across: the row's axis
			float along = o == OrthoOrientation.VERTICAL ? p.Y : p.X;
			float across = o == OrthoOrientation.VERTICAL ? p.X : p.Y;
			for (int i = 0; i < grid.Count; i++)
			{
				IList row = (IList)grid[i];
				Interval1D band = ((Interval2D)row[0]).interval_2;
				if (band.Contains(across) || (i == grid.Count - 1 && across == band.max))
				{
					for (int j = 0; j < row.Count; j++)
					{
						Interval1D len = ((Interval2D)row[j]).interval_1;
						if (len.Contains(along) || (j == row.Count - 1 && along == len.max))
							return new Index2D(i, j);
					}
				}
			}
			return Index2D.Empty;
		}

		public Index2D GetContinuousSpaceIndex(PointF p)
		{
			return GetContinuousSpaceIndex(p, OrthoOrientation.HORIZONTAL);
		}

		public GridSpaceState GetContinuousSpaceType(Index2D p, OrthoOrientation o)
		{
			GetContinuousSpacesGrid(o);
			int k = o == OrthoOrientation.VERTICAL ? 1 : 0;
			int n = 0;
			for (int i = 0; i < p.i; i++)
				n += ((IList)spaces[k][i]).Count;
			return states[k][n + p.j];
		}

		public GridSpaceState GetContinuousSpaceType(Index2D p)
		{
			return GetContinuousSpaceType(p, OrthoOrientation.HORIZONTAL);
		}

		public IList GetContinuousSpacesGrid(OrthoOrientation o)
		{
			int k = o == OrthoOrientation.VERTICAL ? 1 : 0;
			if (spaces[k] == null)
				BuildSpaces(o, k);
			return spaces[k];
		}

		private static void AddEdge(SortedList<float, bool> edges, float v, float min, float max)
		{
			if (v > min && v < max && !edges.ContainsKey(v))
				edges.Add(v, true);
		}

		private void BuildSpaces(OrthoOrientation o, int k)
		{
			bool vert = o == OrthoOrientation.VERTICAL;
			float acrossMin = vert ? boundaryRect.Left : boundaryRect.Top, acrossMax = vert ? boundaryRect.Right : boundaryRect.Bottom;
			float alongMin = vert ? boundaryRect.Top : boundaryRect.Left, alongMax = vert ? boundaryRect.Bottom : boundaryRect.Right;
			List<RectangleF> obstacles = Obstacles(o);

			SortedList<float, bool> bands = new SortedList<float, bool>();
			bands.Add(acrossMin, true);
			AddEdge(bands, acrossMax, acrossMin, float.MaxValue);
			foreach (RectangleF r in obstacles)
			{
				AddEdge(bands, vert ? r.Left : r.Top, acrossMin, acrossMax);
				AddEdge(bands, vert ? r.Right : r.Bottom, acrossMin, acrossMax);
			}

			spaces[k] = new ArrayList();
			states[k] = new List<GridSpaceState>();
			for (int b = 0; b + 1 < bands.Count; b++)
			{
				Interval1D band = new Interval1D(bands.Keys[b], bands.Keys[b + 1]);
				SortedList<float, bool> cuts = new SortedList<float, bool>();
				cuts.Add(alongMin, true);
				AddEdge(cuts, alongMax, alongMin, float.MaxValue);
				foreach (RectangleF r in obstacles)
				{
					Interval1D rAcross = vert ? new Interval1D(r.Left, r.Right) : new Interval1D(r.Top, r.Bottom);
					if (rAcross.Overlaps(band))
					{
						AddEdge(cuts, vert ? r.Top : r.Left, alongMin, alongMax);
						AddEdge(cuts, vert ? r.Bottom : r.Right, alongMin, alongMax);
					}
				}

				// neighbouring cells of the same state are merged into one continuous space
				ArrayList row = new ArrayList();
				GridSpaceState last = GridSpaceState.EMPTY;
				for (int c = 0; c + 1 < cuts.Count; c++)
				{
					float mid = (cuts.Keys[c] + cuts.Keys[c + 1]) / 2, midAcross = (band.min + band.max) / 2;
					GridSpaceState st = IsInFilledSpace(vert ? new PointF(midAcross, mid) : new PointF(mid, midAcross), o) ? GridSpaceState.FILLED : GridSpaceState.EMPTY;
					if (row.Count > 0 && st == last)
					{
						Interval2D prev = (Interval2D)row[row.Count - 1];
						prev.interval_1.max = cuts.Keys[c + 1];
						row[row.Count - 1] = prev;
					}
					else
					{
						row.Add(new Interval2D(new Interval1D(cuts.Keys[c], cuts.Keys[c + 1]), band));
						states[k].Add(st);
					}
					last = st;
				}
				spaces[k].Add(row);
			}
		}
	}
}
