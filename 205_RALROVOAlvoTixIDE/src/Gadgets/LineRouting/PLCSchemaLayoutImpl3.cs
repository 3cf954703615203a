/*
 * Answers whether a point lies in filled space by storing the edges of the boundary and of each
 * added obstacle as axis-aligned half-space segments, then searching a 2D tree built over them.
 * Boundary edges face inward and obstacle edges face outward, so points outside the boundary and
 * points inside an obstacle both read as filled. Each reset or addition appends to the vertical
 * and horizontal segment lists and then rebuilds the whole tree from scratch through
 * SubTreeFromSegments, which splits at median segment positions. IsInFilledSpace walks that tree,
 * GetSpaceType maps its answer to FILLED or FREE, and counters track the average search depth.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;


namespace RALROVO.AlvoTix.IDE.Gadgets.LineRouting
{
	public class PLCSchemaLayoutImpl3 :PLCSchemaLayoutImpl2
	{
		/// <summary>
		/// An edge stored as a half-space plus its extent Min..Max along the other axis. The
		/// direction names the side that IsInFilledSpace treats as free.
		/// </summary>
		protected struct Segment : IComparable
		{
			public HalfSpaceOrtho2D Halfspace;
			public float Min;
			public float Max;

			public Segment(HalfSpaceOrtho2D halfspace, float min, float max)
			{
				Halfspace = halfspace;
				Min = min;
				Max = max;
			}
			#region IComparable Members

			/// <summary>
			/// Segments with different directions are ordered by direction, and otherwise by axis
			/// position. Because the other segment is compared against this one, a sort puts larger
			/// values first. A non-Segment argument yields -1.
			/// </summary>
			public int CompareTo(object obj)
			{
				int res = -1;
				if(obj.GetType() == this.GetType())
				{
					Segment seg2 = (Segment)obj;
					if(seg2.Halfspace.direction == this.Halfspace.direction)
						res = seg2.Halfspace.axisPosition.CompareTo(this.Halfspace.axisPosition);
					else
						res = seg2.Halfspace.direction.CompareTo(this.Halfspace.direction);
				}
				return res;
			}

			#endregion
		}

		/// <summary>
		/// One splitting half-space. Left is built from segments below its axis position, rigth
		/// from those above, and segments straddling it go into both.
		/// </summary>
		protected class kDTreeNode
		{
			public HalfSpaceOrtho2D hs; //axisorthogonal cutting hubspace
			public kDTreeNode left;
			public kDTreeNode rigth;

			public kDTreeNode(kDTreeNode l, kDTreeNode r, HalfSpaceOrtho2D halfspace)
			{
				left = l;
				rigth = r;
				hs = halfspace;
			}
		}

		/// <summary>
		/// Root of the search tree, null until a rebuilding method runs. While null,
		/// IsInFilledSpace reports free space.
		/// </summary>
		protected kDTreeNode tree;

		protected ArrayList currentVerticalSegments = new ArrayList();
		protected ArrayList currentHorizontalSegments = new ArrayList();

		public PLCSchemaLayoutImpl3(RectangleF boundary)
			:base(boundary)
		{

		}

		protected int segmentsCount;
		/// <summary>
		/// numberRuns counts IsInFilledSpace calls and searchDepthAccum counts the nodes they
		/// visited. For example, 3 calls visiting 4, 5 and 6 nodes give an average of 15/3 = 5.
		/// </summary>
		protected int numberRuns ;
		protected int searchDepthAccum;

		protected float averageSearchDepth;

		/// <summary>
		/// Leaves just the four inward-facing boundary edges in the lists. The tree is not rebuilt
		/// here, so callers must rebuild it afterwards.
		/// </summary>
		protected void InitSegments()
		{
			currentVerticalSegments.Clear();
			currentHorizontalSegments.Clear();
			AddInverseRectangleSegments(boundaryRect);
		}


		/// <summary>
		/// For (0,0,100,50), the left edge is EAST at x=0 spanning y 0..50 and the bottom is NORTH
		/// at y=50 spanning x 0..100. As a result, points outside the rectangle read as filled.
		/// </summary>
		protected void AddInverseRectangleSegments(RectangleF rect)
		{
			Segment SegL = new Segment(new HalfSpaceOrtho2D(OrthoDirection.EAST, rect.X), rect.Top, rect.Bottom),
					SegR = new Segment(new HalfSpaceOrtho2D(OrthoDirection.WEST, rect.X+rect.Width), rect.Top, rect.Bottom),
					SegU = new Segment(new HalfSpaceOrtho2D(OrthoDirection.SOUTH, rect.Y), rect.Left, rect.Right),
					SegD = new Segment(new HalfSpaceOrtho2D(OrthoDirection.NORTH, rect.Y+rect.Height), rect.Left, rect.Right);

			currentVerticalSegments.Add(SegL);
			currentVerticalSegments.Add(SegR);
			currentHorizontalSegments.Add(SegU);
			currentHorizontalSegments.Add(SegD);
		}

		/// <summary>
		/// Directions are the reverse of AddInverseRectangleSegments (the left edge is WEST at
		/// rect.X), so points inside the rectangle read as filled. Only the lists change here, not
		/// the tree.
		/// </summary>
		protected void AddRectangleSegments(RectangleF rect)
		{
			Segment SegL = new Segment(new HalfSpaceOrtho2D(OrthoDirection.WEST, rect.X), rect.Top, rect.Bottom),
					SegR = new Segment(new HalfSpaceOrtho2D(OrthoDirection.EAST, rect.X+rect.Width), rect.Top, rect.Bottom),
					SegU = new Segment(new HalfSpaceOrtho2D(OrthoDirection.NORTH, rect.Y), rect.Left, rect.Right),
					SegD = new Segment(new HalfSpaceOrtho2D(OrthoDirection.SOUTH, rect.Y+rect.Height), rect.Left, rect.Right);

			currentVerticalSegments.Add(SegL);
			currentVerticalSegments.Add(SegR);

			currentHorizontalSegments.Add(SegU);
			currentHorizontalSegments.Add(SegD);
		}

		protected void AddRectangleSegments(RectangleF[] arr)
		{
			foreach(RectangleF rect in arr)
			{
				AddRectangleSegments(rect);
			}
		}

		/// <summary>
		/// Scratch list reused by FindMedian and cleared on each call.
		/// </summary>
		protected SortedList tempSortedList = new SortedList();
		/// <summary>
		/// Splits segments perpendicular to the line at val by their extent. With val 5, [2,5] goes
		/// to less, [5,8] goes to more, and [3,7] or a point segment [5,5] goes to both, so a
		/// straddling edge is seen from either side.
		/// </summary>
		protected void PerpDivide(float val, ArrayList input,
			out ArrayList less,  out ArrayList more)
		{
			less = new ArrayList();
			more = new ArrayList();
			foreach(Segment seg in input)
			{
				if(seg.Min < val && seg.Max < val)
					less.Add(seg);
				else if(seg.Min > val && seg.Max > val)
					more.Add(seg);
				else if(seg.Min < val && seg.Max == val)
					less.Add(seg);
				else if(seg.Max > val && seg.Min == val)
					more.Add(seg);
				else
				{
					less.Add(seg);
					more.Add(seg);
				}

			}
		}
		protected void ParallelDivide(float val, ArrayList input,
			out ArrayList less,  out ArrayList more,  out ArrayList equal)
		{
			less = new ArrayList();
			more = new ArrayList();
			equal = new ArrayList();
			foreach(Segment seg in input)
			{
				if(seg.Halfspace.axisPosition < val)
					less.Add(seg);
				else if(seg.Halfspace.axisPosition > val)
					more.Add(seg);
				else
				{
					equal.Add(seg);
				}
			}
		}

		/// <summary>
		/// Returns the middle of the distinct axis positions, taking the upper one for an even
		/// count. {1,3,3,7} gives {1,3,7} and index 1, i.e. 3; {1,3,7,9} gives index 2, i.e. 7.
		/// Input must not be empty, since GetKey(0) on an empty SortedList throws.
		/// </summary>
		protected float FindMedian(ArrayList input)
		{
			tempSortedList.Clear();
			foreach(Segment seg in input)
			{
				if(!tempSortedList.ContainsKey(seg.Halfspace.axisPosition))
					tempSortedList.Add(seg.Halfspace.axisPosition, null);
			}
			return (float)tempSortedList.GetKey(tempSortedList.Count/2);
		}

		/// <summary>
		/// The chosen orientation's segments are split at their median position, and the node takes
		/// the first segment lying exactly there; the other orientation's segments are split by
		/// extent through PerpDivide. Whichever orientation splits, the ...Perp lists carry
		/// vertical segments and the ...Parallel lists carry horizontal ones.
		/// </summary>
		protected kDTreeNode SubTreeFromSegments(OrthoOrientation rootOrient,
			ArrayList verticalSegs, ArrayList horizontalSegs)
		{
			ArrayList lessParallel=null, moreParallel=null,
					lessPerp=null, morePerp=null, qual1 = null;
			HalfSpaceOrtho2D root = new HalfSpaceOrtho2D();
			kDTreeNode ret = null;
			if(verticalSegs.Count == 0 && horizontalSegs.Count == 0)
			{
				ret = null;
			}
			else
			{
				if(verticalSegs.Count > 0 && horizontalSegs.Count > 0)
				{
					switch(rootOrient)
					{
						case OrthoOrientation.HORIZONTAL:
							float medianHorizontal = FindMedian(horizontalSegs);
							ParallelDivide(medianHorizontal, horizontalSegs,
								out lessParallel, out moreParallel, out qual1);
							PerpDivide(medianHorizontal, verticalSegs, out lessPerp, out morePerp );
							// Only this first segment at the median becomes the node; any other
							// segments at that position are passed to neither child.
							root = ((Segment)qual1[0]).Halfspace;
							break;
						case OrthoOrientation.VERTICAL:
							float medianVertical = FindMedian(verticalSegs);
							ParallelDivide(medianVertical, verticalSegs,
								out lessPerp, out morePerp, out qual1);
							PerpDivide(medianVertical, horizontalSegs, out lessParallel, out moreParallel );
							root = ((Segment)qual1[0]).Halfspace;
							break;
					}
				}
				else if(verticalSegs.Count > 0)
				{
					float median = FindMedian(verticalSegs);
					ParallelDivide(median, verticalSegs,
						out lessPerp, out morePerp, out qual1);
					lessParallel =  moreParallel = horizontalSegs;
					root = ((Segment)qual1[0]).Halfspace;
				}
				else
				{
					float median = FindMedian(horizontalSegs);
					ParallelDivide(median, horizontalSegs,
						out lessParallel, out moreParallel, out qual1);
					lessPerp =  morePerp = verticalSegs;
					root = ((Segment)qual1[0]).Halfspace;
				}

				rootOrient = ((int)rootOrient+1)%2 == 0?OrthoOrientation.HORIZONTAL: OrthoOrientation.VERTICAL;
				// The left child gets everything below the split and the right child everything
				// above, matching the walk in IsInFilledSpace.
				ret = new kDTreeNode(SubTreeFromSegments(rootOrient, lessPerp, lessParallel),
					SubTreeFromSegments(rootOrient, morePerp, moreParallel), root);
			}
			return ret;
		}

		public override float ComputeDistanceToObstacle(PointF p, OrthoDirection dir)
		{
			return base.ComputeDistanceToObstacle (p, dir);
		}
		
		/// <summary>
		/// Goes left when the coordinate is below the node's axis position and right otherwise,
		/// setting inFilled from the node's direction at each step, so the last node visited
		/// decides. At an EAST node at x=0, x=-3 reads filled and x=2 reads free.
		/// </summary>
		public override bool IsInFilledSpace(PointF p, OrthoOrientation o)
		{
			bool inFilled = false;
			kDTreeNode it = tree;
			float x = p.X, y = p.Y;
			while(it != null)
			{
				searchDepthAccum++;
				switch(it.hs.direction)
				{
					case OrthoDirection.EAST:
					{
						if(x < it.hs.axisPosition)
						{
							inFilled = true;
							it = it.left;
						}
						else
						{
							inFilled = false;
							it = it.rigth;
						}
					}
						break;
					case OrthoDirection.WEST:
					{
						if(x < it.hs.axisPosition)
						{
							inFilled = false;
							it = it.left;
						}
						else
						{
							inFilled = true;
							it = it.rigth;
						}
					}
						break;
					case OrthoDirection.SOUTH:
					{
						if(y < it.hs.axisPosition)
						{
							inFilled = true;
							it = it.left;
						}
						else
						{
							inFilled = false;
							it = it.rigth;
						}
					}
						break;
					case OrthoDirection.NORTH:
					{
						if(y < it.hs.axisPosition)
						{
							inFilled = false;
							it = it.left;
						}
						else
						{
							inFilled = true;
							it = it.rigth;
						}
					}
						break;
					// An unknown direction ends the walk and keeps the answer from the previous
					// node.
					default:
						it = null;
						break;
				}
			}
			numberRuns++;
			averageSearchDepth = (float)searchDepthAccum/(float)numberRuns;
			return inFilled;
		}


		public override GridSpaceState GetSpaceType(PointF p, OrthoOrientation o)
		{
			
			if(IsInFilledSpace(p, o))
				return GridSpaceState.FILLED;
			else
				return GridSpaceState.FREE;
		}

		#region Adding


		/// <summary>
		/// The base runs first; then the segments are appended and the whole tree is rebuilt from
		/// every segment so far, so each call costs a full rebuild.
		/// </summary>
		public override void AddToCurrentLayout(RectangleF[] rectanglesToAdd)
		{
			base.AddToCurrentLayout (rectanglesToAdd);
			AddRectangleSegments(rectanglesToAdd);
			tree = SubTreeFromSegments(OrthoOrientation.HORIZONTAL,
				currentVerticalSegments, currentHorizontalSegments);
		}

		public override RectangleF BoundaryRect
		{
			get
			{
				return base.BoundaryRect;
			}
			set
			{
				base.BoundaryRect = value;
				// Setting the boundary drops all obstacle segments, leaving only the inverse
				// boundary; the base setter's ResetCurrentLayout rebuilds the tree from it.
				InitSegments();
			}
		}

		public override void ResetCurrentLayout()
		{
			base.ResetCurrentLayout ();
			InitSegments();
			// After a reset, the tree holds only the four boundary edges.
			tree = SubTreeFromSegments(OrthoOrientation.HORIZONTAL,
				currentVerticalSegments, currentHorizontalSegments);
		}

		public override void AddToCurrentLayout(IObstacle[] ObjectsToAdd)
		{
			base.AddToCurrentLayout (ObjectsToAdd);
			foreach(IObstacle obs in ObjectsToAdd)
			{
				// Each obstacle contributes the segments of its GetObstacleShape result before the
				// single rebuild below.
				AddRectangleSegments(obs.GetObstacleShape());
			}
			tree = SubTreeFromSegments(OrthoOrientation.HORIZONTAL,
				currentVerticalSegments, currentHorizontalSegments);
		}
		#endregion
	}

}
