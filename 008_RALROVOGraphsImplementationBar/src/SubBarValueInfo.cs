/*
 * Holds one sub-bar's value and name with two looks, normal and active, where the active look is
 * either derived from the normal one or passed in.
 */
using System.Drawing;

namespace RALROVO.Graphs.Implementation.Bar
{
    //структура для значения sub bar-а
    public struct SubBarValueInfo
    {
        public double val;
        public string name;
        public BarDrawingProperties normal_drawing_properties;
        public BarDrawingProperties active_drawing_properties;
        
        public SubBarValueInfo(double sub_bar_value, string sub_bar_name, BarDrawingProperties sub_bar_drawing_properties)
        {
            val = sub_bar_value;
            name = sub_bar_name;
            normal_drawing_properties = sub_bar_drawing_properties;
            // The active look is derived from the normal one: the bar color at alpha 200, a pen of
            // width 2 in the same color, the font 1.5 times larger (10 pt becomes 15 pt), and the
            // same font color.
            active_drawing_properties = new BarDrawingProperties(new SolidBrush(Color.FromArgb(200, sub_bar_drawing_properties.BarColor)), new Pen(sub_bar_drawing_properties.BarPen.Color, 2), new Font(sub_bar_drawing_properties.BarFont.FontFamily, sub_bar_drawing_properties.BarFont.Size * 1.5F), sub_bar_drawing_properties.BarFontColor);
        }
        /// <summary>
        /// Both looks are passed in, so nothing is derived.
        /// </summary>
        public SubBarValueInfo(double sub_bar_value, string sub_bar_name, BarDrawingProperties sub_bar_normal_drawing_properties, BarDrawingProperties sub_bar_active_drawing_properties)
        {
            val = sub_bar_value;
            name = sub_bar_name;
            normal_drawing_properties = sub_bar_normal_drawing_properties;
            active_drawing_properties = sub_bar_active_drawing_properties;
        }
    }
}
