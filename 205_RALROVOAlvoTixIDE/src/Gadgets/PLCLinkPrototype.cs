/*
 * Extends a GoDiagram link with behaviour tied to the schema. Points written through SetPoint are
 * clipped to the schema bounds and snapped to the grid whenever the link belongs to a
 * PLCSchemaDocument. The base class recalculates the stroke only while TemporaryLink is set, and
 * the constructor turns it on. Helpers classify segments as horizontal or vertical and shift
 * segments or corner points along one axis. FindNearestPoint finds the closest spot on the
 * polyline, and a context click with Alt inserts a new point there.
 */
using System;
using Northwoods.Go;
using System.Drawing;
using System.Collections;
using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    public class PLCLinkPrototype : GoLink
    {
        protected bool temporaryLink;
        public virtual bool TemporaryLink
        {
            get
            {
                return temporaryLink;
            }
            set
            {
                temporaryLink = value;
            }
        }
        protected bool initializedLink;
        protected virtual bool InitializedLink
        {
            get
            {
                return initializedLink; 
            }

            set
            {
                initializedLink = value;
            }
        }

        public bool AddPointsMode;
        public bool AddPortMode;
        public bool MovePortMode;

        public bool DoNotOverrideStandartBehaviour;
          
        protected ArrayList ControlPoints;

        #region Properties

        /// <summary>
        /// Null when the link is not in a PLCSchemaDocument; ActualSchemaVisualAttributes and the
        /// clipping in SetPoint depend on it.
        /// </summary>
        public PLCSchemaDocument ParentSchemaDocument
        {
            get
            {
                return Document as PLCSchemaDocument;
            }
        }

        public PLCSchemaVisualAttributes ActualSchemaVisualAttributes
        {
            get
            {
                if (ParentSchemaDocument != null) return ParentSchemaDocument.ActualSchemaVisualAttributes;
                return null;
            }
        }

        /// <summary>
        /// FromPortAsReal and ToPortAsReal cast to PLCVisualPort, and the Base variants cast to
        /// PLCVisualPortBase; each one is null when the port is absent or of another type.
        /// </summary>
        public PLCVisualPort FromPortAsReal
        {
            get
            {
                return FromPort as PLCVisualPort;
            }
        }

        public PLCVisualPort ToPortAsReal
        {
            get
            {
                return ToPort as PLCVisualPort;
            }
        }

        public PLCVisualPortBase FromPortAsBase
        {
            get
            {
                return FromPort as PLCVisualPortBase;
            }
        }

        public PLCVisualPortBase ToPortAsBase
        {
            get
            {
                return ToPort as PLCVisualPortBase;
            }
        }

        public bool IsFromPortReal
        {
            get
            {
                return (FromPortAsReal != null);
            }
        }

        public bool IsToPortReal
        {
            get
            {
                return (ToPortAsReal != null);
            }
        }

        #endregion

        public PLCLinkPrototype()
        {
            temporaryLink = true;
            this.AdjustingStyle = GoLinkAdjustingStyle.End;
            this.Reshapable = true;
            this.Resizable = true;
            AddPointsMode = false;
            AddPortMode = true;
            ControlPoints = new ArrayList();
            this.initializedLink = false;
            this.Style = GoStrokeStyle.LineWithJumpOvers;
            this.DoNotOverrideStandartBehaviour = false;
        }

        /// <summary>
        /// Retrieves direction from FromPort to ToPort
        /// </summary>
        protected float GetFromPortDir()
        {
            // Stays -1 when the port is not a PLCVisualPort; GetToPortDir uses the same fallback.
            float dir = -1;
            if (FromPortAsReal != null) dir = FromPortAsReal.GetFromLinkDir(this);
            return dir;
        }

        /// <summary>
        /// Retrieves direction from ToPort to FromPort
        /// </summary>
        protected float GetToPortDir()
        {
            float dir = -1;
            if (ToPortAsReal != null) dir = ToPortAsReal.GetFromLinkDir(this);
            return dir;
        }

        protected bool IsSegmentVertical(int index)
        {
            bool vertical = false;
            PointF P2 = GetPoint(index + 1);
            PointF P1 = GetPoint(index);
            // The float comparison is exact, so a zero-length segment counts as both vertical and
            // horizontal.
            if (P2.X == P1.X) vertical = true;
            return vertical;
        }

        protected bool IsSegmentHorizontal(int index)
        {
            bool horisontal = false;
            PointF P2 = GetPoint(index + 1);
            PointF P1 = GetPoint(index);
            if (P2.Y == P1.Y) horisontal = true;
            return horisontal;
        }

        protected float GetSegmentDirection(int index)
        {
            float angle = 0;
            PointF P2 = GetPoint(index + 1);
            PointF P1 = GetPoint(index);
            // Angles follow screen coordinates, where Y grows downward: a segment going to a
            // larger Y gives 270 and one going up gives 90. A zero-length segment falls through to
            // 90.
            if (P2.X != P1.X)
            {
                if (P2.X > P1.X) angle = 0;
                else angle = 180;
            }
            else
            {
                if (P2.Y > P1.Y) angle = 270;
                else angle = 90;
            }
            return angle;
        }

        protected void MoveSegment(int index, float offset)
        {
            // Only interior segments move, because the first and last segments touch the ports.
            // For a link with 5 points, only indices 1 and 2 qualify.
            if (index > 0 && index < this.PointsCount - 2)
            {
                PointF P2 = GetPoint(index + 1);
                PointF P1 = GetPoint(index);
               
                // A horizontal segment shifts up or down, and any other segment shifts sideways,
                // so the segment keeps its orientation.
                if (IsSegmentHorizontal(index))
                {
                    P2.Y += offset;
                    P1.Y += offset;
                }
                else
                {
                    P2.X += offset;
                    P1.X += offset;   
                }
                // Both ends go through the overridden SetPoint, so the moved positions are clipped
                // and snapped to the grid.
                this.SetPoint(index, P1);
                this.SetPoint(index+1, P2);
            }
        }

        protected void MovePoint(int index, SizeF offset)
        {
            // Moving point 2 shifts segments 1 and 2, the two that meet at it, each across its own
            // orientation. MoveSegment's bounds check skips any segment that touches a port.
            if (index > 0 && index < this.PointsCount - 1)
            {
                for (int i = -1; i <= 0; i++)
                {
                    if (IsSegmentHorizontal(index + i)) MoveSegment(index + i, offset.Height);
                    else MoveSegment(index + i, offset.Width);
                }
            }
        }
        
        public PointF FindNearestPoint(ref int index, ref float t_par, PointF P)
        {
            PointF outp = P;
            PointF np = P;
            double min_dist = double.MaxValue;
            double t = 0;

            // t is the distance from the segment start to the projected point, divided by the
            // segment length. For example, a projection at (3,0) on the segment (0,0)-(10,0) gives
            // 0.3.
            for (int i = 0; i <= PointsCount - 2; i++)
            {
                GoStroke.NearestPointOnLine(GetPoint(i), GetPoint(i + 1), P, out outp);
                double dist = Math.Sqrt(Math.Pow(outp.X - P.X, 2) + Math.Pow(outp.Y - P.Y, 2));
                t = Math.Sqrt(Math.Pow(outp.X - GetPoint(i).X, 2) + Math.Pow(outp.Y - GetPoint(i).Y, 2));
                t /= Math.Sqrt(Math.Pow((GetPoint(i + 1).X - GetPoint(i).X), 2) + Math.Pow((GetPoint(i + 1).Y - GetPoint(i).Y), 2));

                // Strict less-than keeps the earliest segment on ties. With fewer than two points
                // the loop never runs, so P itself is returned and index and t_par are left
                // unchanged.
                if (dist < min_dist)
                {
                    min_dist = dist;
                    index = i;
                    np = outp;
                    t_par = (float)t;
                }
            }
            return np;
        }

        public PointF FindNearestPoint(PointF P)
        {
            float t = 0;
            int index = 0;
            return FindNearestPoint(ref index, ref t, P);
        }

        public override void CalculateStroke()
        {
            // When TemporaryLink is cleared, base routing is skipped and the points already stored
            // are kept.
            if ( this.TemporaryLink )  
            {
                base.CalculateStroke();
            }
        }

        public override void SetPoint(int i, PointF p)
        {
            // Links outside a schema document, and indices out of range, go straight to the base
            // without clipping or snapping.
            if (ParentSchemaDocument != null && i >= 0 && i <= PointsCount - 1)
            {
                p = ParentSchemaDocument.ClipPointIntoSchemaBounds(p);
                p = ParentSchemaDocument.AlignPointWithGrid(p);
                base.SetPoint(i, p);
            }
            else base.SetPoint(i, p);
        }

        public override bool OnContextClick(GoInputEventArgs evt, GoView view)
        {
            Point cp = new Point(evt.MouseEventArgs.X, evt.MouseEventArgs.Y);
            PointF p = view.ConvertViewToDoc(cp);
            int index = 0;
            PointF np = p;

            // Alt alone turns on point insertion, Ctrl alone turns on port mode, and neither key
            // turns on move-port mode; Alt together with Ctrl clears all three.
            AddPointsMode = (evt.Alt && !evt.Control);
            AddPortMode = (!evt.Alt && evt.Control);
            MovePortMode = (!evt.Alt && !evt.Control);

            float t_par = 0;

            // The previous suspend setting is saved so it can be restored after the insertion, and
            // then the views are redrawn once.
            bool suspUpdates = this.Document.SuspendsUpdates;
            this.Document.SuspendsUpdates = true;
            if (AddPointsMode)
            {
                np = FindNearestPoint(ref index, ref t_par, p);
                // Inserting at index + 1 places the new point inside the nearest segment, between
                // that segment's two end points.
                this.InsertPoint(index + 1, np);
            }
            if (Document != null)
            {
                Document.SuspendsUpdates = suspUpdates;
                Document.InvalidateViews();
            }

            return base.OnContextClick(evt, view);
        }

        protected override void OnLayerChanged(GoLayer oldlayer, GoLayer newlayer, GoObject mainObj)
        {
            base.OnLayerChanged(oldlayer, newlayer, mainObj);
        }

        public override GoObject CopyObject(GoCopyDictionary env)
        {
            // When the flag is set, the base copy is returned as it is.
            if (DoNotOverrideStandartBehaviour) return base.CopyObject(env);

            PLCVisualLink newLink = base.CopyObject(env) as PLCVisualLink;
            // Each point is written into the copy through the copy's own SetPoint.
            for (int i = 0; i < PointsCount; i++)
            {
                newLink.SetPoint(i, GetPoint(i));
            }
            return newLink;
        }

    }
}
