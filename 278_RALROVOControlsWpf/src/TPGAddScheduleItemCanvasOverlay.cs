/*
 * Lets the user drag out a selection over a grid of 7 equal rows, each spanning 1440 units across
 * the control's width, and turns that selection into schedule items. Global mouse hooks from
 * HookManager deliver screen coordinates. Mouse-down anchors the drag, mouse-move snaps the cursor
 * marker and the selection rectangle to grid cells, and mouse-up builds one TPGScheduleItem per
 * covered row and hands each one to the strategy. While the left button is down, the visibility of
 * m_SelectionArea acts as the flag that a drag is in progress, and its Content carries the current
 * From/To values between the handlers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Forms;
using System.Windows.Input;
using Point = System.Windows.Point;
using Binding = System.Windows.Data.Binding;

namespace RALROVO.Controls.Wpf
{
    public class TPGAddScheduleItemCanvasOverlay : Canvas
    {
        #region Member vars

        /// <summary>
        /// The width of one snap cell in the 1440-unit scale. Column numbers are multiplied by it
        /// to get From/To values, so on a control 720 px wide one cell is 10 * 720 / 1440 = 5 px.
        /// </summary>
        private const int SELECTION_GRANULARITY = 10;

        /// <summary>
        /// The drag anchor, already clamped to the control's bounds, which mouse-move reads to
        /// normalise the rectangle.
        /// </summary>
        private Point m_MouseDownPosition;

        private ContentControl m_SelectionArea;
        private ContentControl m_CursorArea;
        #endregion

        #region Public Properties


        /// <summary>
        /// Receives one AddItem call per covered row on mouse-up; while it is null a drag adds
        /// nothing.
        /// </summary>
        public IAddTPGScheduleItemStrategy AddScheduleItemStrategy
        {
            get { return (IAddTPGScheduleItemStrategy)GetValue(ScheduleItemsStrategyProperty); }
            set { SetValue(ScheduleItemsStrategyProperty, value); }
        }

        public System.Windows.DataTemplate SelectionTemplate
        {
            get { return (DataTemplate)GetValue(SelectionTemplateProperty); }
            set { SetValue(SelectionTemplateProperty, value); }
        }

        public System.Windows.DataTemplate CursorTemplate
        {
            get { return (DataTemplate)GetValue(CursorTemplateProperty); }
            set { SetValue(CursorTemplateProperty, value); }
        }

        /// <summary>
        /// Copied into the item created on mouse-down and into every item created on mouse-up.
        /// </summary>
        public object SelectedValue
        {
            get { return GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }
        
        #endregion
        #region Dependency Properties


        public static readonly DependencyProperty ScheduleItemsStrategyProperty =
            DependencyProperty.Register("AddScheduleItemStrategy", typeof(IAddTPGScheduleItemStrategy), typeof(TPGAddScheduleItemCanvasOverlay),
            new PropertyMetadata(null));
        public static readonly DependencyProperty SelectionTemplateProperty =
            DependencyProperty.Register("SelectionTemplate", typeof(DataTemplate), typeof(TPGAddScheduleItemCanvasOverlay),
            new PropertyMetadata(
                null,
                (d, e) => ((TPGAddScheduleItemCanvasOverlay)d).m_SelectionArea.ContentTemplate = e.NewValue as DataTemplate));
        public static readonly DependencyProperty CursorTemplateProperty =
            DependencyProperty.Register("CursorTemplate", typeof(DataTemplate), typeof(TPGAddScheduleItemCanvasOverlay),
            new PropertyMetadata(
                null,
                (d, e) =>
                {
                    ((TPGAddScheduleItemCanvasOverlay)d).m_CursorArea.ContentTemplate = e.NewValue as DataTemplate;
                    // The cursor marker is shown only once a DataTemplate is assigned; assigning
                    // null leaves its current visibility unchanged.
                    if (e.NewValue is DataTemplate)
                        ((TPGAddScheduleItemCanvasOverlay)d).m_CursorArea.Visibility = Visibility.Visible;
                }));
        public static readonly DependencyProperty SelectedValueProperty =
            DependencyProperty.Register("SelectedValue", typeof(object), typeof(TPGAddScheduleItemCanvasOverlay),
            new PropertyMetadata(null));

        #endregion

        public TPGAddScheduleItemCanvasOverlay()
        {
            InitializeControl();
        }

        /// <summary>
        /// Both children start hidden. The cursor marker's height is bound to the overlay's
        /// ActualHeight so it always spans every row.
        /// </summary>
        private void InitializeControl()
        {
            m_SelectionArea = new ContentControl();
            m_SelectionArea.Visibility = Visibility.Hidden;
            Children.Add(m_SelectionArea);

            m_CursorArea = new ContentControl();
            m_CursorArea.Visibility = Visibility.Hidden;
            var heightBinding = new Binding("ActualHeight");
            heightBinding.Source = this;
            System.Windows.Data.BindingOperations.SetBinding(m_CursorArea, HeightProperty, heightBinding);
            Children.Add(m_CursorArea);

            System.Windows.Forms.MouseEventHandler mouseDownEvent = (o, e) =>
            {
                // PointFromScreen throws when the visual has no presentation source, so hook
                // events are ignored until the overlay is connected.
                if (PresentationSource.FromVisual(this) == null)
                    return;

                Point p = this.PointFromScreen(new Point(e.X, e.Y));
                // A press up to 16 px outside the edges still starts a selection; anything farther
                // out hides the selection instead.
                var delta = 16;
                if (p.X >= 0 - delta && p.X <= ActualWidth + delta && // delta value lets use handle values outside of control for selection
                    p.Y >= 0 - delta && p.Y <= ActualHeight + delta)
                {
                    // Clamps into the control's bounds, so a press at X = -10 anchors at X = 0.
                    m_MouseDownPosition =
                        new Point(p.X < 0 ? 0 : p.X > ActualWidth ? ActualWidth : p.X,
                                  p.Y < 0 ? 0 : p.Y > ActualHeight ? ActualHeight : p.Y);

                    m_SelectionArea.SetValue(Canvas.TopProperty, m_MouseDownPosition.Y);
                    m_SelectionArea.SetValue(Canvas.LeftProperty, m_MouseDownPosition.X);
                    m_SelectionArea.Width = 0;
                    m_SelectionArea.Height = 0;
                    // Starts with From and To at 0; mouse-move fills them in as the drag grows.
                    m_SelectionArea.Content = new TPGScheduleItem(0, 0, SelectedValue);
                    m_SelectionArea.Visibility = Visibility.Visible;
                }
                else
                    m_SelectionArea.Visibility = Visibility.Hidden;
            };
            System.Windows.Forms.MouseEventHandler mouseMoveEvent = (o, e) =>
            {
                if (PresentationSource.FromVisual(this) == null)
                    return;

                Point p = PointFromScreen(new Point((double)e.X, (double)e.Y));
                
                // Unlike mouse-down, a move is never rejected; the pointer is clamped so a drag
                // can go past the edges.
                p.X = p.X > 0 ? p.X : 0;
                p.X = p.X < ActualWidth ? p.X : ActualWidth;

                p.Y = p.Y > 0 ? p.Y : 0;
                p.Y = p.Y < ActualHeight ? p.Y : ActualHeight;

                double lanehHeight = GetRowHeight();
                double cellWidth = GetCellWidth();

                // Snaps to the nearest cell boundary. With a cell width of 5, p.X = 12 gives 2.4,
                // which rounds to 2, so the marker sits at 10 px and shows 20.
                int cellNo = (int)Math.Round((p.X / cellWidth));
                double left = (cellNo) * cellWidth;
                m_CursorArea.Content = (cellNo)* SELECTION_GRANULARITY;
                m_CursorArea.SetValue(Canvas.LeftProperty, left);

                // Hides the selection if the button was released without a hook mouse-up ending
                // the drag, so a stale selection is not extended.
                if (Mouse.LeftButton == MouseButtonState.Released)
                    m_SelectionArea.Visibility = Visibility.Hidden;

                if (m_SelectionArea.Visibility == Visibility.Visible)
                {
                    // Orders the coordinates so that dragging up or left gives the same rectangle
                    // as dragging down or right.
                    double fromY = m_MouseDownPosition.Y < p.Y ? m_MouseDownPosition.Y : p.Y;
                    double toY = m_MouseDownPosition.Y < p.Y ? p.Y : m_MouseDownPosition.Y;
                    double fromX = m_MouseDownPosition.X < p.X ? m_MouseDownPosition.X : p.X;
                    double toX = m_MouseDownPosition.X < p.X ? p.X : m_MouseDownPosition.X;

                    //get the row from the top-most start point
                    int fromRow = (int)Math.Floor(fromY / lanehHeight);
                    int fromColumnNo = (int)Math.Round(fromX / cellWidth);

                    m_SelectionArea.SetValue(Canvas.TopProperty, (fromRow) * lanehHeight);
                    m_SelectionArea.SetValue(Canvas.LeftProperty, fromColumnNo * cellWidth);

                    //and the row from the bottom-most end of the selection
                    int toRow = (int)Math.Ceiling(toY / lanehHeight);
                    int toColumnNo = (int)Math.Round(toX / cellWidth);

                    // Rows widen outward and columns round. With a row height of 100 and a cell
                    // width of 5, Y from 150 to 260 and X from 12 to 48 give rows 1 to 3 and
                    // columns 2 to 10, so the rectangle is 200 high and 40 wide, with From = 20
                    // and To = 100.
                    m_SelectionArea.Height = (toRow - fromRow) * lanehHeight;
                    m_SelectionArea.Width = (toColumnNo - fromColumnNo) * cellWidth;

                    //added for custom data template
                    ((TPGScheduleItem)m_SelectionArea.Content).From = fromColumnNo * SELECTION_GRANULARITY;
                    ((TPGScheduleItem)m_SelectionArea.Content).To = toColumnNo * SELECTION_GRANULARITY;
                }
            };
            System.Windows.Forms.MouseEventHandler mouseUpEvent = (o, e) =>
            {
                if (PresentationSource.FromVisual(this) == null)
                    return;

                // Items are added only for an active drag with a strategy set; otherwise the
                // handler just hides the selection below.
                if (m_SelectionArea.Visibility == Visibility.Visible && AddScheduleItemStrategy != null)
                {
                    double lanehHeight = GetRowHeight();
                    double cellWidth = GetCellWidth();

                    int from = ((TPGScheduleItem)m_SelectionArea.Content).From;
                    int to = ((TPGScheduleItem)m_SelectionArea.Content).To;

                    // The top row index times 1440 gives the offset of the first row. Each further
                    // row adds another 1440, so a top of 100 with a row height of 100 and From/To
                    // of 20/100 over two rows yields the items (1460, 1540) and (2900, 2980).
                    int yValue = (int)Math.Floor(GetSelectionAreaTop() / lanehHeight) * 1440;
                    // The row count comes from the snapped height, which mouse-move set to a whole
                    // number of rows.
                    int rows = (int)Math.Ceiling(((int)m_SelectionArea.Height) / lanehHeight);

                    for (int i = 0; i < rows; ++i)
                    {
                        TPGScheduleItem item = new TPGScheduleItem((yValue + i * 1440) + from, (yValue + i * 1440) + to, SelectedValue);

                        AddScheduleItemStrategy.AddItem(item);
                    }
                }
                // Runs after every mouse-up, ending the drag whether or not items were added.
                m_SelectionArea.Visibility = Visibility.Hidden;
            };

            // The hooks are global, so they are attached only while the overlay is loaded.
            // Unloaded removes the same delegate instances, which is why the handlers are kept in
            // locals.
            Loaded += (s, args) =>
            {
                HookManager.MouseDown += mouseDownEvent;
                HookManager.MouseMove += mouseMoveEvent;
                HookManager.MouseUp += mouseUpEvent;
            };

            Unloaded += (s, args) =>
            {
                HookManager.MouseDown -= mouseDownEvent;
                HookManager.MouseMove -= mouseMoveEvent;
                HookManager.MouseUp -= mouseUpEvent;
            };
        }
        /// <summary>
        /// Reads the Canvas.Top that mouse-move snapped to a row boundary.
        /// </summary>
        private double GetSelectionAreaTop()
        {
            return (double)m_SelectionArea.GetValue(Canvas.TopProperty);
        }
        /// <summary>
        /// Splits the height into 7 equal rows.
        /// </summary>
        private double GetRowHeight()
        {
            return this.ActualHeight / 7;
        }
        /// <summary>
        /// The width of one unit of the 1440-unit scale, times the granularity.
        /// </summary>
        private double GetCellWidth()
        {
            return (SELECTION_GRANULARITY) * (this.ActualWidth / 1440);
        }
    }
}
