/*
 * Defines a routed UI command that also carries four bitmaps: a normal and a selected image, each
 * at full size and at half size. Some constructors take all four images as given. Others take only
 * the selected images and compute each normal image from its selected counterpart through
 * BitmapHelpers.Bgra32BitmapSourceToGrayscaleWithAlpha. When a single selected image is supplied,
 * the half-size pair reuses the full-size bitmaps. Overloads that take an InputGestureCollection
 * pass it to the RoutedUICommand base.
 */
using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace RALROVO.Controls.Wpf {
    public class MenuCommand : RoutedUICommand {

        public BitmapSource Image { get; set; }

        public BitmapSource ImageSelected { get; set; }

        public BitmapSource HalfSizeImage { get; set; }

        public BitmapSource HalfSizeImageSelected { get; set; }

        /// <summary>
        /// Leaves all four images null.
        /// </summary>
        public MenuCommand() : base() {}

        /// <summary>
        /// With eight arguments this resolves to the last overload, so all four images and the
        /// gesture collection are null.
        /// </summary>
        public MenuCommand(string text, string name, Type ownerType) : this(text, name, ownerType, null, null, null, null, null) { }

        public MenuCommand(string text, string name, Type ownerType, BitmapSource imageSelected) : base(text, name, ownerType) {
            // The normal image is computed from the selected one, so a single bitmap is the source
            // for both states.
            Image = BitmapHelpers.Bgra32BitmapSourceToGrayscaleWithAlpha(imageSelected);
            ImageSelected = imageSelected;
            // The half-size properties hold the same bitmap instances as the full-size ones; no
            // scaled copy is made.
            HalfSizeImage = Image;
            HalfSizeImageSelected = ImageSelected;
        }

        public MenuCommand(string text, string name, Type ownerType, BitmapSource imageSelected, InputGestureCollection inputGestures) : base(text, name, ownerType, inputGestures) {
            Image = BitmapHelpers.Bgra32BitmapSourceToGrayscaleWithAlpha(imageSelected);
            ImageSelected = imageSelected;
            HalfSizeImage = Image;
            HalfSizeImageSelected = ImageSelected;
        }

        public MenuCommand(string text, string name, Type ownerType, BitmapSource imageSelected, BitmapSource halfSizeImageSelected)
            : base(text, name, ownerType) {
            Image = BitmapHelpers.Bgra32BitmapSourceToGrayscaleWithAlpha(imageSelected);
            ImageSelected = imageSelected;
            // Here the half-size normal image is computed separately from its own half-size
            // selected bitmap.
            HalfSizeImage = BitmapHelpers.Bgra32BitmapSourceToGrayscaleWithAlpha(halfSizeImageSelected);
            HalfSizeImageSelected = halfSizeImageSelected;
        }

        public MenuCommand(string text, string name, Type ownerType, BitmapSource imageSelected, BitmapSource halfSizeImageSelected, InputGestureCollection inputGestures) : base(text, name, ownerType, inputGestures) {
            Image = BitmapHelpers.Bgra32BitmapSourceToGrayscaleWithAlpha(imageSelected);
            ImageSelected = imageSelected;
            HalfSizeImage = BitmapHelpers.Bgra32BitmapSourceToGrayscaleWithAlpha(halfSizeImageSelected);
            HalfSizeImageSelected = halfSizeImageSelected;
        }

        public MenuCommand(string text, string name, Type ownerType, BitmapSource image, BitmapSource imageSelected, BitmapSource halfSizeImage, BitmapSource halfSizeImageSelected)
            : base(text, name, ownerType) {
            // Stored exactly as passed, with no derivation, so any of the four may be null.
            Image = image;
            ImageSelected = imageSelected;
            HalfSizeImage = halfSizeImage;
            HalfSizeImageSelected = halfSizeImageSelected;
        }

        public MenuCommand(string text, string name, Type ownerType, BitmapSource image, BitmapSource imageSelected,
            BitmapSource halfSizeImage, BitmapSource halfSizeImageSelected, InputGestureCollection inputGestures)
            : base(text, name, ownerType, inputGestures) {
            Image = image;
            ImageSelected = imageSelected;
            HalfSizeImage = halfSizeImage;
            HalfSizeImageSelected = halfSizeImageSelected;
        }
    }
}
