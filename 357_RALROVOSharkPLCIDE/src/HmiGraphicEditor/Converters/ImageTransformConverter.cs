/*
 * Builds a frozen WPF Transform from a multi-binding that supplies a rotation in degrees and an
 * ImageMirror value. The shared mirror and quarter-turn instances are created and frozen once in
 * the static constructor and reused; any other angle gets its own new frozen RotateTransform. When
 * only one of the two parts is present, that part is returned alone.
 */
using System;
using System.Windows.Media;
using System.Windows.Data;
using System.Globalization;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Converters
{
	public class ImageTransformConverter : IMultiValueConverter
	{
		public object Convert( object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Only exactly two values, typed int and ImageMirror, are converted; any other input
			// yields Binding.DoNothing.
			if( values.Length == 2 && values[0] is int && values[1] is ImageMirror)
			{
				int rotation = (int)values[0];
				ImageMirror mirroring = (ImageMirror)values[1];

				Transform rotate = GetRotateTransform( rotation);
				Transform mirroringTransform = GetMirrorTransform( mirroring);

				// If neither part is present the result is Transform.Identity rather than null.
				if( rotate == null || mirroringTransform == null)
				{
					if( rotate != null)
						return rotate;
					else if( mirroringTransform != null)
						return mirroringTransform;
					else
						return Transform.Identity;
				}

				// A TransformGroup applies its children in order, so the image is mirrored first
				// and then rotated.
				var tg = new TransformGroup { Children = { mirroringTransform, rotate }};
				tg.Freeze();
				return tg;
			}

			return Binding.DoNothing;
		}

		private static ScaleTransform GetMirrorTransform( ImageMirror mirror)
		{
			switch( mirror)
			{
				case ImageMirror.Horizontal: return m_HorizontalMirror;
				case ImageMirror.Vertical: return m_VerticalTransform;
				// Any value other than Horizontal or Vertical means no mirroring.
				default: return null;
			}
		}

		private static RotateTransform GetRotateTransform( int rotation)
		{
			// The remainder keeps the dividend's sign: 450 becomes 90 and 360 becomes 0, but -90
			// stays -90 and gets a new transform instead of the shared 270 one.
			Math.DivRem( rotation, 360, out rotation);

			if( rotation == 0)
				return null;
			if( rotation == 90)
				return m_Rotate90Transform;
			if( rotation == 180)
				return m_Rotate180Transform;
			if( rotation == 270)
				return m_Rotate270Transform;

			var rotate = new RotateTransform( rotation);
			rotate.Freeze();
			return rotate;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The shared instances are frozen, which makes them immutable, so one instance can be
		/// handed to every binding.
		/// </summary>
		static ImageTransformConverter()
		{
			m_HorizontalMirror = new ScaleTransform( -1.0, 1.0);
			m_HorizontalMirror.Freeze();
			m_VerticalTransform = new ScaleTransform( 1.0, -1.0);
			m_VerticalTransform.Freeze();

			m_Rotate90Transform = new RotateTransform( 90);
			m_Rotate90Transform.Freeze();
			m_Rotate180Transform = new RotateTransform( 180);
			m_Rotate180Transform.Freeze();
			m_Rotate270Transform = new RotateTransform( 270);
			m_Rotate270Transform.Freeze();
		}

		private static readonly ScaleTransform m_HorizontalMirror;
		private static readonly ScaleTransform m_VerticalTransform;
		private static readonly RotateTransform m_Rotate90Transform;
		private static readonly RotateTransform m_Rotate180Transform;
		private static readonly RotateTransform m_Rotate270Transform;
	}
}
