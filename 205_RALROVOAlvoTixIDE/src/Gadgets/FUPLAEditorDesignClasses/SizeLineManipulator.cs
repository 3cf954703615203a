/*
 * Provides editor manipulators drawn over a GoView: a dashed size segment, a variant that also
 * paints a hatched flag and a 10-unit handle strip, a round spot, and icon groups whose icon can
 * sit at the tip of a drawn tail. The segment classes keep their geometry in the public points p1
 * and p2. Each setter moves those points along or across the chosen axis and ends by setting
 * InvalidBounds, whose setter writes the bounds back through Bounds. The icon classes implement
 * IGoActionObject: the view's action calls set or clear the shared active flag. The concrete
 * subclasses report mouse-down, click, activation or drag through Changed hint codes. Hover is
 * found by TestMouseOver for segments and by OnMouseOver against the icon bounds for icons.
 */
namespace RALROVO.AlvoTix.IDE.Gadgets.FUPLAEditorDesignClasses
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using Northwoods.Go;
    using RALROVO.AlvoTix.HW.Interface.Editors;

	/// <summary>
	/// Summary description for SizeLineManipulator.
	/// </summary>
    public class SizeLineManipulator : GoObject
    {
        /// <summary>
        /// Chosen once in the constructor, and every setter and hit test branches on it: true lays
        /// the segment along X, false along Y.
        /// </summary>
        protected bool Horizontal = false;
        /// <summary>
        /// p1 is the start of the segment and p2 is derived from it plus the size along the axis,
        /// so moving p1 through SetFirstPoint carries p2 along.
        /// </summary>
        public PointF p1 = new PointF(0,0);
        public PointF p2 = new PointF(0, 0);
        /// <summary>
        /// Dashed pen of width 2, shared by the line and its end circles; FilledSizeLineManipulator
        /// draws with it through the base Paint.
        /// </summary>
        public Pen pen;
        public bool active = false;
        /// <summary>
        /// Visibility follows this flag, so the manipulator is only shown while active;
        /// TestMouseOver switches it on hover.
        /// </summary>
        public bool Active
        {
            get { return active; }
            set
            {
                active = value;
                Visible = value;
            }
        }
        public override RectangleF Bounds
        {
            get {   return base.Bounds;  }
            set
            {
                base.Bounds = value;
            }
        }

        /// <summary>
        /// Setting this stores the flag in the base object and then reassigns Bounds from its own
        /// getter, so every geometry change below ends with this single call.
        /// </summary>
        public bool InvalidBounds
        {
            get
            {
                return base.InvalidBounds;
            }
            set
            {
                base.InvalidBounds = value;
                this.Bounds = this.Bounds;
            }
        }
        public SizeLineManipulator(PointF startP, float size, bool horizontal, Color color):base()
        {
            // The assignment inside the condition stores the orientation and branches on it in one
            // step. Example: startP (10,20) with size 50 gives p1 (10,20) and p2 (60,20) when
            // horizontal, or p2 (10,70) when vertical.
            if (Horizontal = horizontal)
            {
                p1 = startP;
                p2 = new PointF(startP.X + size , startP.Y);
            }
            else
            {
                p1 = startP;
                p2 = new PointF(startP.X , startP.Y +size );
            }
            pen = new Pen(color, 2); 
            pen.DashStyle = DashStyle.Dash;
            // Starts inactive and therefore hidden; the flags below keep the user from selecting,
            // moving or resizing it as a diagram object.
            this.Active = false;
            this.Editable = false;
            this.Movable = false;
            this.Printable = false;
            this.Reshapable = false;
            this.Resizable = false;
            this.Selectable = false;
            this.InvalidBounds = true;
        }

        /// <summary>
        /// Set the size of the segment
        /// </summary>
        public virtual void SetSize(float size)
        {
            // p2 is rebuilt from p1, so the segment keeps its start and axis. Example: vertical p1
            // (10,20) with size 30 gives p2 (10,50), and a negative size puts p2 before p1.
            PointF ptF = new PointF(0, 0);
            if (this.Horizontal)
            {
                ptF.Y = p1.Y;
                ptF.X = p1.X + size;
            }
            else
            {
                ptF.X = p1.X;
                ptF.Y = p1.Y + size;
            }
                p2 = ptF;
            this.InvalidBounds = true;
        }

        /// <summary>
        /// Set thte frist poiint of the segment
        /// </summary>
        public virtual void SetFirstPoint(PointF p)
        {
            // The current length is read before p1 changes so that it can be kept. Example:
            // horizontal p1 (10,20), p2 (60,20) and new p (30,40) give size 50, then p2 (80,40),
            // then p1 (30,40).
            float size = 0;
            if (this.Horizontal)
            {
                size = this.p2.X - this.p1.X;
                this.p2.Y = p.Y; 
                this.p2.X = p.X + size;
            }
            else
            {
                size = this.p2.Y - this.p1.Y;
                this.p2.X = p.X; 
                this.p2.Y = p.Y + size;        
            }
            // p1 must be replaced last, since both branches above measure the length from the old
            // p1.
            this.p1 = p;

            this.InvalidBounds = true;
        }

        /// <summary>
        /// Offset the position of the segment
        /// </summary>
        public virtual void OffsetPosition(PointF delta_pos)
        {
            // Only movement across the axis is kept: a horizontal segment moves up or down, a
            // vertical one left or right. Example: horizontal with delta (5,7) shifts both points
            // by (0,7).
            if (this.Horizontal)
                delta_pos.X = 0;
            else
                delta_pos.Y = 0;

            p1.X = p1.X + (float)delta_pos.X;
            p1.Y = p1.Y + (float)delta_pos.Y;
            p2.X = p2.X + (float)delta_pos.X;
            p2.Y = p2.Y + (float)delta_pos.Y;

            this.InvalidBounds = true;
        }
        /// <summary>
        /// Set the position of the segment
        /// </summary>
        public virtual void ChangePosition(PointF pos)
        {
            // Only the cross-axis coordinate is taken from pos; the start and length along the
            // axis stay. Example: horizontal p1 (10,20), p2 (60,20) with pos (99,40) become
            // (10,40) and (60,40).
            if (this.Horizontal)
            {
                p1.Y = pos.Y;
                p2.Y = pos.Y;
            }
            else
            {
                p1.X = pos.X;
                p2.X = pos.X;
            }

            this.InvalidBounds = true;
        }

        /// <summary>
        /// Test si la sourosi es au dessus de la manipulation de type size
        /// </summary>
        public virtual bool TestMouseOver(PointF p, float tolerance)
        {
            // Active is cleared first, so each call leaves the manipulator hidden unless the point
            // hits.
            bool test = false;
            Active = false;
            // Horizontal hit: strictly within ±tolerance of p1.Y and between p1.X and p2.X
            // inclusive. Failing that, the else branch tests a ±tolerance band around p1.X from
            // p1.Y to p2.Y. Example: p1 (10,20), p2 (60,20), tolerance 3: (30,22) hits, (30,23)
            // misses both tests.
            if(Horizontal && p.Y < (p1.Y + tolerance) && p.Y > (p1.Y-tolerance) && p.X >= p1.X && p.X <= p2.X  )
            {
                test = true;
                this.Active = true;
            }
            else if(p.X < (p1.X + tolerance) && p.X > (p1.X-tolerance) && p.Y >= p1.Y && p.Y <=p2.Y  )
            {
                test = true;
                this.Active = true;
            }
            return test;
        }

        /// <summary>
        /// Draw the segment
        /// </summary>
        public virtual void Paint(Graphics g, RectangleF clipRect)
        {
            // clipRect is not used here. The whole segment is drawn, then a 5 by 5 circle centred
            // on p1 and another placed by p2.
            g.DrawLine(pen, p1.X, p1.Y, p2.X,p2.Y);

            g.DrawEllipse(pen, p1.X - 2.5f, p1.Y - 2.5f, 5, 5);
            g.DrawEllipse(pen, p2.X - 2.5f, p2.Y + 2.5f, 5, 5);
        }

        /// <summary>
        /// Draw the segment
        /// </summary>
        public override void Paint(Graphics g, GoView v)
        {
            // Forwards to the overload above with the view's client rectangle, so subclasses only
            // override that overload to add drawing.
            this.Paint(g, v.ClientRectangle);
        }


        /// <summary>
        /// The bounds start at p1 and span p2.X - p1.X in width and p2.Y - p1.Y in height.
        /// </summary>
        protected override RectangleF ComputeBounds()
        {
            // For a plain segment one axis has zero extent: horizontal p1 (10,20), p2 (60,20)
            // gives (10,20,50,0).
            return new RectangleF(p1.X, p1.Y, p2.X - p1.X, p2.Y - p1.Y);
        }
}
    
    /// <summary>
    /// Manipulateur de type size drapeau
    /// </summary>

    public class FilledSizeLineManipulator : SizeLineManipulator
    {
        /// <summary>
        /// Coordonée du drapeau
        /// </summary>
        protected PointF m_p3 = new PointF(); 
        /// <summary>
        /// Coordonée du drapeau
        /// </summary>
        protected PointF m_p4 = new PointF();
        /// <summary>
        /// Flag indiquant la position du manipulateur si il corresponds à son coté droit 
        /// ou à son coté bas
        /// </summary>
        protected bool m_handleOnRightTopSide = false;
        /// <summary>
        /// Le pinceau du manipulateur
        /// </summary>
        protected Brush m_handleBrush;
        /// <summary>
        /// Le pinceau du drapeau
        /// </summary>
        public Brush m_brush = null;
        

        /// <summary>
        /// Indique si le manipulateur à une largeur nulle
        /// </summary>
        public bool IsNullWidth
        {
            // True when p1 and m_p3 share the cross-axis coordinate, Y for horizontal and X for
            // vertical. Within this class m_p3 is only assigned from p1, in SetFirstPoint and
            // SetSize.
            get 
            {
                bool res = false;
                if (Horizontal)
                {
                    if (p1.Y - m_p3.Y == 0)
                        res = true;
                }
                else
                {
                    if (p1.X - m_p3.X == 0)
                        res = true;
                }
                return res;
            }
        }

        /// <summary>
        /// Le Haut Gauche du manipulateur
        /// </summary>
        public PointF LeftUp
        {
            // Returns whichever of p1 and m_p3 comes first on the cross axis, or m_p3 on a tie.
            // Example: horizontal p1 (10,20) and m_p3 (10,5) give m_p3.
            get
            {
                PointF res = PointF.Empty;
                if (Horizontal)
                {
                    if (p1.Y < m_p3.Y)
                        res = p1;
                    else
                        res = m_p3;
                }
                else
                {
                    if (p1.X < m_p3.X)
                        res = p1;
                    else
                        res = m_p3;
                }
                return res;
            }
        }

        /// <summary>
        /// Le Bas Droit du manipulateur
        /// </summary>
        public PointF RightBottom
        {
            // Mirror of LeftUp: returns whichever of p2 and m_p4 lies further along the cross
            // axis, or m_p4 on a tie.
            get
            {
                PointF res = PointF.Empty;
                if (Horizontal)
                {
                    if (p2.Y > m_p4.Y)
                        res = p2;
                    else
                        res = m_p4;
                }
                else
                {
                    if (p2.X > m_p4.X)
                        res = p2;
                    else
                        res = m_p4;
                }
      
                return res;
            }
        }

        /// <summary>
        /// Le rectangle du drapeau
        /// </summary>
        public RectangleF HandleRectangle
        {
            // A 10-unit strip along the segment; m_handleOnRightTopSide puts it above or below a
            // horizontal segment, right or left of a vertical one. Example: horizontal p1 (10,20),
            // p2 (60,20) give (10,10,50,10) on top or (10,20,50,10) below; vertical p1 (10,20), p2
            // (10,50) give (10,20,10,30) right or (0,20,10,30) left.
            get
            {
                RectangleF res = RectangleF.Empty;
                if (Horizontal)
                {
                    if (m_handleOnRightTopSide)
                    {
                        res = new RectangleF(p1.X, p1.Y - 10, p2.X - p1.X, 10);
                    }
                    else
                    {
                        res = new RectangleF(p1.X, p1.Y, p2.X - p1.X, 10);
                    }
                }
                else //! Horizontal
                {
                    if (m_handleOnRightTopSide)
                    {
                        res = new RectangleF(p1.X, p1.Y, 10, p2.Y - p1.Y);
                    }
                    else
                    {
                        res = new RectangleF(p1.X - 10, p1.Y, 10, p2.Y - p1.Y);
                    }
                }
                return res;
            }
        }


        public FilledSizeLineManipulator( PointF startP, float size, bool horizontal, bool handleTopRigth, Color lineColor, Color backColor)
            : base(startP, size, horizontal, lineColor)
        {
            // Diagonal hatch in backColor over a fully transparent background, so what lies under
            // the flag stays visible; the handle brush below uses a denser 50 percent pattern.
            this.m_brush = new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.BackwardDiagonal,
                                                                    backColor,
                                                                    System.Drawing.Color.FromArgb(0, System.Drawing.Color.White));
            // Chooses the side of the segment used by HandleRectangle.
            m_handleOnRightTopSide = handleTopRigth;
            m_handleBrush = new HatchBrush(HatchStyle.Percent50,
                                            backColor,
                                            Color.FromArgb(0, Color.White));
        }
        /// <summary>
        /// Set the frist poiint of the segment
        /// </summary>
        public override void SetFirstPoint(PointF p)
        {
            // Updates are suspended while the base moves the segment and m_p3 and m_p4 are copied
            // from the new ends; bounds are then invalidated and reapplied once all four points
            // agree.
            this.SuspendsUpdates = true;
            base.SetFirstPoint(p);
            // The flag corners follow the segment ends, so ComputeBounds and Paint measure from
            // the same points.
            this.m_p3 = this.p1;
            this.m_p4 = this.p2;
            this.SuspendsUpdates = false;
            this.InvalidBounds = true;
            this.Bounds = this.Bounds;
        }
        /// <summary>
        /// Set the size of the segment
        /// </summary>
        public override void SetSize(float size)
        {
            // Same sequence as SetFirstPoint: resize with updates suspended, copy the ends into
            // m_p3 and m_p4, then refresh the bounds.
            this.SuspendsUpdates = true;
            base.SetSize(size);
            this.m_p3 = this.p1;
            this.m_p4 = this.p2;
            this.SuspendsUpdates = false;
            this.InvalidBounds = true; 
            this.Bounds = this.Bounds;
        }
        /// <summary>
        /// Draw this element
        /// </summary>
        public override void Paint(Graphics g, RectangleF clipRect)
       {
           // The dashed line is always drawn; the flag and the handle are drawn only while Active.
           base.Paint (g,clipRect);
            // draw flag and handle
           if(Active)
           {
               // The flag spans from p1 to m_p4. A negative extent across the axis is made
               // positive and the origin moves to m_p3. Example: horizontal p1 (10,20) and m_p4
               // (60,35) fill (10,20,50,15); with m_p4 (60,5) the height -15 becomes 15 and the
               // fill starts at m_p3.
               float size = m_p4.X - p1.X;
               float height = m_p4.Y - p1.Y;
               PointF p1R = new PointF(0, 0);
               if (Horizontal)
               {
                   if (height < 0)
                   {
                       height = - height;
                       p1R = m_p3;
                   }
                   else
                   {
                       p1R = p1;
                   }
               }
               else
               {
                   if (size < 0)
                   {
                       size = -size;
                       p1R = m_p3;
                   }
                   else
                   {
                       p1R = p1;
                   }
               }

               g.FillRectangle(m_brush, p1R.X, p1R.Y, size, height);
               // The handle is painted after the flag, so it stays on top.
               g.FillRectangle(m_handleBrush, HandleRectangle);
           }
       }

       /// <summary>
        /// Test si la sourosi es au dessus de la manipulation de type size
        /// </summary>
        public override bool TestMouseOver(PointF p, float tolerance)
        {
            // Unlike the base, tolerance is ignored: only points inside HandleRectangle count, and
            // Active is cleared when they miss.
            bool test = false;
            Active = false;
            if (HandleRectangle.Contains(p))
            {
                test = true;
                this.Active = true;
            }
            return test;
        }
   
        protected override RectangleF ComputeBounds()
        {
            // Same flag rectangle as in Paint, joined with HandleRectangle so the bounds cover the
            // handle strip even while the flag is flat. Example: flag (10,20,50,15) and top handle
            // (10,10,50,10) give (10,10,50,25).
            float size = m_p4.X - p1.X ;
            float height = m_p4.Y - p1.Y;
            PointF p1R = new PointF(0,0);
            if(Horizontal)
            {
                if(height < 0)
                {
                    height = -height;
                    p1R = m_p3;
                }
                else
                {
                    p1R = p1;
                }
            }
            else
            {
                if(size < 0)
                {
                    size = -size;
                    p1R = m_p3; 
                }
                else
                {
                    p1R = p1;
                }
            }

            return RectangleF.Union(new RectangleF(p1R.X, p1R.Y, size , height), HandleRectangle);
        }
    }





	/// <summary>
	/// Manipulateur permettant de dessiner une bordure srp un objet
    /// et l'attribution des evenements associés à la souris en dehors de l'objet et de 
    /// son icone
	/// </summary>
    public class SpotIconManipulator : GoShape, IGoActionObject
    {
        protected bool Horizontal = false;
        public PointF p1 = new PointF(0, 0);
        public PointF p2 = new PointF(0, 0);
        public Pen pen;
        public bool active = false;

        /// <summary>
        /// Each new bounds value rebuilds path as the ellipse inscribed in it; Paint clips and
        /// draws with that path, so the spot follows the bounds.
        /// </summary>
        public override RectangleF Bounds
        {
            get { return base.Bounds; }
            set
            {
                path.Reset();
                path.AddEllipse(value);
                base.Bounds = value;
            }
        }
        /// <summary>
        /// Created with the object, before any Bounds assignment uses it.
        /// </summary>
        protected GraphicsPath path = new GraphicsPath();
        public SpotIconManipulator(SizeF size)
        {
            this.pen = new Pen(Color.Red, 2);
            this.pen.DashStyle = DashStyle.Solid;
            this.Editable = false;
            this.Movable = false;
            this.Printable = false;
            this.Reshapable = false;
            this.Resizable = false;
            this.Selectable = false;
        }

        /// <summary>
        /// Draw the segment
        /// </summary>
        public override void Paint(Graphics g, GoView view)
        {
            // The base shape is painted clipped to the ellipse, then the clip is cleared so the
            // outline and the fill are not cut.
            g.SetClip(path);
            base.Paint(g, view);
            g.ResetClip();
            g.DrawPath(pen, this.path);
            // The fill shows the action state: red while active, blue otherwise.
            if (active)
            {
                g.FillPath(Brushes.Red, this.path);
            }
            else
            {
                g.FillPath(Brushes.Blue, this.path);
            }
        }
        #region IGoActionObject Members

        /// <summary>
        /// Maps straight onto active without raising a change; Paint reads the flag on the next
        /// redraw.
        /// </summary>
        public bool ActionActivated
        {
            get { return active; }
            set { active = value; }
        }

        /// <summary>
        /// Always reports enabled, and assignments are ignored.
        /// </summary>
        public bool ActionEnabled
        {
            get { return true; }
            set { }
        }

        public void OnAction(GoView view, GoInputEventArgs e)
        {
            this.active = false;
        }

        public void OnActionActivated(GoView view, GoInputEventArgs e)
        {
            active = true;
        }

        public void OnActionAdjusted(GoView view, GoInputEventArgs e)
        {
        }

        /// <summary>
        /// Visible is flipped and restored, which leaves it unchanged but passes through its setter
        /// twice.
        /// </summary>
        public void OnActionCancelled(GoView view)
        {
            this.active = false;
            bool old_value = Visible;
            Visible = !old_value;
            Visible = old_value;
        }

        #endregion
    }


    /// <summary>
    /// Icône qui sert de manipulateur
    /// </summary>
    public class IconManipulator : GoGroup, IGoActionObject
    {
        /// <summary>
        /// Hint code passed to Changed by MustBeVisible and ActionActivated.
        /// </summary>
        private const int InvalidateViewChange = 1003;

        protected bool Horizontal = false;
        public PointF p1 = new PointF(0, 0);
        public PointF p2 = new PointF(0, 0);
        public Pen pen;
        public bool active = false;
        /// <summary>
        /// Icon and Shape are the group's children: the image and the frame rectangle drawn around
        /// it.
        /// </summary>
        protected GoImage Icon = null;
        protected PLCDecorationPath Shape = null;
        /// <summary>
        /// Distance from Location to the point the manipulator acts on; ManipulatedObjectSpot adds
        /// the two.
        /// </summary>
        protected SizeF m_manipulated_spot_offset = SizeF.Empty;
        /// <summary>
        /// Null when the group is not in a document of this type; MoveManipulatorNT checks for that
        /// before snapping.
        /// </summary>
        public PLCSchemaDocument ParentSchemaDocument
        {
            get { return this.Document as PLCSchemaDocument; }
        }


        #region "*******[ données d'interface ]*********"
        /// <summary>
        /// Writing centres the group on the value while reading returns the base location, so a
        /// read after a write need not return the same point.
        /// </summary>
        public override PointF Location
        {
            get { return base.Location; }
            set
            {
                this.Center = value;
            }
        }

        /// <summary>
        /// Resizes the icon and rebuilds the frame around its new bounds, 2 units larger on each
        /// side and shifted by 1, the same way the constructor does.
        /// </summary>
        public SizeF IconSize
        {
            set
            {
                Icon.Size = value;
                Shape.Path.Reset();
                RectangleF rect = RectangleF.Inflate(Icon.Bounds, 2, 2);
                rect.Offset(1, 1);
                Shape.Path.AddRectangle(rect);
            }
        }
        #endregion

        #region "***********[ données graphiques ]*********"
        public virtual SizeF ManipulatedObjectSpotOffset
        {
            get
            {
                return this.m_manipulated_spot_offset;
            }
            set
            {
                this.m_manipulated_spot_offset = value;
            }
        }

        /// <summary>
        /// Example: Location (100,50) with offset (10,-5) gives (110,45).
        /// </summary>
        public virtual PointF ManipulatedObjectSpot
        {
            get
            {
                return PointF.Add(this.Location, this.ManipulatedObjectSpotOffset);
            }
        }

        #endregion

        #region "***********[ Méthodes d'Interface ]*************"
        private bool m_MustBeVisible = false;
        /// <summary>
        /// Reads as visible while MustBeVisible is set, even if the base is hidden. Writing only
        /// changes the base flag, so hiding does not show in the getter until MustBeVisible is
        /// cleared.
        /// </summary>
        public override bool Visible
        {
            get
            {
                return m_MustBeVisible || base.Visible;
            }
            set
            {
                base.Visible = value;
            }
        }
        public bool MustBeVisible
        {
            get
            {
                return m_MustBeVisible;
            }
            set
            {
                m_MustBeVisible = value;
                // The change is announced through Changed with InvalidateViewChange and empty
                // rectangles.
                this.Changed(InvalidateViewChange, 0, null, RectangleF.Empty, 0, null, RectangleF.Empty);
            }
        }
        /// <summary>
        /// Replaces only the frame's pen; the pen field, which the tail of IconTailManipulator
        /// shares, keeps its value.
        /// </summary>
        public Pen Pen
        {
            set
            {
                this.Shape.Pen = value;
            }
        }
        #endregion

        public IconManipulator(System.Drawing.Image image)
        {
            this.SkipsUndoManager = true;
            // Half-transparent red pen, shared with the frame here and with the tail in
            // IconTailManipulator.
            this.pen = new Pen(Color.FromArgb(128, Color.Red));
            this.pen.DashStyle = DashStyle.Solid;
            this.Icon = new GoImage();
            this.Icon.Image = image;
            this.Icon.SkipsUndoManager = true;
            // The icon starts at 20 by 20, and the frame below is sized from these bounds.
            this.Icon.Size = new System.Drawing.SizeF(20, 20);
            this.Icon.Visible = true;
            this.Icon.Selectable = false;


            GraphicsPath path = new GraphicsPath();
            // Example: icon bounds (0,0,20,20) inflate to (-2,-2,24,24) and then shift to
            // (-1,-1,24,24).
            RectangleF rect = RectangleF.Inflate(Icon.Bounds, 2, 2);
            rect.Offset(1, 1);
            path.AddRectangle(rect);
            this.Shape = new PLCDecorationPath(path);
            this.Shape.SkipsUndoManager = true;
            this.Shape.Pen = pen;
            this.Shape.Visible = true;
            this.Shape.Selectable = false;

            this.Editable = false;
            Icon.Movable = false;
            this.Movable = false;
            Shape.Movable = false;
            this.Printable = false;
            this.Reshapable = false;
            this.Resizable = false;
            this.Selectable = false;
            this.PickableBackground = true;
            this.Add(Icon);
            this.Add(this.Shape);
        }

        #region GoOebject Members

        public override void Paint(Graphics g, GoView view)
        {
            // Children are painted first; while active, a half-transparent red rectangle then
            // covers the icon.
            base.Paint(g, view);
            if (active)
            {

                Color col = Color.FromArgb(128, Color.Red);
                g.FillRectangle(new SolidBrush(col), Icon.Bounds);
            }
        }

        public override bool OnEnterLeave(GoObject from, GoObject to, GoView view)
        {
            // Leaving toward any other object deactivates and hides the group, though
            // MustBeVisible still keeps Visible reading true.
            if (to != this)
            {
                
                this.ActionActivated = false;
                this.Visible = false;

            }
            return base.OnEnterLeave(from, to, view);
        }

        public override bool OnMouseOver(GoInputEventArgs evt, GoView view)
        {
            // Activation tracks whether the document point is over the icon itself, not the frame
            // or the tail. Each call goes through ActionActivated and so raises a change.
            RectangleF area = Icon.Bounds;
            if (area.Contains(evt.DocPoint))
            {
                this.ActionActivated = true;
            }
            else 
            {
                this.ActionActivated = false;
            }
            return base.OnMouseOver(evt, view);
        }


        public override void LayoutChildren(GoObject childchanged)
        {
            // Keeps the frame centred on the icon once initialization is over.
            if (!Initializing)
            {
                this.Shape.Center = Icon.Center;
            }
        }

        public virtual bool ActionActivated
        {
            get { return active; }
            set 
            {
                // Unlike the action handlers below, which write active directly, this setter also
                // raises a change covering the group bounds.
                active = value;
                this.Changed(InvalidateViewChange, 0, null, this.Bounds, 0, null, this.Bounds);
            }
        }

        public virtual bool ActionEnabled
        {
            get { return true; }
            set { }
        }

        public virtual void OnAction(GoView view, GoInputEventArgs e)
        {
            this.active = false;
        }

        public virtual void OnActionActivated(GoView view, GoInputEventArgs e)
        {
            active = true;
        }

        public virtual void OnActionAdjusted(GoView view, GoInputEventArgs e)
        {
        }

        /// <summary>
        /// Flipping Visible and restoring it leaves visibility as it was; the getter also counts
        /// MustBeVisible.
        /// </summary>
        public virtual void OnActionCancelled(GoView view)
        {
            this.active = false;
            bool old_value = Visible;
            Visible = !old_value;
            Visible = old_value;
        }
        #endregion

    }
    /// <summary>
    /// Icône qui sert de manipulateur
    /// </summary>
    public class IconTailManipulator : IconManipulator
    {
        /// <summary>
        /// Change hint raised when the action is activated.
        /// </summary>
        public const int ManipulatorActivated = 11001;

        protected PLCDecorationPath tail = null;

        public override PointF Location
        {
            // The location is the last point of the tail path, which is the tail tip.
            get { return this.tail.Path.GetLastPoint(); }
            set 
            {
                // The whole group moves by the distance from the current tip to the value.
                // Example: tip (40,40) and value (50,45) shift Position by (10,5).
                PointF oldP = this.tail.Path.GetLastPoint();
                this.Position = PointF.Add(this.Position, new SizeF(value.X - oldP.X, value.Y - oldP.Y));
            }
        }

        public GraphicsPath Tail
        {
            set 
            {
                tail.Path = value;
            }
        }

        public SizeF TailToIconSpot
        {
            set
            {
                // Stores the offset from the tail tip to the icon centre and lays the children out
                // at once. Example: tip (40,40) with offset (15,-10) puts the icon centre at
                // (55,30).
                tailToIconSpot = value;
                this.LayoutChildren(null);
            }
        }

        protected SizeF tailToIconSpot = SizeF.Empty;
  

        public IconTailManipulator(System.Drawing.Image image, GraphicsPath taiL)
            : base(image)
        {
            // The tail shares the group's pen object with the frame.
            tail = new PLCDecorationPath(taiL);
            tail.SkipsUndoManager = true;
            tail.Pen = this.pen;
            tail.Visible = true;
            this.Add(tail);
        }

        public override void Paint(Graphics g, GoView view)
        {
            base.Paint(g, view);
        }

        public override void LayoutChildren(GoObject childchanged)
        {
            if (!Initializing)
            {
                // tail is null until this class's constructor body runs, so until then only the
                // base layout applies.
                if (tail != null)
                {
                    Icon.Center = PointF.Add(Location, tailToIconSpot);
                }
            }
            // Runs after the icon is placed, so the frame centres on the icon's new position.
            base.LayoutChildren(childchanged);
        }

        public override void OnActionAdjusted(GoView view, GoInputEventArgs e)
        {
        }

        public override void OnActionCancelled(GoView view)
        {
            this.active = false;
            bool old_value = Visible;
            Visible = !old_value;
            Visible = old_value;
            
        }

        /// <summary>
        /// Only raises ManipulatorActivated; the base is not called, so active is not set here.
        /// </summary>
        public override void OnActionActivated(GoView view, GoInputEventArgs e)
        {
            this.Changed(ManipulatorActivated, 0, null, RectangleF.Empty, 0, null, RectangleF.Empty);
        }
    }

    #region "****************[ Manipulateurs concrets ]******************"


 
    /// <summary>
    /// Déplacement d'objets soit  par description de la queue du 
    /// pointeur souris soit au mouvement de la souris
    /// </summary>
