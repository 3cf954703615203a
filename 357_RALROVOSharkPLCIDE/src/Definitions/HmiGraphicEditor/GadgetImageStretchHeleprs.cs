/*
 * Helpers for sizing an image gadget from a stretch mode. IsStretch tells whether a mode scales
 * the image at all. The two CalculateSizeForStretch overloads return a {width, height} array:
 * either the desired box unchanged, or the largest size with the source's aspect ratio that fits
 * inside it. That ratio comes from an image resource's content or from given object dimensions.
 */
using Def = RALROVO.SharkPLC.IDE.Definitions;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	public static class GadgetImageStretchHeleprs
	{
		public static bool IsStretch(this GadgetImageStretch mode)
		{
			return mode == GadgetImageStretch.Stretch || mode == GadgetImageStretch.UniformStretch;
		}
		public static int[] CalculateSizeForStretch(this GadgetImageStretch stretch, int desiredWidth, int desiredHeight, HmiImageResource image)
		{
			if (stretch == GadgetImageStretch.None || stretch == GadgetImageStretch.Stretch || image == null) return new int[] { desiredWidth, desiredHeight };
			var imageContent = image.Content;
			if (imageContent == null) return new int[] { desiredWidth, desiredHeight };
			var imageHeight = imageContent.Height;
			var imageWidth = imageContent.Width;
			// A zero image dimension yields {0, 0} rather than dividing by zero.
			if (imageHeight == 0 || imageWidth == 0) return new int[2];
			var ratio = imageWidth / imageHeight;
			var invRatio = imageHeight / imageWidth;
			var assumedWidth = (int)Math.Round(desiredHeight * ratio, 0);
			var assumedHeight = (int)Math.Round(desiredWidth * invRatio, 0);
			if (assumedWidth <= desiredWidth) return new int[] { assumedWidth, (int)Math.Round(assumedWidth * invRatio, 0) };
			else return new int[] { (int)Math.Round(assumedHeight * ratio, 0), assumedHeight };
		}
		public static int[] CalculateSizeForStretch(this GadgetImageStretch stretch, int desiredWidth, int desiredHeight, double objectWidth, double objectHeight)
		{
			if (stretch == GadgetImageStretch.None || stretch == GadgetImageStretch.Stretch) return new int[] { desiredWidth, desiredHeight };
			if (objectHeight == 0 || objectWidth == 0) return new int[2];
			var ratio = objectWidth / objectHeight;
			var invRatio = objectHeight / objectWidth;
			var assumedWidth = (int)Math.Round(desiredHeight * ratio, 0);
			var assumedHeight = (int)Math.Round(desiredWidth * invRatio, 0);
			// Example: object 200x100 and desired 300x300 give ratio 2, assumedWidth 600 and
			// assumedHeight 150; 600 exceeds 300, so the result is {300, 150}.
			if (assumedWidth <= desiredWidth) return new int[] { assumedWidth, (int)Math.Round(assumedWidth * invRatio, 0) };
			else return new int[] { (int)Math.Round(assumedHeight * ratio, 0), assumedHeight };
		}
	}
}
