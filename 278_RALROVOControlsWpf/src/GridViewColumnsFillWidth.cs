/*
 * Lets a ListView with a GridView stretch its columns to fill the available width. Setting Enable
 * to true on a ListView creates a GridViewColumnsFillWidthHelper and stores it on the list view
 * through a third attached property. The helper recomputes column widths on every SizeChanged and
 * LayoutUpdated event. Columns that carry a FixedWidth keep that width, and whatever width remains
 * is split equally among the other columns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf
{
    public class GridViewColumnsFillWidthHelper
    {
        public ListView ListView { get; private set; }


        public GridViewColumnsFillWidthHelper(ListView listView)
        {
            ListView = listView;

            // Both events trigger a recompute: SizeChanged covers resizing, and LayoutUpdated
            // covers layout passes where the size is unchanged but the viewport can still change.
            listView.SizeChanged += new SizeChangedEventHandler(listView_SizeChanged);
            ListView.LayoutUpdated += new EventHandler(ListView_LayoutUpdated);
        }


        void ListView_LayoutUpdated(object sender, EventArgs e)
        {
            Update();
        }


        void listView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Update();
        }


        /// <summary>
        /// Does nothing unless the list view uses a GridView and has a nonzero width, so it is
        /// harmless to call before the template is applied.
        /// </summary>
        public void Update()
        {
            if (ListView == null)
                return;

            GridView grdvColumns = ListView.View as GridView;
            if (grdvColumns == null)
                return;

            double lvWidth = ListView.ActualWidth;
            int colAuto = 0;
            // Uses the ScrollViewer's ViewportWidth when the first visual child is a Decorator
            // wrapping one, so a visible vertical scrollbar is not counted. Otherwise it falls
            // back to ActualWidth.
            if (VisualTreeHelper.GetChildrenCount(ListView) > 0)
            {
                Decorator scr = VisualTreeHelper.GetChild(ListView, 0) as Decorator;
                if (scr != null && scr.Child is ScrollViewer)
                    lvWidth = ((ScrollViewer)scr.Child).ViewportWidth;
            }

            if (lvWidth == 0)
                return;

            // First pass: subtracts every fixed width from the total and counts the columns
            // without one. A NaN value, which is the default, marks a column as not fixed.
            foreach (GridViewColumn col in grdvColumns.Columns)
            {
                double? fixedWidth = (double?)col.GetValue(GridViewColumnsFillWidth.FixedWidthProperty);
                if (!fixedWidth.HasValue || double.IsNaN(fixedWidth.Value))
                {
                    colAuto++;
                    continue;
                }

                lvWidth -= fixedWidth.Value;
            }

            // Second pass: for a 500 viewport with one fixed column of 100 and two others, each of
            // the others gets (500 - 100) / 2 = 200. If every column is fixed, no division by zero
            // takes place because this branch is never taken.
            foreach (GridViewColumn col in grdvColumns.Columns)
            {
                double? fixedWidth = (double?)col.GetValue(GridViewColumnsFillWidth.FixedWidthProperty);
                if (!fixedWidth.HasValue || double.IsNaN(fixedWidth.Value))
                    col.Width = lvWidth / colAuto;
                else
                    col.Width = fixedWidth.Value;
            }
        }
    }

    public class GridViewColumnsFillWidth : DependencyObject
    {
        #region Enable Attached Property
        /// <summary>
        /// The helper is created only when the value becomes true on a ListView; on any other
        /// element the setting has no effect.
        /// </summary>
        public static readonly DependencyProperty EnableProperty = DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(GridViewColumnsFillWidth), new UIPropertyMetadata(false,
            delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                if (e.NewValue is bool && ((bool)e.NewValue) == true && d is ListView)
                {
                    ListView listView = d as ListView;
                    listView.SetValue(GridViewColumnsFillWidthHelperProperty, new GridViewColumnsFillWidthHelper(listView));
                }
            }));
        public static bool GetEnable(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableProperty);
        }
        public static void SetEnable(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableProperty, value);
        }
        #endregion


        #region FixedWidth Attached Property
        /// <summary>
        /// Defaults to NaN, which Update reads as "share the remaining width".
        /// </summary>
        public static readonly DependencyProperty FixedWidthProperty = DependencyProperty.RegisterAttached("FixedWidth", typeof(double), typeof(GridViewColumnsFillWidth),
            new UIPropertyMetadata(double.NaN));
        public static double GetFixedWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(FixedWidthProperty);
        }
        public static void SetFixedWidth(DependencyObject obj, double value)
        {
            obj.SetValue(FixedWidthProperty, value);
        }
        #endregion


        #region Private Dependency Properties
        /// <summary>
        /// Holds the helper instance for the list view it is attached to.
        /// </summary>
        public static readonly DependencyProperty GridViewColumnsFillWidthHelperProperty = DependencyProperty.RegisterAttached("GridViewColumnsFillWidthHelper", typeof(GridViewColumnsFillWidthHelper), typeof(GridViewColumnsFillWidth),
            new UIPropertyMetadata(null));
        public static GridViewColumnsFillWidthHelper GetGridViewColumnsFillWidthHelper(DependencyObject obj)
        {
            return (GridViewColumnsFillWidthHelper)obj.GetValue(GridViewColumnsFillWidthHelperProperty);
        }
        public static void SetGridViewColumnsFillWidthHelper(DependencyObject obj, GridViewColumnsFillWidthHelper value)
        {
            obj.SetValue(GridViewColumnsFillWidthHelperProperty, value);
        }
        #endregion
    }
}
