/*
 * Draws a text callout for one data value. It finds free space near the value's pixel by scoring
 * candidate positions against a placement bitmap, then paints an arrow from the text to the value,
 * a filled frame and the text lines. The value's pixel comes from the Value2Pixels delegate and
 * the bitmap from the PlacementBitmap delegate. Without them the pixel falls back to (0,0) and
 * drawing is skipped. SolveInfoBoxPlacement stores the text rectangle that DrawInfoBoxBitmap
 * reads, so it must run first, and DrawInfoBox calls the two in that order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;

namespace RALROVO.Graphs.Implementation.Base
{
    public class InfoBox
    {
        public delegate Bitmap Bitmap4PlacementProviderDelegate();
        public delegate Bitmap BitmapProviderDelegate();
        private Bitmap4PlacementProviderDelegate PlacementBitmap = null;
        private Value2PixelsDelegate Value2Pixels = null;

        private Bitmap m_background_bitmap;
        private Graphics m_background_graphics;
        private Rectangle 
            m_placement_on_graf,
            m_placement_text_on_placement_on_graf,
            m_placement_on_background;
        private Size m_info_box_size;
        private SolidBrush m_brush;
        private int m_alpha;
        private Font m_font;
        private Pen m_pen;
        private string m_text;
        /// <summary>
        /// When m_clever_placement is false, DrawInfoBox draws nothing. m_draw_arrow controls the
        /// arrow and the frame, but not the text.
        /// </summary>
        private bool m_draw_arrow, m_clever_placement;
        /// <summary>
        /// Added to every search distance, leaving room for the arrow.
        /// </summary>
        private int m_arrow_lenght;
        private decimal m_value_x, m_value_y;
        private double m_value_angle;

        public string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }
        public decimal ValueX
        {
            get { return m_value_x; }
            set { m_value_x = value;}
        }
        public decimal ValueY
        {
            get { return m_value_y; }
            set { m_value_y = value;}
        }
        public double ValueAngle
        {
            get { return m_value_angle; }
            set { m_value_angle = value;}
        }
        public bool CleverPlacement
        {
            get { return m_clever_placement; }
            set { m_clever_placement = value;}
        }
        /// <summary>
        /// Color.FromArgb throws unless value is 0 to 255. The box stays LightYellow and only its
        /// alpha changes.
        /// </summary>
        public int ColorAlha
        {
            get { return m_alpha; }
            set
            {
                m_alpha = value;
                m_brush.Color = Color.FromArgb(value, Color.LightYellow);
            }
        }
        /// <summary>
        /// Recomputed on each read from ValueX and ValueY, so setting them moves the anchor with no
        /// further call.
        /// </summary>
        public Point PositionInPixels
        {
            get
            {
                if (Value2Pixels != null) 
                {
                    return Value2Pixels(m_value_x,m_value_y);
                }
                else return new Point(0,0);
            }
        }
        public Rectangle TextBoxPlacement
        {
            get { return m_placement_text_on_placement_on_graf; }
        }

        public InfoBox(
                BitmapProviderDelegate graph_bitmap,
                Bitmap4PlacementProviderDelegate placement_bitmap,
                Value2PixelsDelegate value2pixels
            )
        {
            PlacementBitmap = placement_bitmap;
            Value2Pixels = value2pixels;
            m_background_bitmap = new Bitmap(64,32);
            m_background_graphics = Graphics.FromImage(m_background_bitmap);
            m_brush = new SolidBrush(Color.LightYellow);
            m_font = new Font("Arial", 10);
            m_pen = new Pen(Color.DarkRed);
            m_text = "text";
            m_draw_arrow = true;
            m_clever_placement = true;
            m_arrow_lenght = 15;
            m_placement_on_graf = new Rectangle(0,0,0,0);
            m_info_box_size = new Size(0,0);
            m_placement_text_on_placement_on_graf = new Rectangle(0,0,0,0);
            m_placement_on_background = new Rectangle(0,0,0,0);
        }

        public void SolveInfoBoxPlacement()
        {
            int value_point_x, value_point_y;
            Size text_size;
            int distance_from_centre;
            Point placement_pixel;
            int x_r, y_b;

            //找到最优化位置
            Point value_point = this.PositionInPixels;
            value_point_x = value_point.X;
            value_point_y = this.PositionInPixels.Y;
            text_size = GetTextSize();
            // Half the text diagonal is used as the base search radius. For text 60 by 20,
            // sqrt(4000) is 63.2, which is cast to 63 and halved by integer division to 31.
            distance_from_centre = (int)(Math.Sqrt(text_size.Height * text_size.Height + text_size.Width * text_size.Width))/2;
            placement_pixel = FindBestPoint4Placement(
                distance_from_centre,
                PlacementBitmap(),
                text_size
                    );

            //设置位置
            m_placement_on_graf.X = Math.Min(value_point_x, placement_pixel.X-text_size.Width/2)-2;
            m_placement_on_graf.Y = Math.Min(value_point_y, placement_pixel.Y-text_size.Height/2)-2;
            x_r =  Math.Max(value_point_x, placement_pixel.X+text_size.Width/2)+2;
            y_b =  Math.Max(value_point_y, placement_pixel.Y+text_size.Height/2)+2;
            m_placement_on_graf.Width = x_r-m_placement_on_graf.X;
            m_placement_on_graf.Height = y_b-m_placement_on_graf.Y;
            m_info_box_size.Height = m_placement_on_graf.Height;
            m_info_box_size.Width = m_placement_on_graf.Width;
            m_placement_text_on_placement_on_graf.X = placement_pixel.X-text_size.Width/2;
            m_placement_text_on_placement_on_graf.Y = placement_pixel.Y-text_size.Height/2;
            m_placement_text_on_placement_on_graf.Width = text_size.Width;
            m_placement_text_on_placement_on_graf.Height = text_size.Height;
        }
        /// <summary>
        /// Searches rings around the value pixel and returns the highest-rated candidate that lies
        /// inside the bitmap. It returns (0,0) when no candidate lies inside.
        /// </summary>
        private Point FindBestPoint4Placement(
                int radius, 
                Bitmap placement_bitmap,
                Size text_size
            )
        {
            int center_x,center_y;
            double rating_best, rating_point;
            Rectangle bmp_rect;
            Point bmp_pixel, bmp_pixel_best;
            int distance_from_centre;
            double angle;
            Point center_point = this.PositionInPixels;
            center_x = center_point.X;
            center_y = this.PositionInPixels.Y;
            rating_best = Double.MinValue;
            bmp_rect = new Rectangle(0,0,PlacementBitmap().Width, PlacementBitmap().Height);
            bmp_pixel = new Point(0,0);
            bmp_pixel_best = new Point (0,0);
            // Each ring is a third farther out than the last, using integer division. With radius
            // 31 and arrow length 15 the rings are at 46, 61, 81, 108 and 144 pixels; the next
            // would be 192, which passes the limit of 170.
            for (distance_from_centre = radius+m_arrow_lenght; distance_from_centre < radius*5 + m_arrow_lenght; distance_from_centre += distance_from_centre/3)
            {
                // Samples directions in steps of PI/12. Screen Y grows downward, so PI/2 points
                // below the value.
                for (angle = 0; angle < 2*Math.PI; angle += Math.PI/12)
                {
                    bmp_pixel.X = center_x + (int)(distance_from_centre * Math.Cos(angle));
                    bmp_pixel.Y = center_y + (int)(distance_from_centre * Math.Sin(angle));
                    if (bmp_rect.Contains(bmp_pixel))
                    {
                        rating_point = PlacementRatingFunction(
                            placement_bitmap,
                            bmp_rect,
                            bmp_pixel,
                            text_size,
                            center_x,
                            center_y,
                            distance_from_centre,
                            angle);
                        // The strict comparison keeps the first of equally rated candidates. A
                        // rating of Double.MinValue never replaces the initial best.
                        if (rating_point > rating_best)
                        {
                            rating_best = rating_point;
                            bmp_pixel_best = bmp_pixel;
                        }
                    }
                }
            }

            return bmp_pixel_best;
        }
        /// <summary>
        /// Higher is better. left and top receive the value pixel. The candidate centre counts
        /// three times, plus the midpoint between value and candidate and the four text-box
        /// corners. A direction term adds min(|angle+PI/3|, |angle-5PI/3|)*100, which is about 105
        /// at angle 0, 314 at 2PI/3 and 0 at 5PI/3. Five points come off per pixel of distance, so
        /// nearer rings win when colours tie.
        /// </summary>
        private double PlacementRatingFunction(
                Bitmap placement_bitmap,
                Rectangle bmp_rect,
                Point centre,
                Size text_box_size,
                int left, int top,
                int distance_from_centre,
                double angle
            )
        {
            double rval = 0;
            rval += ColorScorePointPlacement(
                    new Point(centre.X,centre.Y),
                    placement_bitmap,
                    bmp_rect)*3;
            rval += ColorScorePointPlacement(
                new Point(left+(centre.X-left)/2,top+(centre.Y-top)/2),
                placement_bitmap, 
                bmp_rect);
            rval += ColorScorePointPlacement(
                        new Point(centre.X - text_box_size.Width / 2,centre.Y - text_box_size.Height/2),
                        placement_bitmap,
                        bmp_rect);
            rval += ColorScorePointPlacement(
                        new Point(centre.X + text_box_size.Width / 2,centre.Y - text_box_size.Height/2),
                        placement_bitmap, 
                        bmp_rect);
            rval += ColorScorePointPlacement(
                    new Point(centre.X - text_box_size.Width / 2,centre.Y + text_box_size.Height/2),
                    placement_bitmap, 
                    bmp_rect);
            rval += ColorScorePointPlacement(
                    new Point(centre.X + text_box_size.Width / 2,centre.Y + text_box_size.Height/2),
                    placement_bitmap, 
                    bmp_rect);
            rval += Math.Min(Math.Abs(angle + Math.PI/3), Math.Abs(angle - 10*Math.PI/6))*100;
            return rval - distance_from_centre*5;
        }

        /// <summary>
        /// Darker pixels score higher. The score is -G - 1.5R, so black gives 0, pure red -382.5
        /// and white -637.5, and blue is ignored. A pixel outside the bitmap gives Double.MinValue,
        /// which swamps the sum, so that candidate is never chosen.
        /// </summary>
        private double ColorScorePointPlacement(
                Point pixel,
                Bitmap placement_bitmap,
                Rectangle bmp_rect
            )
        {
            Color color;
            if (bmp_rect.Contains(pixel))
            {
                color = placement_bitmap.GetPixel(pixel.X,pixel.Y);
                return -color.G-color.R*1.5;
            }
            else return Double.MinValue;
        }

        public Size GetTextSize()
        {
            string[] text_lines;
            SizeF size;
            Size tmp_size;
            Graphics graph_graphics;

            // Measures with a Graphics made from the placement bitmap. The width is the widest
            // line and the height is the sum of the line heights, each rounded up. Text is split
            // on '\n' only.
            if (PlacementBitmap == null) return new Size(0,0);
            graph_graphics = Graphics.FromImage(PlacementBitmap());
            if (graph_graphics == null) return new Size(0,0);
            tmp_size = new Size(0,0);
            text_lines = m_text.Split(new char[]{'\n'});
            foreach(string line in text_lines)
            {
                size = graph_graphics.MeasureString(line, m_font);
                tmp_size.Width = Math.Max(tmp_size.Width, (int)Math.Ceiling(size.Width));
                tmp_size.Height += (int)Math.Ceiling(size.Height);
            }
            return tmp_size;
        }

        public void DrawInfoBox(Graphics g)
        {
            DrawInfoBox(g, true);
        }
        public void DrawInfoBox(Graphics g, bool solve_placement)
        {
            // When solve_placement is false, the rectangle from the last SolveInfoBoxPlacement is
            // reused. Before any such call, the text is drawn at the origin.
            if (m_clever_placement == false) return;
            if (solve_placement && PlacementBitmap != null) SolveInfoBoxPlacement();
            DrawInfoBoxBitmap(g);
        }
        public void DrawInfoBoxBitmap(Graphics graph_graphics)
        {
            int text_shift;
            string[] text_lines;
            Size text_size;

            if (this.PlacementBitmap == null) return;
            // Measured again here, so text changed since the last placement is drawn from the
            // stored corner at its new size.
            text_size = this.GetTextSize();
            if (m_draw_arrow)
            {
                // The arrow runs from the text centre to the value pixel and is drawn before the
                // box, so the box covers its start.
                this.DrawArrow(
                    graph_graphics, 
                    this.m_placement_text_on_placement_on_graf.X+text_size.Width/2, 
                    this.m_placement_text_on_placement_on_graf.Y+text_size.Height/2, 
                    this.PositionInPixels.X, 
                    this.PositionInPixels.Y);
                // The box and frame are 2 pixels smaller than the measured text.
                graph_graphics.FillRectangle(
                    m_brush, 
                    this.m_placement_text_on_placement_on_graf.X, 
                    this.m_placement_text_on_placement_on_graf.Y, 
                    text_size.Width-2, 
                    text_size.Height-2);
                graph_graphics.DrawRectangle(
                    this.m_pen, 
                    this.m_placement_text_on_placement_on_graf.X, 
                    this.m_placement_text_on_placement_on_graf.Y, 
                    text_size.Width-2,
                    text_size.Height-2);
            }
            text_shift = 0;
            text_lines = m_text.Split(new char[]{'\n'});
            foreach(string line in text_lines)
            {
                graph_graphics.DrawString(line, m_font, Brushes.Black, 
                    this.m_placement_text_on_placement_on_graf.X, 
                    this.m_placement_text_on_placement_on_graf.Y+text_shift);
                // Lines are stacked by each line's own measured height, truncated to int here,
                // while GetTextSize rounds up.
                text_shift += (int)graph_graphics.MeasureString(line, m_font).Height;
            }
        }

        private void DrawArrow(Graphics graph_graphics,
                int x1, int y1, int x2, int y2)
        {
            if (this.PlacementBitmap == null) return;
            Pen pen = new Pen(Color.FromArgb(150, 0, 0, 0), 1);
            double angle;

            graph_graphics.DrawLine(pen, x1 , y1, x2 , y2);
            angle = Math.Atan2(y2 - y1, x2 - x1);
            // The arrowhead sits at the value end, and PI/12 opens each barb 15 degrees from the
            // shaft.
            DrawArrowUderSpecifedAngle(graph_graphics, pen, angle, Math.PI/12, x2 , y2);
        }
        /// <summary>
        /// Draws two barbs from the tip at angle - PI plus or minus arrow_spread, so they turn back
        /// along the line toward its start.
        /// </summary>
        public static void DrawArrowUderSpecifedAngle( Graphics g, Pen pen, double angle, double arrow_spread, float x, float y)
		{
			DrawNormalizedLineUnderSpecifedAngle(g, pen, angle - Math.PI - arrow_spread, x, y);
            DrawNormalizedLineUnderSpecifedAngle(g, pen, angle - Math.PI + arrow_spread, x, y);
		}
        private static void DrawNormalizedLineUnderSpecifedAngle(
            Graphics g, Pen pen, double angle, float x_beg, float y_beg)
        {
            double line_end_x, line_end_y;

            // Each barb is a fixed 10 pixels long.
            line_end_x = (Math.Cos(angle)*10);
            line_end_y = (Math.Sin(angle)*10);
            g.DrawLine(pen, x_beg, y_beg, x_beg + (float)line_end_x, y_beg + (float)line_end_y);
        }
    }
}
