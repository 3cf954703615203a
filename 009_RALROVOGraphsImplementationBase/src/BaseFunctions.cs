/*
 * Static helpers for the graph code: rounding to a step, clamping ticks into a DateTime, point
 * distances, drawing a label on a translucent box kept inside an area, and finding the sampling
 * period of a point list. FlaggedEnumEditor lets a flags enum be edited in a property grid as a
 * drop-down list of checkboxes whose ticked names are combined with bitwise OR.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.ComponentModel;

namespace RALROVO.Graphs.Implementation.Base
{
	public class BaseFunctions
	{
        public BaseFunctions()
        {
        }

        /// <summary>
        /// Rounds to the nearest multiple of step, with halves going away from zero. With step 10,
        /// 23 has remainder 3, which is below 5, so it gives 20, and 27 gives 30. For -27 the
        /// remainder is -7, whose size is not below 5, so the result is -27+7-10 = -30. Zero takes
        /// the second branch and stays 0.
        /// </summary>
        public static double AdvancedRound(double step, double val2round)
        {
            if (val2round > 0)
                if (val2round % step < step/2)
                    return val2round - val2round%step;
                else return val2round - val2round%step + step;
            else
                if (Math.Abs(val2round % step) < step/2)
                    return val2round - val2round%step;
                else return val2round - val2round%step - step;
        }

        /// <summary>
        /// Clamps ticks into the DateTime range, so out-of-range input gives MinValue or MaxValue
        /// and the constructor never throws.
        /// </summary>
        public static DateTime CreateDateTimeSecure(long ticks)
        {
            if (ticks < DateTime.MinValue.Ticks) return DateTime.MinValue;
            if (ticks > DateTime.MaxValue.Ticks) return DateTime.MaxValue;
            return new DateTime(ticks);
        }
        public static double MeasurePointsDistance(PointF p1, PointF p2)
        {
            return MeasurePointsDistance(p1.X, p1.Y,p2.X,p2.Y);
        }
        /// <summary>
        /// Any NaN coordinate yields positive infinity, so such a point loses every closest-point
        /// comparison.
        /// </summary>
        public static double MeasurePointsDistance(float x1, float y1, float x2, float y2)
        {
            if (Single.IsNaN(x1) || Single.IsNaN(x2) || Single.IsNaN(y1) || Single.IsNaN(y2))
                return double.PositiveInfinity;
            else
                return Math.Sqrt((x1-x2)*(x1-x2) + (y1-y2)*(y1-y2));
        }
        /// <summary>
        /// This overload has no NaN check, so a NaN coordinate gives NaN.
        /// </summary>
        public static double MeasurePointsDistance(GraphValue p1, GraphValue p2)
        {
            return Math.Sqrt((p1.X - p2.X)*(p1.X - p2.X)+(p1.Y - p2.Y)*(p1.Y - p2.Y));
        }

        public static void DrawTextOnGraphWithsSemiTrasparentBackground(string text, PointF left_bottom, Graphics g, Font font)
        {
            DrawTextOnGraphWithsSemiTrasparentBackground(text, left_bottom, g, font, RectangleF.FromLTRB(Single.MinValue, Single.MinValue, Single.MaxValue, Single.MaxValue));
        }
        public static void DrawTextOnGraphWithsSemiTrasparentBackground(string text, PointF left_bottom, Graphics g, Font font, RectangleF allowed_area)
        {
            SizeF size = g.MeasureString(text, font);
            SolidBrush Cetverthen = new SolidBrush(Color.FromArgb(200, Color.WhiteSmoke));

            // Keeps the box 1 pixel inside allowed_area. Each axis applies the lower clamp before
            // the upper one, so when the text is larger than the area the right and bottom limits
            // win and the box spills past the left or top edge.
            left_bottom.X = Math.Max(left_bottom.X, allowed_area.Left + 1);
            left_bottom.X = Math.Min(left_bottom.X, allowed_area.Right - 1 - size.Width);
            left_bottom.Y = Math.Max(left_bottom.Y, allowed_area.Top + 1 + size.Height);
            left_bottom.Y = Math.Min(left_bottom.Y, allowed_area.Bottom - 1);
            g.FillRectangle(Cetverthen, left_bottom.X, left_bottom.Y-size.Height, size.Width, size.Height);
            g.DrawString(text, font, Brushes.Black, left_bottom.X, left_bottom.Y - size.Height);
        }

        /// <summary>
        /// Returns the smallest positive gap between consecutive X values, each rounded to a
        /// multiple of TimeAxis.m_ticks_per_second; gaps that round to zero are skipped. It returns
        /// -1 for null or fewer than two items, and Int64.MaxValue if no gap is positive. With that
        /// step as s, X values at 0, 10.4s and 12.6s give gaps of 10s and 2s, so the result is 2s.
        /// </summary>
        public static long GetBasePeriod(System.Collections.ArrayList list)
        {
            if (list == null || list.Count < 2)
                return -1;

            long last = (long) (list[0] as GraphValue).X; 
            long tmp = 0;
            long min_period = Int64.MaxValue;

            // The first pass compares the first item with itself, and tmp > 0 drops its zero gap.
            foreach (GraphValue gv in list)
            {
                tmp = (long) AdvancedRound(TimeAxis.m_ticks_per_second, gv.X - last);
                if (tmp < min_period && tmp > 0) min_period = tmp;
                last = (long) gv.X;
            }

            return min_period;
        }
    }

    public class FlaggedEnumEditor : UITypeEditor
    {
        public FlaggedEnumEditor()
        {
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (context != null && context.Instance != null && context.PropertyDescriptor != null 
                && context.PropertyDescriptor.PropertyType.IsEnum 
                && provider != null)
            {
                CheckedListBox box = new CheckedListBox();
                box.CheckOnClick = true;

                // Get an IWindowsFormsEditorService object from the provider.
                IWindowsFormsEditorService IEditorService = (IWindowsFormsEditorService)provider.GetService(
                    typeof(IWindowsFormsEditorService));
                Type enum_type = context.PropertyDescriptor.PropertyType;

                // A name is ticked when its bits overlap the current value, so a member equal to
                // zero is never ticked and adds nothing when ORed back. The casts to int require
                // an enum whose underlying type is int.
                foreach (string e_name in Enum.GetNames(enum_type))
                    box.Items.Add(e_name, ((int)value & (int)(Enum.Parse(enum_type, e_name))) != 0);

                // Show the check list in the drop down. 
                IEditorService.DropDownControl(box);

                // Runs after DropDownControl returns, which happens once the user closes the list.
                int result = 0;
                foreach (string checkedItem in box.CheckedItems)
                    result |= (int)(Enum.Parse(enum_type, checkedItem));

                return Enum.ToObject(enum_type, result);
            }
            return value;
        }

        /// <summary>
        /// The drop-down arrow is offered only when the context has an instance.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null && context.Instance != null)
                return UITypeEditorEditStyle.DropDown;
            else return base.GetEditStyle(context);
        }
    }
}