public class MoveManipulator : IconTailManipulator
{
    public const int ManipulatorClicked = 11000;
    /// <summary>
    /// The object this manipulator was created for.
    /// </summary>
    protected GoObject m_man_obj = null;

    public MoveManipulator(GoObject manipulatedObj, System.Drawing.Image image, GraphicsPath taiL)
        : base(image, taiL)
    {
        m_man_obj = manipulatedObj;
    }

    public override void OnActionAdjusted(GoView view, GoInputEventArgs e)
    {
    }

    /// <summary>
    /// Cancelling hides the manipulator instead of restoring its visibility.
    /// </summary>
    public override void OnActionCancelled(GoView view)
    {
        this.active = false;
        Visible = false;
    }

    public override void OnActionActivated(GoView view, GoInputEventArgs e)
    {
        base.OnActionActivated(view, e);
        // After the base raises ManipulatorActivated, ManipulatorClicked is raised with the view
        // passed as an argument.
        this.Changed(ManipulatorClicked, 0, view, RectangleF.Empty, 0, null, RectangleF.Empty);
    }
}

    /// <summary>
    /// Manipulateur par click sur une icône
    /// </summary>
    public class ClickManipulator : IconTailManipulator
    {
        public const int ManipulatorClicked = 11000;

        public ClickManipulator(System.Drawing.Image image, GraphicsPath taiL)
            : base(image, taiL)
        {
        }

        public override void OnAction(GoView view, GoInputEventArgs e)
        {
            this.active = false;
        }

        public override void OnActionCancelled(GoView view)
        {
            this.active = false;
            Visible = false;
        }

        /// <summary>
        /// Raises ManipulatorActivated, then ManipulatorClicked, then clears active, so the icon
        /// does not stay highlighted.
        /// </summary>
        public override void OnActionActivated(GoView view, GoInputEventArgs e)
        {
            base.OnActionActivated(view, e);
            this.Changed(ManipulatorClicked, 0, null, RectangleF.Empty, 0, null, RectangleF.Empty);
            active = false;
        }
    }

    /// <summary>
    /// Manipulateur d'icone par un event clic (mouseDown et mouseUp)
    /// </summary>
    public class ClickIconManipulator : IconManipulator
    {
        /// <summary>
        /// A press raises ManipulatorMouseDown from OnActionActivated; the release raises
        /// ManipulatorClicked and then ManipulatorMouseUp from OnAction.
        /// </summary>
        public const int ManipulatorClicked = 11000;
        public const int ManipulatorMouseDown = 11001;
        public const int ManipulatorMouseUp = 11002;

        public ClickIconManipulator(System.Drawing.Image image)
            : base(image)
        {
        }

        public override void OnAction(GoView view, GoInputEventArgs e)
        {
            this.Changed(ManipulatorClicked, 0, null, RectangleF.Empty, 0, null, RectangleF.Empty);
            this.Changed(ManipulatorMouseUp, 0, null, RectangleF.Empty, 0, null, RectangleF.Empty);
            this.active = false;
        }

        public override void OnActionCancelled(GoView view)
        {
            this.active = false;
            Visible = false;
        }

        public override void OnActionActivated(GoView view, GoInputEventArgs e)
        {
            // The base sets active, then the mouse-down change is raised and active is cleared
            // again.
            base.OnActionActivated(view, e);
            this.Changed(ManipulatorMouseDown, 0, null, RectangleF.Empty, 0, null, RectangleF.Empty);
            this.active = false;
        }
    }

    /// <summary>
    /// Déplacement d'objets (par mouvement de souris seulement ... NT)
    /// </summary>

    public class MoveManipulatorNT : IconTailManipulator
    {
        private const int ManipulatorMoved = 11000;

        public MoveManipulatorNT(System.Drawing.Image image, GraphicsPath taiL)
            : base(image, taiL)
        {
        }

        public override void OnActionAdjusted(GoView view, GoInputEventArgs e)
        {
            // While dragging, the pointer is clipped into the schema bounds, snapped to the grid
            // and assigned to Location, which moves the group so the tail tip lands there. Nothing
            // moves when the document is not a PLCSchemaDocument.
            if (this.ParentSchemaDocument != null)
            {
                PointF loc = ParentSchemaDocument.ClipPointIntoSchemaBounds(e.DocPoint);
                loc = ParentSchemaDocument.AlignPointWithGrid(loc);

                this.Location = loc;
            }
        }

        public override void OnActionCancelled(GoView view)
        {
            this.active = false;
            Visible = false;
        }

        public override void OnActionActivated(GoView view, GoInputEventArgs e)
        {
            base.OnActionActivated(view, e);

            // Moves the screen cursor by the document offset between the press point and
            // ManipulatedObjectSpot, truncated to whole units. Example: press (120,80), spot
            // (110,75) and cursor (500,300) give (490,295).
            System.Drawing.Point p = new System.Drawing.Point(System.Windows.Forms.Cursor.Position.X - (int)(e.DocPoint.X - ManipulatedObjectSpot.X), System.Windows.Forms.Cursor.Position.Y - (int)(e.DocPoint.Y - ManipulatedObjectSpot.Y));
            System.Windows.Forms.Cursor.Position = p;
        }



    }

    #endregion
}
