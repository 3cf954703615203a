/*
 * Displays images like Image, but when a BitmapImage holding a GIF is assigned to its own Source
 * property it plays the frames by animating an integer FrameIndex. A source change clears any
 * running animation. It then either builds a GifBitmapDecoder and an Int32Animation over the frame
 * indexes, or passes the image straight to the base Source. Each FrameIndex change copies the
 * matching decoded frame into Image.Source and redraws. The decoder, the animation and the running
 * flag are shared between those two callbacks and are reset together by ClearAnimation.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO;

namespace RALROVO.Controls.Wpf {
    public class AnimatedImage : Image {
        //
        // Property FrameIndex
        //
        public static readonly DependencyProperty FrameIndexProperty =
           DependencyProperty.Register("FrameIndex",
                                        typeof(int), typeof(AnimatedImage),
                                        new UIPropertyMetadata((int)0, new PropertyChangedCallback(OnFrameIndexChanged)));

        /// <summary>
        /// Current frame index; the animation drives it, and OnFrameIndexChanged ignores it unless
        /// an animation is running.
        /// </summary>
        public int FrameIndex {
            get { return (int)GetValue(FrameIndexProperty); }
            set { SetValue(FrameIndexProperty, value); }
        }

        //
        // Property Source
        //
        public static readonly DependencyProperty SourceProperty =
          DependencyProperty.Register("Source", typeof(ImageSource), typeof(AnimatedImage),
                                        new FrameworkPropertyMetadata(null,
                                        FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                                        new PropertyChangedCallback(OnSourceChanged)));

        /// <summary>
        /// Hides Image.Source with a separate property: the bitmap actually shown is written to
        /// Image.Source, while this property keeps what the caller assigned.
        /// </summary>
        public ImageSource Source {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private Int32Animation m_Animation;
        private GifBitmapDecoder m_Decoder;
        private bool m_IsAnimationWorking;

        public AnimatedImage() {
        }

        private void ClearAnimation() {
            // BeginAnimation with null removes the running animation from FrameIndex, so the frame
            // callback stops indexing into the old decoder.
            if (m_Animation != null)
                this.BeginAnimation(FrameIndexProperty, null);
            m_IsAnimationWorking = false;
            m_Animation = null;
            m_Decoder = null;
        }

        private void PrepareAnimation(BitmapImage aBitmapImage) {
            //
            // Create a GifBitmapDecoder using the Source of the Gif Image.
            //
            if (aBitmapImage.UriSource != null) {
                // URI-based images are decoded again from their URI; stream-based ones are rewound
                // to position 0 first so decoding starts at the file header.
                m_Decoder = new GifBitmapDecoder(aBitmapImage.UriSource,
                    BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            } else {
                aBitmapImage.StreamSource.Position = 0;
                m_Decoder = new GifBitmapDecoder(aBitmapImage.StreamSource,
                    BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            }

            //
            // Create Animation to go from first to last frame in GifBitmapDecoder
            // estimate animation frame rate to 10 frames per second, no need for more as gdi+ gif decoder only give us 10 fps
            //
            m_Animation = new Int32Animation(0,
                m_Decoder.Frames.Count - 1, new Duration(
                    new TimeSpan(0, 0, 0, m_Decoder.Frames.Count / 10,
                    (int)(((m_Decoder.Frames.Count / 10d) -
                    (int)(m_Decoder.Frames.Count / 10)) * 1000))))
            {
                // The duration above is Frames.Count tenths of a second, split into whole seconds
                // and milliseconds: 25 frames give 2 seconds plus (2.5 - 2) * 1000 = 500 ms.
                // Forever restarts from frame 0 after the last one.
                RepeatBehavior = RepeatBehavior.Forever
            };

            //
            // Set the first frame, create the Animation and Start It.
            //
            // Sets the source to the first frame on the GifBitmapDecoder
            //
            base.Source = m_Decoder.Frames[0];

            //
            // Start the Animation
            //
            this.BeginAnimation(FrameIndexProperty, m_Animation);

            // Only once this flag is set does OnFrameIndexChanged swap frames; ClearAnimation
            // resets it.
            m_IsAnimationWorking = true;
        }

        /// <summary>
        /// Returns true only when the stream decodes as a GIF with more than one frame. Decode
        /// errors give false, and the finally block puts the stream back at the position it had on
        /// entry so the caller can keep reading it.
        /// </summary>
        public static bool IsAnimatedGifImage(System.IO.Stream stream) {
            if (stream == null)
                return false;

            if (!stream.CanRead)
                return false;

            bool failed = false;
            long oldPosition = 0;
            try {
                oldPosition = stream.Position;
                stream.Position = 0;
                var bitmapDecoder = new GifBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                failed = bitmapDecoder.Frames.Count > 1;
            } catch {
                failed = false;
            } finally {
                stream.Position = oldPosition;
            }
            return failed;
        }
        /// <summary>
        /// For URI images, any source that BitmapDecoder.Create decodes with a GifBitmapDecoder
        /// counts, even a single-frame one; stream images go through the frame-count check above
        /// instead.
        /// </summary>
        private bool IsAnimatedGifImage(BitmapImage image) {
            bool result = false;
            if (image.UriSource != null) {
                try {
                    var buff = BitmapDecoder.Create(image.UriSource,
                                                    BitmapCreateOptions.PreservePixelFormat,
                                                    BitmapCacheOption.OnLoad);
                    result = buff is GifBitmapDecoder;
                } catch {
                    result = false;
                }
            } else
                result = IsAnimatedGifImage(image.StreamSource);
            return result;
        }
        /// <summary>
        /// Handles the SourceProperty changed event.
        /// </summary>
        /// <param name="args">Affected arguments.</param>
        protected virtual void OnSourceChanged(DependencyPropertyChangedEventArgs args) {
            //
            // Clear Current Animation.
            //
            ClearAnimation();
            // Anything that is not a BitmapImage, such as a single decoded frame or a
            // DrawingImage, goes straight to the base Source without animation.
            var newImageSource = args.NewValue as ImageSource;
            if (newImageSource is BitmapImage && this.IsAnimatedGifImage(newImageSource as BitmapImage)) {
                PrepareAnimation(newImageSource as BitmapImage);
            } else
                //
                // Sets to the primitive value.
                //
                base.Source = newImageSource;
        }

        /// <summary>
        /// Handles the FrameIndexProperty changed event.
        /// </summary>
        /// <param name="sender">Dependency Object.</param>
        /// <param name="args">Affected Arguments.</param>
        private static void OnFrameIndexChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
            var obj = sender as AnimatedImage;

            if (obj == null) {
                return;
            }

            if (!obj.m_IsAnimationWorking) {
                return;
            }

            // The animated value runs from 0 to Frames.Count - 1, so it indexes the decoder's
            // frames directly.
            var newValue = (int)args.NewValue;

            //
            // Changed the Primitive Source value to the new frame value.
            //
            ((Image)obj).Source = obj.m_Decoder.Frames[newValue];

            //
            // Forces it to redraw.
            //
            obj.InvalidateVisual();
        }

        /// <summary>
        /// Handles the SourceProperty changed event.
        /// </summary>
        /// <param name="sender">Dependency Object.</param>
        /// <param name="args">Affected arguments.</param>
        private static void OnSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
            var obj = sender as AnimatedImage;

            // Static callback required by the metadata; it forwards to the virtual instance
            // handler so that subclasses can override the source handling.
            obj?.OnSourceChanged(args);
        }
    }
}
