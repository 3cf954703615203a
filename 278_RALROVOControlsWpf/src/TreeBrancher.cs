/*
 * Draws the dashed connector lines for one row of a tree shown inside a DataGrid: a vertical line
 * through each open ancestor level, an elbow from the row's own parent line to the row, and a stub
 * below an expanded row. The dependency properties feed geometry and pen style, and their change
 * callbacks only raise one of three invalidation flags. OnRender then pulls three cached Drawings,
 * and each one is rebuilt on read only when its flag is set or caching is turned off. Whether
 * anything is drawn at all comes from TreeBranchManager when the control registers with its
 * DataGrid ancestor, and from later UpdateDrawState calls.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using RALROVO.Core.Extensions;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// The three named template parts are looked up whenever a template is applied; a template
    /// without them still works, since failed lookups just leave the fields null.
    /// </summary>
    [TemplatePart(Name = c_DepthRectangleTemplateName, Type = typeof(Rectangle))]
    [TemplatePart(Name = c_ExpandButtonTemplateName, Type = typeof(ToggleButton))]
    [TemplatePart(Name = c_SpacerRectangleTemplateName, Type = typeof(Rectangle))]
    public class TreeBrancher : Control
    {
        /// <summary>
        /// Handle returned by ParentStates.AddOnChanged, kept so the subscription can be disposed
        /// when ParentStates is replaced or the control unloads; null means no subscription is
        /// live.
        /// </summary>
        private IDisposable m_ParentStatesSubscription;

        /// <summary>
        /// Gate checked in OnRender; it starts false, so nothing is drawn until
        /// RegisterTreeBrancher or UpdateDrawState turns it on.
        /// </summary>
        private bool m_IsDrawingLines;

        private const string c_DepthRectangleTemplateName = "PART_DepthRectangle";
        private Rectangle m_DepthRectangle;
        private Rectangle DepthRectangle
        {
            get => m_DepthRectangle;
            set => m_DepthRectangle = value;
        }

        private const string c_ExpandButtonTemplateName = "PART_ExpandButton";
        private ToggleButton m_ExpandButton;
        private ToggleButton ExpandButton
        {
            get => m_ExpandButton;
            set => m_ExpandButton = value;
        }

        private const string c_SpacerRectangleTemplateName = "PART_SpacerRectangle";
        private Rectangle m_SpacerRectangle;
        private Rectangle SpacerRectangle
        {
            get => m_SpacerRectangle;
            set => m_SpacerRectangle = value;
        }



        /// <summary>
        /// Horizontal position, in device-independent units, of this row's level; every line x
        /// coordinate is derived from it, so a change invalidates all three cached drawings.
        /// </summary>
        public static readonly DependencyProperty DepthProperty = DependencyProperty.Register(
            "Depth",
            typeof(double),
            typeof(TreeBrancher),
            new FrameworkPropertyMetadata
            (
                0d,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsArrange |
                FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                FrameworkPropertyMetadataOptions.AffectsParentArrange |
                FrameworkPropertyMetadataOptions.AffectsRender,
                DepthChanged
            )
        );
        /// <summary>
        /// Any change marks all three line drawings stale; the render itself comes from the
        /// AffectsRender option, not from this callback.
        /// </summary>
        private static void DepthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeBrancher branch = d as TreeBrancher;
            if (branch != null)
                if (e.NewValue != e.OldValue)
                    branch.InvalidateAllLines();
        }
        public double Depth
        {
            get => (double)GetValue(DepthProperty);
            set => SetValue(DepthProperty, value);
        }



        /// <summary>
        /// Added to each ancestor state's Depth in DrawParentLines only; this row's own Depth is
        /// used without it.
        /// </summary>
        public static readonly DependencyProperty DepthOffsetProperty = DependencyProperty.Register(
            "DepthOffset",
            typeof(double),
            typeof(TreeBrancher),
            new FrameworkPropertyMetadata
            (
                0d,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsArrange |
                FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                FrameworkPropertyMetadataOptions.AffectsParentArrange |
                FrameworkPropertyMetadataOptions.AffectsRender,
                DepthOffsetChanged
            )
        );
        private static void DepthOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeBrancher branch = d as TreeBrancher;
            if (branch != null)
                if (e.NewValue != e.OldValue)
                    branch.InvalidateAllLines();
        }
        public double DepthOffset
        {
            get => (double)GetValue(DepthOffsetProperty);
            set => SetValue(DepthOffsetProperty, value);
        }



        /// <summary>
        /// Binds two-way by default, so toggling it here writes back to the bound row state; a
        /// change marks only the expanded-line stub stale.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            "IsExpanded",
            typeof(bool),
            typeof(TreeBrancher),
            new FrameworkPropertyMetadata
            (
                false,
                FrameworkPropertyMetadataOptions.AffectsRender |
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                IsExpandedChanged
            )
        );

        /// <summary>
        /// Shared by IsExpanded and IsExpandable, because both decide whether DrawIsExpandedLine
        /// draws anything.
        /// </summary>
        private static void IsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeBrancher branch = d as TreeBrancher;
            if (branch != null)
                if (e.NewValue != e.OldValue)
                    branch.m_IsExpandedLineInvalidated = true;
        }
        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        /// <summary>
        /// Reuses IsExpandedChanged, since the stub is drawn only when this and IsExpanded are both
        /// true.
        /// </summary>
        public static readonly DependencyProperty IsExpandableProperty = DependencyProperty.Register(
            "IsExpandable",
            typeof(bool),
            typeof(TreeBrancher),
            new FrameworkPropertyMetadata
            (
                false,
                FrameworkPropertyMetadataOptions.AffectsRender,
                IsExpandedChanged
            )
        );
        public bool IsExpandable
        {
            get => (bool)GetValue(IsExpandableProperty);
            set => SetValue(IsExpandableProperty, value);
        }



        /// <summary>
        /// Decides whether this row's vertical parent line stops at mid-height (last child) or runs
        /// the full height, so a change marks only OwnParentLine stale.
        /// </summary>
        public static readonly DependencyProperty IsLastChildProperty = DependencyProperty.Register(
            "IsLastChild",
            typeof(bool),
            typeof(TreeBrancher),
            new FrameworkPropertyMetadata
            (
                false,
                FrameworkPropertyMetadataOptions.AffectsRender,
                IsLastChildChanged
            )
        );
        private static void IsLastChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeBrancher branch = d as TreeBrancher;
            if (branch != null)
                if (e.NewValue != e.OldValue)
                    branch.m_OwnParentLineInvalidated = true;
        }
        public bool IsLastChild
        {
            get => (bool)GetValue(IsLastChildProperty);
            set => SetValue(IsLastChildProperty, value);
        }



        /// <summary>
        /// Holds one state per ancestor level; DrawParentLines draws a full-height line for each
        /// ancestor that is not a last child.
        /// </summary>
        public static readonly DependencyProperty ParentStatesProperty = DependencyProperty.Register(
            "ParentStates",
            typeof(TreeBranchParentStates),
            typeof(TreeBrancher),
            new FrameworkPropertyMetadata
            (
                null,
                FrameworkPropertyMetadataOptions.AffectsRender,
                ParentStatesChanged
            )
        );
        /// <summary>
        /// Runs on every assignment: it drops the old subscription first, so at most one stays
        /// live, then subscribes to the new object so in-place changes to it also redraw.
        /// </summary>
        private static void ParentStatesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeBrancher branch = d as TreeBrancher;
            if (branch != null)
            {
                if (branch.m_ParentStatesSubscription != null)
                {
                    branch.m_ParentStatesSubscription.Dispose();
                    branch.m_ParentStatesSubscription = null;
                }
                TreeBranchParentStates oldVal = e.OldValue as TreeBranchParentStates;
                TreeBranchParentStates newVal = e.NewValue as TreeBranchParentStates;
                // Redraws when a states object appears, or when a different object replaces the
                // old one and IsVisuallySameAs says it differs; a swap that looks the same keeps
                // the cached drawing.
                if ((oldVal == null && newVal != null) || (newVal != oldVal && !oldVal.IsVisuallySameAs(newVal)))
                    branch.m_ParentLinesInvalidated = true;
                TreeBranchParentStates states = branch.ParentStates;
                if (states != null)
                {
                    // The callback sets the flag and calls InvalidateVisual itself, because a
                    // change inside the object does not go through the dependency property system.
                    branch.m_ParentStatesSubscription = states.AddOnChanged((TreeBranchParentStates state) =>
                    {
                        branch.m_ParentLinesInvalidated = true;
                        branch.InvalidateVisual();
                    }, "ParentState");
                }
            }
        }
        public TreeBranchParentStates ParentStates
        {
            get => (TreeBranchParentStates)GetValue(ParentStatesProperty);
            set => SetValue(ParentStatesProperty, value);
        }


        private static readonly double m_DefaultExpandButtonWidth = 22d;
        public static readonly DependencyProperty ExpandButtonWidthProperty = DependencyProperty.Register(
            "ExpandButtonWidth",
            typeof(double),
            typeof(TreeBrancher),
            new FrameworkPropertyMetadata
            (
                m_DefaultExpandButtonWidth,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsArrange |
                FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                FrameworkPropertyMetadataOptions.AffectsParentArrange |
                FrameworkPropertyMetadataOptions.AffectsRender,
                ExpandButtonWidthChanged
            )
        );

        private static void ExpandButtonWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeBrancher branch = d as TreeBrancher;
            if (branch != null)
                if (e.NewValue != e.OldValue)
                    branch.InvalidateAllLines();
        }
        public double ExpandButtonWidth
        {
            get => (double)GetValue(ExpandButtonWidthProperty);
            set => SetValue(ExpandButtonWidthProperty, value);
        }



        /// <summary>
        /// When true, all three Drawings are rebuilt on every render, whatever the invalidation
        /// flags say.
        /// </summary>
        public static readonly DependencyProperty DisableLineCachingProperty = DependencyProperty.Register(
            "DisableLineCaching",
            typeof(bool),
            typeof(TreeBrancher),
            new FrameworkPropertyMetadata
            (
                false,
                FrameworkPropertyMetadataOptions.AffectsRender
            )
        );
        public bool DisableLineCaching
        {
            get => (bool)GetValue(DisableLineCachingProperty);
            set => SetValue(DisableLineCachingProperty, value);
        }



        /// <summary>
        /// Pen thickness; besides the stroke, it shifts the elbow's end point and the pixel
        /// guidelines in DrawLine.
        /// </summary>
        private static readonly double m_DefaultLineWidth = 1d;
        public static readonly DependencyProperty LineWidthProperty = DependencyProperty.Register(
            "LineWidth",
            typeof(double),
            typeof(TreeBrancher),
            new FrameworkPropertyMetadata
            (
                m_DefaultLineWidth,
                FrameworkPropertyMetadataOptions.AffectsRender,
                LineStyleChanged
            )
        );
        public double LineWidth
        {
            get => (double)GetValue(LineWidthProperty);
            set => SetValue(LineWidthProperty, value);
        }



        /// <summary>
        /// Default dash pattern, taken from the standard dashed style.
        /// </summary>
        private static readonly DoubleCollection m_DefaultDashes = DashStyles.Dash.Dashes;
        public static readonly DependencyProperty LineDashStyle_DashesProperty = DependencyProperty.Register(
            "LineDashStyle_Dashes",
            typeof(DoubleCollection),
            typeof(TreeBrancher),
            new FrameworkPropertyMetadata
            (
                m_DefaultDashes,
                FrameworkPropertyMetadataOptions.AffectsRender,
                LineStyleChanged
            )
        );
        public DoubleCollection LineDashStyle_Dashes
        {
            get => (DoubleCollection)GetValue(LineDashStyle_DashesProperty);
            set => SetValue(LineDashStyle_DashesProperty, value);
        }

        private static readonly double m_DefaultDashOffset = DashStyles.Dash.Offset;
        public static readonly DependencyProperty LineDashStyle_OffsetProperty = DependencyProperty.Register(
            "LineDashStyle_Offset",
            typeof(double),
            typeof(TreeBrancher),
            new FrameworkPropertyMetadata
            (
                m_DefaultDashOffset,
                FrameworkPropertyMetadataOptions.AffectsRender,
                LineStyleChanged
            )
        );
        public double LineDashStyle_Offset
        {
            get => (double)GetValue(LineDashStyle_OffsetProperty);
            set => SetValue(LineDashStyle_OffsetProperty, value);
        }

        /// <summary>
        /// Black at alpha 100 of 255, giving a semi-transparent line by default.
        /// </summary>
        private static readonly Color m_DefaultLineColor = Color.FromArgb(100, 0, 0, 0);
        public static readonly DependencyProperty LineColorProperty = DependencyProperty.Register(
            "LineColor",
            typeof(Color),
            typeof(TreeBrancher),
            new FrameworkPropertyMetadata
            (
                m_DefaultLineColor,
                FrameworkPropertyMetadataOptions.AffectsRender,
                LineStyleChanged
            )
        );
        public Color LineColor
        {
            get => (Color)GetValue(LineColorProperty);
            set => SetValue(LineColorProperty, value);
        }
        /// <summary>
        /// Shared by all four style properties: it builds new pens before marking every drawing
        /// stale, so the next render draws with the new style.
        /// </summary>
        private static void LineStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeBrancher branch = d as TreeBrancher;
            if (branch != null)
            {
                if (e.NewValue != e.OldValue)
                {
                    branch.UpdatePens();
                    branch.InvalidateAllLines();
                }
            }
        }

        /// <summary>
        /// Makes the control pick up its default style from the theme keyed by TreeBrancher.
        /// </summary>
        static TreeBrancher()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeBrancher), new FrameworkPropertyMetadata(typeof(TreeBrancher)));
        }

        private Pen m_HorizontaLinePen;
        private Pen m_VerticalLinePen;

        /// <summary>
        /// Built lazily on first read; a pen set through this setter is replaced by the next style
        /// property change, since UpdatePens overwrites both fields.
        /// </summary>
        public Pen HorizotanLinePen
        {
            get
            {
                if (m_HorizontaLinePen == null)
                    UpdatePens();
                return m_HorizontaLinePen;
            }
            set => m_HorizontaLinePen = value;
        }

        public Pen VerticalLinePen
        {
            get
            {
                if (m_VerticalLinePen == null)
                    UpdatePens();
                return m_VerticalLinePen;
            }
            set => m_VerticalLinePen = value;
        }

        /// <summary>
        /// Both pens come out the same, each with its own brush and DashStyle built from the
        /// current LineColor, LineWidth and dash properties.
        /// </summary>
        private void UpdatePens()
        {
            this.m_HorizontaLinePen = new Pen(new SolidColorBrush(LineColor), LineWidth);
            this.m_HorizontaLinePen.DashStyle = new DashStyle(LineDashStyle_Dashes, LineDashStyle_Offset);
            this.m_VerticalLinePen = new Pen(new SolidColorBrush(LineColor), LineWidth);
            this.m_VerticalLinePen.DashStyle = new DashStyle(LineDashStyle_Dashes, LineDashStyle_Offset);
        }

        /// <summary>
        /// Needed whenever geometry shared by all lines changes (Depth, DepthOffset, button width,
        /// height) or the pens change.
        /// </summary>
        private void InvalidateAllLines()
        {
            m_IsExpandedLineInvalidated = true;
            m_OwnParentLineInvalidated = true;
            m_ParentLinesInvalidated = true;
        }

        /// <summary>
        /// All three flags start true, so the first render builds every drawing.
        /// </summary>
        private bool m_ParentLinesInvalidated = true;
        private bool m_OwnParentLineInvalidated = true;
        private bool m_IsExpandedLineInvalidated = true;

        /// <summary>
        /// Both handlers are hooked here; OnLoaded rehooks Unloaded because OnUnloaded unhooks
        /// itself.
        /// </summary>
        public TreeBrancher()
        {
            this.Unloaded += OnUnloaded;
            this.Loaded += OnLoaded;
        }
        /// <summary>
        /// On each load the unload handler is attached again and the ParentStates subscription is
        /// recreated if it was dropped.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps exactly one Unloaded handler, whether or not an earlier
            // unload has already removed it.
            this.Unloaded -= OnUnloaded;
            this.Unloaded += OnUnloaded;
            TreeBranchParentStates states = ParentStates;
            // Only resubscribes if OnUnloaded disposed the subscription; if ParentStatesChanged
            // already made one, it is kept.
            if (m_ParentStatesSubscription == null && states != null)
            {
                m_ParentStatesSubscription = states.AddOnChanged((TreeBranchParentStates state) =>
                {
                    m_ParentLinesInvalidated = true;
                    InvalidateVisual();
                }, "ParentState");
                // The states may have changed while unloaded with no one listening, so parent
                // lines are rebuilt at once.
                m_ParentLinesInvalidated = true;
                InvalidateVisual();
            }
        }
        /// <summary>
        /// Every drawing uses ActualHeight, so a height change makes them all stale; width changes
        /// leave the caches alone.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (sizeInfo.HeightChanged)
            {
                InvalidateAllLines();
                InvalidateVisual();
            }
        }
        /// <summary>
        /// Disposing here lets the control release its subscription to ParentStates while it is out
        /// of the tree; OnLoaded creates it again.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= OnUnloaded;
            if (m_ParentStatesSubscription != null)
            {
                m_ParentStatesSubscription.Dispose();
                m_ParentStatesSubscription = null;
            }
        }

        /// <summary>
        /// Cached Drawing of the ancestor lines, replaced whenever it is rebuilt.
        /// </summary>
        private Drawing m_CachedParentLines;
        private Drawing ParentLines
        {
            get
            {
                // Records into a throwaway DrawingVisual and keeps its Drawing, so repeated
                // renders replay the recording instead of redrawing the lines.
                if (m_ParentLinesInvalidated || DisableLineCaching)
                {
                    DrawingVisual drawGroup = new DrawingVisual();
                    using (DrawingContext dc = drawGroup.RenderOpen())
                    {
                        DrawParentLines(dc);
                    }
                    m_CachedParentLines = drawGroup.Drawing;
                    m_ParentLinesInvalidated = false;
                }
                return m_CachedParentLines;
            }
        }

        /// <summary>
        /// Cached elbow for this row, rebuilt on the same rule as ParentLines but keyed on its own
        /// flag.
        /// </summary>
        private Drawing m_CachedOwnParentLine;
        private Drawing OwnParentLine
        {
            get
            {
                if (m_OwnParentLineInvalidated || DisableLineCaching)
                {
                    DrawingVisual drawGroup = new DrawingVisual();
                    using (DrawingContext dc = drawGroup.RenderOpen())
                    {
                        DrawOwnParentLine(dc);
                    }
                    m_CachedOwnParentLine = drawGroup.Drawing;
                    m_OwnParentLineInvalidated = false;
                }
                return m_CachedOwnParentLine;
            }
        }

        /// <summary>
        /// Cached stub below an expanded row; when the row is collapsed the rebuilt Drawing holds
        /// nothing.
        /// </summary>
        private Drawing m_CachedIsExpandedLine;
        private Drawing IsExpandedLine
        {
            get
            {
                if (m_IsExpandedLineInvalidated || DisableLineCaching)
                {
                    DrawingVisual drawGroup = new DrawingVisual();
                    using (DrawingContext dc = drawGroup.RenderOpen())
                    {
                        DrawIsExpandedLine(dc);
                    }
                    m_CachedIsExpandedLine = drawGroup.Drawing;
                    m_IsExpandedLineInvalidated = false;
                }
                return m_CachedIsExpandedLine;
            }
        }

        /// <summary>
        /// Guidelines offset by half the pen thickness from each end snap the stroke to device
        /// pixels, so a 1-unit line at x = 33 gets guidelines at 33.5 and 32.5 and renders crisp
        /// rather than blurred across two pixels.
        /// </summary>
        private void DrawLine(DrawingContext target, Point start, Point end, Pen pen)
        {
            GuidelineSet guidelines = new GuidelineSet();
            guidelines.GuidelinesX.Add(start.X + pen.Thickness / 2);
            guidelines.GuidelinesX.Add(end.X - pen.Thickness / 2);
            guidelines.GuidelinesY.Add(start.Y + pen.Thickness / 2);
            guidelines.GuidelinesY.Add(end.Y - pen.Thickness / 2);
            target.PushGuidelineSet(guidelines);
            target.DrawLine(pen, start, end);
        }


        /// <summary>
        /// The stub goes from just under the expand button down to the row's bottom edge, linking
        /// to the first child row below.
        /// </summary>
        private void DrawIsExpandedLine(DrawingContext target)
        {
            if (IsExpanded && IsExpandable)
            {
                // Assumed half height of the expand glyph, so the stub starts just under it.
                const double halfButtonDim = 5d;
                // With Depth 44, button width 22 and height 20, the stub runs from (55, 15) to
                // (55, 20).
                Point top = new Point(Depth + ExpandButtonWidth / 2, ActualHeight / 2 + halfButtonDim);
                Point bottom = new Point(Depth + ExpandButtonWidth / 2, ActualHeight);
                DrawLine(target, top, bottom, VerticalLinePen);
            }
        }

        /// <summary>
        /// Each ancestor that still has later siblings gets a full-height vertical line; a
        /// last-child ancestor's line has ended at an earlier row, so it is skipped.
        /// </summary>
        private void DrawParentLines(DrawingContext target)
        {
            TreeBranchParentStates states = ParentStates;
            if (states == null)
                return;
            foreach (TreeBranchState state in
                (
                    from state
                    in states.ParentStates
                    where !state.IsLastChild
                    orderby state.Depth
                    select state
                )
            )
            {
                // With a state Depth of 22, DepthOffset 22 and button width 22, the line is drawn
                // at x = 44 − 11 = 33; levels at or below zero are not drawn.
                double depth = state.Depth + DepthOffset;
                if (!state.IsLastChild && depth > 0d)
                {
                    Point start = new Point(depth - ExpandButtonWidth / 2, 0);
                    Point end = new Point(depth - ExpandButtonWidth / 2, ActualHeight);
                    DrawLine(target, start, end, HorizotanLinePen);
                }
            }
        }

        /// <summary>
        /// A root row at Depth 0 has no parent line, so it draws nothing.
        /// </summary>
        private void DrawOwnParentLine(DrawingContext target)
        {
            if (Depth == 0)
                return;
            // Horizontal arm from a quarter button width right of Depth back to the parent's
            // vertical line; with Depth 44, width 22, thickness 1 and height 20 it runs from
            // (49.5, 10) to (34, 10), stopping half a stroke plus half a unit right of the
            // vertical at x = 33.
            Point from = new Point(Depth + ExpandButtonWidth / 4, ActualHeight / 2);
            Point to = new Point(Depth - ExpandButtonWidth / 2 + (HorizotanLinePen.Thickness / 2) + 0.5, ActualHeight / 2);
            DrawLine(target, from, to, HorizotanLinePen);
            
            Point top, bottom;
            // A last child ends the parent's vertical at mid-height, making an L; any other child
            // carries it to the bottom so it continues into the next sibling's row.
            if (IsLastChild)
            {
                top = new Point(Depth - ExpandButtonWidth / 2, 0);
                bottom = new Point(Depth - ExpandButtonWidth / 2, ActualHeight / 2);
                DrawLine(target, top, bottom, VerticalLinePen);
            }
            else
            {
                top = new Point(Depth - ExpandButtonWidth / 2, 0);
                bottom = new Point(Depth - ExpandButtonWidth / 2, ActualHeight);
                DrawLine(target, top, bottom, VerticalLinePen);
            }
        }

        /// <summary>
        /// Registration with TreeBranchManager happens at most once, and only after a DataGrid
        /// ancestor is found; if none is found yet, the next template application tries again.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (!m_IsRegistered)
            {
                DataGrid dataGrid = VisualTreeHelpers.FindVisualParent<DataGrid>(this);
                if (dataGrid != null)
                {
                    // The manager's return value sets the first draw state; later changes come
                    // through UpdateDrawState.
                    this.m_IsDrawingLines = TreeBranchManager.Current.RegisterTreeBrancher(dataGrid, this);
                    this.m_IsRegistered = true;
                }
            }
            AttachToVisualTree();
        }
        /// <summary>
        /// Clears the old part references first, so parts missing from a new template end up null
        /// rather than pointing into the old one.
        /// </summary>
        private void AttachToVisualTree()
        {
            DetachFromVisualTree();

            DepthRectangle = GetTemplateChild(c_DepthRectangleTemplateName) as Rectangle;
            ExpandButton = GetTemplateChild(c_ExpandButtonTemplateName) as ToggleButton;
            SpacerRectangle = GetTemplateChild(c_SpacerRectangleTemplateName) as Rectangle;
        }
        private void DetachFromVisualTree()
        {
            if (DepthRectangle != null)
            {
                DepthRectangle = null;
            }
            if (ExpandButton != null)
            {
                ExpandButton = null;
            }
            if (SpacerRectangle != null)
            {
                SpacerRectangle = null;
            }
        }

        /// <summary>
        /// Set once RegisterTreeBrancher has been called, so a template reapplied later does not
        /// register this control a second time.
        /// </summary>
        private bool m_IsRegistered = false;
        /// <summary>
        /// Redraws only when the state actually flips, so repeated calls with the same value cost
        /// nothing.
        /// </summary>
        public void UpdateDrawState(bool newState)
        {
            if (this.m_IsDrawingLines != newState)
            {
                this.m_IsDrawingLines = newState;
                this.InvalidateVisual();
            }
        }
        /// <summary>
        /// Draw order is stub, elbow, then ancestor lines; each getter rebuilds its cached Drawing
        /// first if its flag is set.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (this.m_IsDrawingLines)
            {
                drawingContext.DrawDrawing(IsExpandedLine);
                drawingContext.DrawDrawing(OwnParentLine);
                drawingContext.DrawDrawing(ParentLines);
            }
        }
    }
}
