using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// The pre-rendered frames of an animated image and the order in which they are shown.
    /// </summary>
    public class AnimationFrames
    {
        private const ushort DefaultFrameLength = 100;
        private const byte DefaultDisposalMethod = 0;
        private readonly ImageSource[] m_AnimationFrames;
        private readonly int[] m_AnimationSteps;
        private readonly int m_AnimationLength;

        /// <summary>
        /// Gets the number of available frames.
        /// </summary>
        /// <value>
        /// The number of frames.
        /// </value>
        public int FrameCount => m_AnimationFrames?.Length ?? 0;

        /// <summary>
        /// Gets the number of animation steps. Normally the same number as there are <see cref="FrameCount"/> frames.
        /// </summary>
        /// <value>
        /// The number of animation steps.
        /// </value>
        public int AnimationSteps => m_AnimationSteps?.Length ?? 0;

        /// <summary>
        /// Gets the length of the frames.
        /// </summary>
        /// <value>
        /// The length of the frames.
        /// </value>
        public TimeSpan Length => TimeSpan.FromMilliseconds(m_AnimationLength);

        /// <summary>
        /// Gets the index of the frame to show.
        /// </summary>
        /// <param name="animationStep">The animation step.</param>
        /// <returns>The frame index.</returns>
        public int GetFrameIndex(int animationStep)
        {
            return m_AnimationSteps[animationStep];
        }

        /// <summary>
        /// Gets the frame to show.
        /// </summary>
        /// <param name="frameIndex">Index of the frame.</param>
        /// <returns>The frame.</returns>
        public ImageSource GetFrame(int frameIndex)
        {
            return m_AnimationFrames[frameIndex];
        }

        /// <summary>
        /// An instance for an empty animation.
        /// </summary>
        public static readonly AnimationFrames Empty = new AnimationFrames(Array.Empty<ImageSource>(), Array.Empty<int>(), 0);

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationFrames"/> class.
        /// </summary>
        /// <param name="frames">The frames.</param>
        /// <param name="animationSteps">The animation steps.</param>
        /// <param name="animationLength">Length of the animation.</param>
        public AnimationFrames(ImageSource[] frames, int[] animationSteps, int animationLength)
        {
            m_AnimationFrames = frames;
            m_AnimationSteps = animationSteps;
            m_AnimationLength = animationLength;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="AnimationFrames"/> class.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="decoder">The decoder.</param>
        /// <returns>The animation.</returns>
        public static AnimationFrames Create(BitmapImage image, GifBitmapDecoder decoder)
        {
            var animationFrames = new ImageSource[decoder.Frames.Count];
            var animationSteps = new int[decoder.Frames.Count];
            int previousDisposalMethod = DefaultDisposalMethod;

            //Collect the frame timeout time and render the frames.
            for (int i = 0; i < decoder.Frames.Count; i++)
            {
                var frame = decoder.Frames[i];
                byte disposalMethod;
                int frameLength;
                var metadata = ((BitmapMetadata)frame.Metadata).GetQuery("/grctlext") as BitmapMetadata;
                if (metadata != null)
                {
                    BitmapHelpers.TryQueryMetadata(metadata, "/Disposal", out disposalMethod, DefaultDisposalMethod);
                    if (BitmapHelpers.TryQueryMetadata(metadata, "/Delay", out ushort queriedFrameLength, 0))
                    {
                        // GIF delays are stored in hundredths of a second; 7 becomes 70 ms. A
                        // stored delay of 0 stays 0 ms.
                        frameLength = queriedFrameLength * 10; //1:100ths of a second 2:milliseconds
                    }
                    else
                    {
                        frameLength = DefaultFrameLength;
                    }
                }
                else //Same defaults as in WIC.
                {
                    disposalMethod = DefaultDisposalMethod;
                    frameLength = DefaultFrameLength;
                }
                // At this point animationSteps holds frame durations in milliseconds; it is
                // replaced by step-to-frame indices below.
                animationSteps[i] = frameLength;

                // The previous frame's disposal decides the base: 0 (after the first frame) and 1
                // draw over the previous rendered frame, 3 over the one before it, anything else
                // over the background colour.
                switch (previousDisposalMethod)
                {
                    case 0 when i > 0:
                    case 1:
                        animationFrames[i] = RenderOnFrame(frame, image, animationFrames, i - 1);
                        break;
                    case 3:
                        // For the second frame i - 2 is -1, which RenderOnFrame treats as no
                        // background.
                        animationFrames[i] = RenderOnFrame(frame, image, animationFrames, i - 2);
                        break;
                    default:
                        animationFrames[i] = RenderOnBackground(frame, image);
                        break;
                }
                // Disposal applies to what the next frame sees, so it is carried into the
                // following iteration.
                previousDisposalMethod = disposalMethod;
            }

            //Calculate the correct frame step count.
            int step = animationSteps[0];
            int stepLength = step;

            for (int i = 1; i < animationSteps.Length; i++)
            {
                // Folds all durations into their greatest common divisor, the shortest tick that
                // lands on every frame boundary. For 100, 50 and 150 ms the tick is 50.
                step = GetDenominator(step, animationSteps[i]);
                stepLength += animationSteps[i];
            }

            if (step == 0)
            {
                // Every frame has a zero delay; each is shown for the default length instead.
                step = DefaultFrameLength;
                stepLength = DefaultFrameLength * animationSteps.Length;
            }

            // Number of ticks in one loop. With 100, 50 and 150 ms the total is 300 ms, giving 6
            // ticks.
            int frameCount = stepLength / step;

            // Equal counts mean every frame lasts exactly one tick, so step n simply shows frame
            // n.
            if (frameCount == animationSteps.Length)
            {
                int[] steps = new int[animationSteps.Length];
                for (int i = 0; i < steps.Length; i++)
                {
                    steps[i] = i;
                }
                return new AnimationFrames(animationFrames, steps, stepLength);
            }
            else
            {
                int[] steps = new int[frameCount];
                int stepTime = 0;
                int stepIndex = 0;

                for (int i = 0; i < frameCount; i++)
                {
                    // Moves to the next frame once the current one has been shown for its full
                    // duration. For 100, 50 and 150 ms with a 50 ms tick the steps are
                    // 0,0,1,2,2,2.
                    if (stepTime == animationSteps[stepIndex])
                    {
                        stepTime = 0;
                        stepIndex++;
                    }

                    steps[i] = stepIndex;

                    stepTime += step;
                }
                return new AnimationFrames(animationFrames, steps, stepLength);
            }
        }

        private static ImageSource RenderOnBackground(BitmapFrame frame, BitmapImage image)
        {
            Brush background = Brushes.Transparent;
            // Uses the logical screen background colour when the palette holds that index;
            // otherwise the frame is drawn over transparency.
            if (BitmapHelpers.TryQueryMetadata(frame.Decoder.Metadata, "/logscrdesc/BackgroundColorIndex", out byte colorIndex, 0))
            {
                var palette = frame.Decoder.Palette;
                if (palette != null && palette.Colors.Count > colorIndex)
                {
                    background = new SolidColorBrush(palette.Colors[colorIndex]);
                    // Frozen so the brush and the rendered bitmap can be used from threads other
                    // than the one that created them.
                    background.Freeze();
                }
            }

            var backgroundOverlay = new Rect(0, 0, image.Width, image.Height);
            // A frame may cover only part of the logical screen; without a frame rectangle it is
            // stretched over the whole image.
            if (!BitmapHelpers.TryGetFrameRect((BitmapMetadata)frame.Metadata, out Rect frameOverlay))
            {
                frameOverlay = backgroundOverlay;
            }

            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                context.DrawRectangle(background, null, backgroundOverlay);
                context.DrawImage(frame, frameOverlay);
            }

            // Rendered at the source image's pixel size and DPI so every frame aligns with the
            // others.
            var bitmap = new RenderTargetBitmap(image.PixelWidth, image.PixelHeight, image.DpiX, image.DpiY, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            // Frozen bitmaps can be cached and shown from any thread.
            bitmap.Freeze();
            return bitmap;
        }

        private static ImageSource RenderOnFrame(BitmapFrame frame, BitmapImage image, ImageSource[] frames, int backgroundIndex)
        {
            // Out-of-range indices give a null background, so only the current frame is drawn.
            var background = (backgroundIndex < 0 || backgroundIndex >= frames.Length) ? null : frames[backgroundIndex];
            var backgroundOverlay = new Rect(0, 0, image.Width, image.Height);
            if (!BitmapHelpers.TryGetFrameRect((BitmapMetadata)frame.Metadata, out Rect frameOverlay))
            {
                frameOverlay = backgroundOverlay;
            }

            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                context.DrawImage(background, backgroundOverlay);
                context.DrawImage(frame, frameOverlay);
            }

            var bitmap = new RenderTargetBitmap(image.PixelWidth, image.PixelHeight, image.DpiX, image.DpiY, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// Euclid's algorithm for the greatest common divisor; gcd(100, 150) = 50 and gcd(a, 0) =
        /// |a|.
        /// </summary>
        private static int GetDenominator(int a, int b)
        {
            while (true)
            {
                if (b == 0)
                {
                    return Math.Abs(a);
                }

                int remainder = a % b;
                a = b;
                b = remainder;
            }
        }
    }
}
