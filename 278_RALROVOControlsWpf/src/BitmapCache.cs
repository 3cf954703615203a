/*
 * Keeps one frozen BitmapSource per Uri in a process-wide concurrent dictionary, built on first
 * request by FactoryMethod and stored together with the BitmapCachingOptions it was built with, so
 * a later request with other options for the same Uri throws instead of returning a differently
 * decoded image. Without OnLoad the image is bound to the Uri and created lazily. With OnLoad the
 * file is first read into memory by PreloadImageData, which closes the file. Animated GIFs built
 * this way keep their memory stream in a second dictionary that this class owns. InvalidateImage
 * drops both entries and disposes the kept stream, so the next GetCreate for that Uri builds the
 * image again.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Windows.Media.Imaging;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

namespace RALROVO.Controls.Wpf
{
	public static class BitmapCache
	{
		/// <summary>
		/// Each value pairs the image with the options it was built from; GetCreate compares those
		/// options on every hit.
		/// </summary>
		private static readonly ConcurrentDictionary<Uri, Tuple<BitmapSource, BitmapCachingOptions>> m_Cache = new ConcurrentDictionary<Uri, Tuple<BitmapSource, BitmapCachingOptions>>();
		/// <summary>
		/// Streams that animated GIF images still read from after EndInit. The cache disposes each
		/// one when it is replaced or invalidated.
		/// </summary>
		private static readonly ConcurrentDictionary<Uri, MemoryStream> m_StreamCache = new ConcurrentDictionary<Uri, MemoryStream>();

		public static BitmapSource GetCreate(Uri uri, BitmapCachingOptions cachingOption = BitmapCachingOptions.None, bool throwOnException = true)
		{
			// The factory runs only on a miss. With throwOnException false, a failed load stores
			// an empty BitmapImage, and that entry is returned until InvalidateImage removes it.
			// When the factory throws, nothing is stored.
			var t = m_Cache.GetOrAdd(uri, x => FactoryMethod(x, cachingOption, throwOnException));
			// For example, a Uri first cached with None and then requested with OnLoad throws
			// here, even though the cached image itself is valid.
			if (t.Item2 != cachingOption)
			{
				throw new ArgumentException("BitmapSource was already created with different cachingOption option, this kind of action is unsupported.", "onLoad");
			}
			return t.Item1;
		}

		public static BitmapSource GetCreate(string uri, BitmapCachingOptions cachingOption = BitmapCachingOptions.None, bool throwOnException = true)
		{
			return GetCreate(new Uri(uri), cachingOption, throwOnException);
		}

		/// <summary>
		/// (369's note images): as GetCreate, with the load error given back beside the image
		/// instead of thrown (unless throwOnException).
		/// </summary>
		public static BitmapCacheItem GetCreateEx(string uri, BitmapCachingOptions cachingOption, bool throwOnException)
		{
			try
			{
				// Passing true makes a failed load throw instead of caching an empty image, so a
				// later call retries it; the filter below turns the exception into a result only
				// when the caller asked not to throw.
				return new BitmapCacheItem(GetCreate(uri, cachingOption, true), null);
			}
			catch (Exception e) when (!throwOnException)
			{
				return new BitmapCacheItem(null, e);
			}
		}

		/// <summary>
		/// Result of GetCreateEx: on success the image is set and Exception is null; on a caught
		/// failure the image is null.
		/// </summary>
		public sealed class BitmapCacheItem
		{
			public BitmapCacheItem(BitmapSource bitmapSource, Exception exception)
			{
				BitmapSource = bitmapSource;
				Exception = exception;
			}

			public BitmapSource BitmapSource { get; }

			public Exception Exception { get; }
		}

		/// <summary>
		/// Reads a whole file into a MemoryStream rewound to position 0, holding the file through
		/// FileAccessLock with read sharing. The final failure is rethrown only when the handling
		/// option is Throw; otherwise null can come back, and FactoryMethod turns that into
		/// FileNotFoundException.
		/// </summary>
		public static MemoryStream PreloadImageData(FileInfo file)
		{
			MemoryStream outStream = null;
			FileAccessLock.PerformActionSafe(file, (fs) =>
			{
				if (fs != null)
				{
					outStream = new MemoryStream((int)fs.Length);
					fs.CopyTo(outStream);
					fs.Flush();
					fs.Close();
					outStream.Position = 0;
				}
				else
				{
					throw new FileNotFoundException(string.Empty, file.FullName);
				}
			}, FileMode.Open, FileAccess.Read, FileShare.Read, onFinalFailureAction: (p, e) => { if (p == ExceptionHandlingOption.Throw) e.ThrowPreserved(); });
			return outStream;
		}

		/// <summary>
		/// Builds the BitmapImage for one Uri according to the options and freezes it so one
		/// instance can be shared. On failure it either rethrows or substitutes an empty
		/// BitmapImage.
		/// </summary>
		private static Tuple<BitmapSource, BitmapCachingOptions> FactoryMethod(Uri uri, BitmapCachingOptions cachingOption, bool throwOnException = true)
		{
			var image = new BitmapImage();
			image.BeginInit();
			try
			{
				if (!cachingOption.HasFlag(BitmapCachingOptions.OnLoad))
				{
					image.UriSource = uri;
					// make sure that image is created when needed even after standard dismissal of BitmapSource object
					image.CreateOptions = BitmapCreateOptions.DelayCreation;
					// if image openning is delayed we need to clean cached file (file stays blocked if not)
					image.CacheOption = BitmapCacheOption.Default;
					// BitmapFrame.Create opens the source only to read its pixel width. Because
					// only DecodePixelWidth is set, WPF keeps the aspect ratio: a 3840x2160 image
					// decodes as 1920x1080, and a 1920-wide image is left untouched.
					if (cachingOption.HasFlag(BitmapCachingOptions.DownscaleToFullHD) && BitmapFrame.Create(uri).PixelWidth > 1920)
					{
						image.DecodePixelWidth = 1920;
					}
					image.EndInit();
				}
				else
				{
					// LocalPath is unescaped so that, for example, %20 in the Uri becomes a space
					// in the file name; this branch needs a file Uri.
					var file = new FileInfo(Uri.UnescapeDataString(uri.LocalPath));
					var outStream = PreloadImageData(file);
					if (outStream == null)
					{
						throw new FileNotFoundException(string.Empty, file.FullName);
					}
					using (outStream)
					{
						if (cachingOption.HasFlag(BitmapCachingOptions.DownscaleToFullHD))
						{
							var frame = BitmapFrame.Create(outStream);
							// Reading the frame header moves the stream, so it is rewound before
							// WPF decodes from it.
							outStream.Position = 0;
							if (frame.PixelWidth > 1920)
							{
								// https://docs.microsoft.com/en-us/windows/win32/wic/-wic-how-to-use-the-downscaling-features
								// light-weight image downscaling - apparently preffered scaling factors are between 1/8 and 1/1 
								image.DecodePixelWidth = 1920;
							}
						}
						// releasing file locking issue: https://stackoverflow.com/a/28338790
						image.CreateOptions = BitmapCreateOptions.None;
						image.CacheOption = BitmapCacheOption.OnLoad;
						// handling gifs https://stackoverflow.com/questions/6478688/wpf-display-gif-image
						if (AnimatedImage.IsAnimatedGifImage(outStream))
						{
							// Any stream left from an earlier build for this Uri is removed and
							// disposed before the new one is stored.
							m_StreamCache.TryRemove(uri, out MemoryStream ms);
							if (ms != null)
							{
								ms.Close();
								ms.Dispose();
							}
							// The GIF gets its own copy because outStream is disposed when the
							// using block ends, and the image keeps reading from its stream.
							var lms = new MemoryStream((int)outStream.Length);
							outStream.CopyTo(lms);
							outStream.Flush();
							outStream.Close();
							lms.Position = 0;
							m_StreamCache.TryAdd(uri, lms);
							image.StreamSource = lms;
							image.EndInit();
						}
						else
						{
							// we are not calling TryAdd because image.EndInit() will free stream and default bitmap is returned instead
							// https://codereview.stackexchange.com/questions/82537/caching-bitmapimage-with-memorystream
							image.StreamSource = outStream;
							// With OnLoad, EndInit decodes all pixels, so the stream can be closed
							// and detached right after it.
							image.EndInit();
							outStream.Close();
							image.StreamSource = null;
						}
					}
				}
			}
			catch (Exception e)
			{
				// When not throwing, the empty image created below is frozen and returned in place
				// of the failed one.
				if (throwOnException)
				{
					throw e;
				}
				image = new BitmapImage();
			}
			image.Freeze();
			return Tuple.Create((BitmapSource)image, cachingOption);
		}

		/// <summary>
		/// Missing entries are ignored, so calling this for an uncached Uri is harmless.
		/// </summary>
		public static void InvalidateImage(Uri uri)
		{
			m_Cache.TryRemove(uri, out Tuple<BitmapSource, BitmapCachingOptions> _);
			m_StreamCache.TryRemove(uri, out MemoryStream lms);
			if (lms != null)
			{
				lms.Close();
				lms.Dispose();
			}
		}

		public static void InvalidateImage(string uri)
		{
			InvalidateImage(new Uri(uri));
		}
	}
}
