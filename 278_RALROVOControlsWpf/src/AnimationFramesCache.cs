using System.Threading;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using RALROVO.Core.Collections;

namespace RALROVO.Controls.Wpf;

/// <summary>
/// The cache for the animation framesof an image animation.
/// </summary>
public static class AnimationFramesCache
{
    /// <summary>
    /// Entries are held weakly by image, so the frames can be released together with the image.
    /// </summary>
    private static readonly WeakDictionary<BitmapImage, AnimationFrames> m_CachedAnimations;
    private static readonly Timer m_Timer;

    static AnimationFramesCache()
    {
        m_CachedAnimations = new();
        // Every 30 seconds, on a thread-pool thread, entries whose keys were collected are
        // removed; the static timer lasts for the life of the process.
        m_Timer = new(_ => m_CachedAnimations.PurgeCollected(), null, 30 * 1000, 30 * 1000);
    }

    /// <summary>
    /// Gets the cached animation frames, returns null if they are not in the cache and cant be added.
    /// </summary>
    /// <param name="bitmapImage">The bitmap image to get the <see cref="AnimationFrames"/> for.</param>
    /// <returns>The animation frames or null if they cant be calculated.</returns>
    public static AnimationFrames GetCreate(BitmapImage bitmapImage)
    {
        return m_CachedAnimations.GetOrAdd(bitmapImage, _ =>
        {
            GifBitmapDecoder decoder;
            // Decodes again from the image's source because a BitmapImage does not give access to
            // the GIF frames and metadata.
            if (bitmapImage.UriSource is not null)
            {
                decoder = new(bitmapImage.UriSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            }
            else
            {
                // Rewinds the stream, which has already been read while loading the image; this
                // throws if the stream is not seekable or is null.
                bitmapImage.StreamSource.Position = 0;
                decoder = new(bitmapImage.StreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            }

            if (decoder.Frames.Count == 0)
            {
                // A cached empty result keeps Create from indexing into an empty frame list.
                return AnimationFrames.Empty;
            }

            return AnimationFrames.Create(bitmapImage, decoder);
        });
    }
}
