/*
 * Marks one editor line with an image loaded from a pack resource, drawn centred on the point the
 * margin passes in.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RALROVO.SharkPLC.IDE.Controls.AddIn {
	public class CurrentPositionBookmark : IBookmark {
        /// <summary>
        /// Shared by all instances: the first constructor call loads it and later ones reuse it.
        /// </summary>
        static BitmapImage m_BitmapImage;
        int m_Line;

        public int Line {
			get { return m_Line; }
		}

		public CurrentPositionBookmark(int line) {
			m_Line = line;
            if(m_BitmapImage == null)
                m_BitmapImage = new BitmapImage(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.TextEditor;component\\Resources\\Images\\debugCurrent_16.png"));

		}

		public void OnRender(DrawingContext drawingContext, Point center) {
            // Offsetting by half the pixel size (integer division) puts the image's centre on the
            // given point.
            var image = new Rect(center.X - m_BitmapImage.PixelWidth / 2, center.Y - m_BitmapImage.PixelHeight / 2, m_BitmapImage.PixelWidth, m_BitmapImage.PixelHeight);
			drawingContext.DrawImage (m_BitmapImage, image);
		}
	}
}
