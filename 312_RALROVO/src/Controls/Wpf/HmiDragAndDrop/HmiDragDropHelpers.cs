using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf.HmiDragAndDrop
{
    /// <summary>
    /// (the HMI drag helpers never came; written from their adapters, the drag sources' and drop targets'
    /// contracts and the readers of the dragged data in 357): a row of an HMI tree starts a drag of the selected
    /// drag sources of its grid (this one among them) once the left button moves past the system threshold. The
    /// data is a <see cref="DragAndDropDataContext"/> under <see cref="DataFormat"/>; copy and move are offered as
    /// the source allows them.
    /// </summary>
    public sealed class HmiDragHelper : IDisposable
    {
        /// <summary>The data format the dragged entries travel under (357's canvas and style preview read it).</summary>
        public const string DataFormat = "{A8636D1F-6900-4AE5-85F4-4AA41E86997A}";

        private readonly DataGridRow m_Row;
        private readonly IHmiDragSource m_Source;
        private Point? m_StartPoint;

        public HmiDragHelper(DataGridRow row, IHmiDragSource source)
        {
            m_Row = row;
            m_Source = source;
            s_Rows.Remove(source);
            s_Rows.Add(source, row);
            m_Row.PreviewMouseLeftButtonDown += OnMouseDown;
            m_Row.PreviewMouseMove += OnMouseMove;
        }

        /// <summary>The row each drag source stands in, and the row pressed last (the commands' selection).</summary>
        private static readonly ConditionalWeakTable<IHmiDragSource, DataGridRow> s_Rows = new ConditionalWeakTable<IHmiDragSource, DataGridRow>();
        private static WeakReference<DataGridRow> s_LastRow;

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            m_StartPoint = e.GetPosition(m_Row);
            s_LastRow = new WeakReference<DataGridRow>(m_Row);
        }

        /// <summary>
        /// The selected drag sources that may be copied or moved, of the grid that holds the given source (the grid
        /// pressed last without one); the given source alone when it isn't selected.
        /// </summary>
        public static IEnumerable<IHmiDragSource> GetSelectedDraggableItems(IHmiDragSource source = null)
        {
            DataGridRow row = null;
            if (!(source != null && s_Rows.TryGetValue(source, out row)))
                s_LastRow?.TryGetTarget(out row);
            var grid = row == null ? null : ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            var selected = (grid?.SelectedItems.OfType<IHmiDragSource>() ?? Enumerable.Empty<IHmiDragSource>())
                .Where(x => x.CanDragCopy() || x.CanDragMove()).ToList();
            if (source != null && !selected.Contains(source))
                selected = new List<IHmiDragSource> { source };
            return selected;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || m_StartPoint == null)
                return;
            var position = e.GetPosition(m_Row);
            if (Math.Abs(position.X - m_StartPoint.Value.X) <= SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(position.Y - m_StartPoint.Value.Y) <= SystemParameters.MinimumVerticalDragDistance)
                return;
            m_StartPoint = null;

            var dragged = GetSelectedDraggableItems(m_Source).ToList();
            var effects = (dragged.All(x => x.CanDragCopy()) ? DragDropEffects.Copy : DragDropEffects.None)
                          | (dragged.All(x => x.CanDragMove()) ? DragDropEffects.Move : DragDropEffects.None);
            if (effects == DragDropEffects.None)
                return;

            var entries = dragged.ToArray();
            var context = new DragAndDropDataContext
            {
                DraggedEntries = entries,
                PreviewedEntries = entries.Concat(m_Source.GetExtraPreviewItems(entries) ?? new IHmiDragSource[0]).ToArray(),
                MousePosition = m_Source.TranslateDragStartMousePosition ? position : (Point?)null
            };
            DragDrop.DoDragDrop(m_Row, new DataObject(DataFormat, context), effects);
        }

        public void Dispose()
        {
            m_Row.PreviewMouseLeftButtonDown -= OnMouseDown;
            m_Row.PreviewMouseMove -= OnMouseMove;
        }
    }

    /// <summary>
    /// (as <see cref="HmiDragHelper"/>): an element that takes HMI entries dropped on it. The pointer's
    /// height in the element picks where they go: its upper quarter before the target, its lower quarter after,
    /// else as children; Ctrl asks for a copy, else a move. The target decides whether it takes them; the dragged
    /// entries are cleaned up by their source before they are handed over, and selected once inserted. While the
    /// pointer is over it the preview follows, a target that expands or scrolls does so after a while.
    /// </summary>
    public sealed class HmiDropHelper : IDisposable
    {
        private readonly FrameworkElement m_Element;
        private readonly IHmiDropTarget m_Target;
        private DataTemplatedAdorner m_Preview;
        private IDelayedHelper m_Delayed;

        public HmiDropHelper(FrameworkElement element, IHmiDropTarget target)
        {
            m_Element = element;
            m_Target = target;
            m_Element.AllowDrop = true;
            m_Element.DragEnter += OnDragOver;
            m_Element.DragOver += OnDragOver;
            m_Element.DragLeave += OnDragLeave;
            m_Element.Drop += OnDrop;
        }

        private static DragAndDropDataContext GetContext(DragEventArgs e) => e.Data.GetData(HmiDragHelper.DataFormat) as DragAndDropDataContext;

        private HmiDragAndDropMode GetMode(DragEventArgs e)
        {
            var y = e.GetPosition(m_Element).Y;
            var height = m_Element.ActualHeight;
            return y < height / 4 ? HmiDragAndDropMode.Before : y > height * 3 / 4 ? HmiDragAndDropMode.After : HmiDragAndDropMode.AsChild;
        }

        private static DragDropEffects GetEffects(DragEventArgs e)
        {
            var wanted = (e.KeyStates & DragDropKeyStates.ControlKey) != 0 ? DragDropEffects.Copy : DragDropEffects.Move;
            return (e.AllowedEffects & wanted) != 0 ? wanted : e.AllowedEffects & (DragDropEffects.Copy | DragDropEffects.Move);
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            var context = GetContext(e);
            var effects = context == null ? DragDropEffects.None : GetEffects(e);
            e.Effects = effects != DragDropEffects.None && m_Target.CanDrop(context.DraggedEntries, GetMode(e), effects) ? effects : DragDropEffects.None;
            e.Handled = true;
            if (context == null)
                return;

            var position = e.GetPosition(m_Element);
            if (m_Preview == null && AdornerLayer.GetAdornerLayer(m_Element) is AdornerLayer layer)
            {
                m_Preview = new DataTemplatedAdorner(context.PreviewedEntries, m_Element);
                layer.Add(m_Preview);
            }
            if (m_Preview != null)
            {
                m_Preview.Left = position.X;
                m_Preview.Top = position.Y;
            }
            if (m_Delayed == null)
            {
                m_Delayed = m_Target is IDragAndDropExpandable expandable ? new DelayedExpander(expandable)
                    : m_Target is IDragAndDropScrollable scrollable && m_Element is DataGrid grid ? new DelayedScroller(scrollable, grid)
                    : null;
                m_Delayed?.StartTimer(position);
            }
            else
                m_Delayed.ResetTimer(position);
        }

        private void OnDragLeave(object sender, DragEventArgs e) => EndPreview();

        private void OnDrop(object sender, DragEventArgs e)
        {
            EndPreview();
            var context = GetContext(e);
            var effects = context == null ? DragDropEffects.None : GetEffects(e);
            var mode = GetMode(e);
            if (effects == DragDropEffects.None || !m_Target.CanDrop(context.DraggedEntries, mode, effects))
                return;
            var dragged = context.DraggedEntries.FirstOrDefault()?.CleanupDraggedItems(context.DraggedEntries) ?? context.DraggedEntries;
            m_Target.Drop(dragged, mode, effects, true);
            e.Effects = effects;
            e.Handled = true;
        }

        private void EndPreview()
        {
            if (m_Preview != null)
                AdornerLayer.GetAdornerLayer(m_Element)?.Remove(m_Preview);
            m_Preview = null;
            m_Delayed?.Dispose();
            m_Delayed = null;
        }

        public void Dispose()
        {
            EndPreview();
            m_Element.DragEnter -= OnDragOver;
            m_Element.DragOver -= OnDragOver;
            m_Element.DragLeave -= OnDragLeave;
            m_Element.Drop -= OnDrop;
        }
    }
}
