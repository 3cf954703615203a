/*
 * A handle whose Size is derived from two corner points, X1 and X2. Changing either point triggers
 * a re-coercion of Size, and a coercion callback installed on this type recomputes the size from
 * the corners whenever that happens.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.HandlesBase
{
    public class StemHandle : HandleBase
    {
        /// <summary>
        /// AffectsMeasure requests a new layout measure whenever a corner moves.
        /// </summary>
        public static readonly DependencyProperty X1Property =
                              DependencyProperty.Register("X1", typeof(Point), typeof(StemHandle),
                                                new FrameworkPropertyMetadata(new Point(0, 0),
                                                FrameworkPropertyMetadataOptions.AffectsMeasure,
                                                new PropertyChangedCallback(OnCornersChange)));
        public static readonly DependencyProperty X2Property =
                              DependencyProperty.Register("X2", typeof(Point), typeof(StemHandle),
                                                new FrameworkPropertyMetadata(new Point(0, 0),
                                                FrameworkPropertyMetadataOptions.AffectsMeasure,
                                                new PropertyChangedCallback(OnCornersChange)));
        public Point X1
        {
            get { return (Point)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }
        public Point X2
        {
            get { return (Point)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }

        /// <summary>
        /// Calling CoerceValue makes the size coercion run again with the new corners; without it
        /// Size would keep its old value.
        /// </summary>
        static private void OnCornersChange(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            StemHandle s = (StemHandle)o;
            // invalidate size for resposne
            o.CoerceValue(DiagramElementBase.SizeProperty);
        }
        /// <summary>
        /// The incoming value is ignored; Size always comes from the two corners.
        /// </summary>
        static private object CoerceSize(DependencyObject o, Object value)
        {
            StemHandle s = (StemHandle)o;
            // Example: X1 (10,10) and X2 (40,30) give Size 30x20. Size cannot be negative, so a
            // negative difference is taken as zero.
            return new Size(Math.Max(0, s.X2.X - s.X1.X), Math.Max(0, s.X2.Y - s.X1.Y));
        }
        /// <summary>
        /// Overriding the Size metadata for this type only installs CoerceSize and a zero default
        /// size, leaving other element types unaffected.
        /// </summary>
        static StemHandle()
        {
            DiagramElementBase.SizeProperty.OverrideMetadata(typeof(StemHandle), new FrameworkPropertyMetadata(new Size(0, 0),
                FrameworkPropertyMetadataOptions.AffectsMeasure, null, CoerceSize));
        }
    }



}
