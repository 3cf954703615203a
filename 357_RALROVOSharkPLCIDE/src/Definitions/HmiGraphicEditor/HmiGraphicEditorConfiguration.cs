/*
 * Gathers static helpers for the graphic editor: embedded fonts published under one export
 * contract, extension methods that size an image gadget from its stretch mode, rotation and image
 * content, and a holder that supplies a default gadget style set loaded from an embedded resource.
 * OnSolutionLoaded adds a styles item whose document loads lazily. OnSolutionClosed keeps the
 * loaded styles only through a weak reference, so a later load can reuse them if they have not
 * been collected. Shared state in the holder is guarded by one lock object.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Media;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	#region Static constant helpers

	/// <summary>
	/// Contains static constant fonts embeded in DLL resource.
	/// </summary>
	public static class GadgetFontFamilyDefinitions
	{
		/// <summary>
		/// Every font is exported under the same contract name, so an importer of that contract
		/// receives all of them; each FontFamily resolves its face from the Fonts folder of the
		/// editor assembly's resources.
		/// </summary>
		[Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicTemplateFont")]
		public static readonly FontFamily Inconsolata           = new FontFamily(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Fonts/"), "./#Inconsolata");
		
		[Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicTemplateFont")]
		public static readonly FontFamily Lora                  = new FontFamily(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Fonts/"), "./#Lora");
		
		[Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicTemplateFont")]
		public static readonly FontFamily OpenSans              = new FontFamily(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Fonts/"), "./#Open Sans");
		
		[Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicTemplateFont")]
		public static readonly FontFamily RobotoMono            = new FontFamily(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Fonts/"), "./#Roboto Mono");
		
		[Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicTemplateFont")]
		public static readonly FontFamily Roboto                = new FontFamily(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Fonts/"), "./#Roboto");
		
		[Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicTemplateFont")]
		public static readonly FontFamily RobotoSlab            = new FontFamily(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Fonts/"), "./#Roboto Slab");
		
		[Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicTemplateFont")]
		public static readonly FontFamily Slabo27px             = new FontFamily(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Fonts/"), "./#Slabo 27px");
		
		[Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicTemplateFont")]
		public static readonly FontFamily UbuntuMono            = new FontFamily(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Fonts/"), "./#Ubuntu Mono");
		
		[Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicTemplateFont")]
		public static readonly FontFamily Ubuntu                = new FontFamily(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Fonts/"), "./#Ubuntu");
	}
	#endregion


	#region HMI image helpers
	/// <summary>
	/// Helper class for size for HMI image content.
	/// </summary>
	public static class GadgetImageStretchHelpers
	{
		public static bool IsStretch(this GadgetImageStretch mode)
		{
			// Only Stretch and UniformStretch count; any other value returns false.
			return mode == GadgetImageStretch.Stretch || mode == GadgetImageStretch.UniformStretch;
		}

		/// <summary>
		/// The method calculates the actual size of the gadget depending on its Stretch mode.
		/// </summary>
		/// <param name="stretch"> Gadget stretch mode</param>
		/// <param name="desiredWidth"> Designed Width of the gadget</param>
		/// <param name="desiredHeight">Designed height of the gadget</param>
		/// <param name="image"> Actual image resource </param>
		/// <returns> The new dimension of the gadget </returns>
		public static int[] CalculateSizeForStretch(this GadgetImageStretch stretch, int desiredWidth, int desiredHeight,HmiImageResource image, ImageRotation rotation)
		{
			// Without an image or its content the designed size is kept, and zero-sized content
			// yields {0, 0} whatever the mode.
			if (image == null)
				return new[] { desiredWidth, desiredHeight };

			var content = image.Content;
			if (content == null)
				return new[] { desiredWidth, desiredHeight };

			double contentWidth = content.Width;
			double contentHeight = content.Height;

			if (contentWidth == 0 || contentHeight == 0)
			     return new[] { 0, 0 };

			// With None the gadget takes the content's own size, rounded to whole pixels.
			if (stretch == GadgetImageStretch.None)
				return new[] { (int)Math.Round(contentWidth), (int)Math.Round(contentHeight) };

			// The rotation enum is passed on as its integer value, which the implementation reads
			// as degrees.
			return CalculateSizeForStretchImpl(stretch == GadgetImageStretch.UniformStretch, desiredWidth, desiredHeight, contentWidth, contentHeight, (int)rotation);
		}
		/// <summary>
		/// The method calculates the actual size of the gadget depending on its Stretch mode with 360 rotation.
		/// </summary>
		/// <param name="stretch">Gadget stretch mode</param>
		/// <param name="desiredWidth">Designed width of the gadget</param>
		/// <param name="desiredHeight">Designed height of the gadget</param>
		/// <param name="image">Actual resource image</param>
		/// <param name="rotation">New Rotation </param>
		/// <returns>The new dimension of the gadget</returns>
		public static int[] CalculateSizeForStretch_FullRotation(this GadgetImageStretch stretch, int desiredWidth, int desiredHeight, HmiImageResource image, int rotation)
		{
			if (image == null)
				return new[] { desiredWidth, desiredHeight };

			var content = image.Content;
			if (content == null)
				return new[] { desiredWidth, desiredHeight };

			double contentWidth = content.Width;
			double contentHeight = content.Height;

			if (contentWidth == 0 || contentHeight == 0)
				return new[] { 0, 0 };


			// Unlike CalculateSizeForStretch, None here keeps the designed size instead of the
			// content size.
			if (stretch == GadgetImageStretch.None)
				return new[] { desiredWidth, desiredHeight };


			return CalculateSizeForStretchImpl(stretch == GadgetImageStretch.UniformStretch, desiredWidth, desiredHeight, contentWidth, contentHeight, rotation);
		}

		/// <summary>
		/// The method calulates the actual size of the gadget depending on its Stretch mode.
		/// </summary>
		/// <param name="uniform">True if uniform </param>
		/// <param name="desiredWidth">Designed Width of the gadget</param>
		/// <param name="desiredHeight">Designed height of the gadget</param>
		/// <param name="contentWidth">Actual Wifth of the image content</param>
		/// <param name="contentHeight">Actial height of the image content</param>
		/// <returns>The new dimension of the gadget</returns>
		private static int[] CalculateSizeForStretchImpl(bool uniform, int desiredWidth, int desiredHeight, double contentWidth, double contentHeight,int rotation)
		{
			// Reduces the angle below 360, so 450 becomes 90; a negative angle stays negative, so
			// -90 matches neither right-angle case below and takes the trigonometric path even
			// when not uniform.
			rotation %= 360;

			if (desiredWidth <= 0 || desiredHeight <= 0)
				return new[] { 0, 0 };

			// A non-uniform stretch fills the designed box and swaps width and height only at 90
			// or 270 degrees; at other angles it falls through to the uniform computation.
			if (!uniform)
			{
				if (rotation == 0 || rotation == 180)
					return new[] { desiredWidth, desiredHeight };
				if (rotation == 90 || rotation == 270)
					return new[] { desiredHeight, desiredWidth };
			}

			// vertical and horizontal are the width and height of the content's bounding box after
			// rotation. Example, uniform, rotation 0, content 200x100, designed 100x100: vertical
			// 200, horizontal 100, both initial factors 1, widthScaleFactor 2, heightScaleFactor
			// 0.5, hyp 200 and hyp1 50.
			double radRotation = rotation * Math.PI / 180.0;

			double vertical = contentWidth * Math.Abs(Math.Cos(radRotation)) + contentHeight *
				Math.Abs(Math.Sin(radRotation));

			double horizontal = contentHeight * Math.Abs(Math.Cos(radRotation)) + contentWidth *
				Math.Abs(Math.Sin(radRotation));

			double initialDimensionSizeW = Math.Round(contentWidth / vertical, 10);
			double initialDimensionSizeH = Math.Round(contentHeight / horizontal, 10);

			double widthScaleFactor = vertical / horizontal;
			double heightScaleFactor = horizontal / vertical;

			int hyp = (int)Math.Round(desiredHeight * widthScaleFactor, 0);

			int hyp1 = (int)Math.Round(desiredWidth * heightScaleFactor, 0);

			// hyp is the width needed to fill the designed height at the rotated aspect ratio; if
			// it fits, the height limits the size, otherwise the width does. In the example 200
			// exceeds 100, so the else branch gives width round(50*2*1) = 100 and height 50,
			// keeping the 2:1 aspect.
			if (hyp <= desiredWidth)
			{
				int width = (int)(hyp * initialDimensionSizeW);
				int height = (int)Math.Round(hyp * heightScaleFactor * initialDimensionSizeH, 0);
				return new[] { width, height };
			}
			else
			{
				int width = (int)Math.Round(hyp1 * widthScaleFactor * initialDimensionSizeW, 0);
				int height = (int)(hyp1 * initialDimensionSizeH);
				return new[] { width, height };
			}
		}
	}
	/// <summary>
	/// Holds one default style set identified by name and GUID and backed by a manifest resource
	/// path in this assembly; loaded styles are cached in m_Styles, and the item reference is set
	/// by OnSolutionLoaded and cleared by OnSolutionClosed.
	/// </summary>
	public class DefaultGadgetStylesDefinition
	{
		public DefaultGadgetStylesDefinition(string name, Guid guid, string resourcePath)
		{
			m_Name = name;
			m_StylesGuid = guid;
			m_ResourcePath = resourcePath;
		}

		public ItemReference StyleReference
		{
			get
			{
				System.Threading.Monitor.Enter(m_Locker);
				ItemReference styleReference = m_StyleReference;
				System.Threading.Monitor.Exit(m_Locker);
				return styleReference;
			}
		}
		public GadgetStyles Styles
		{
			get
			{
				// Checks once without the lock and again inside it so only one thread starts the
				// load; GetLoadDefaultStyles enters the same lock again, which Monitor allows for
				// the owning thread. Yields null when the resource is not found.
				if (m_Styles == null)
				{
					System.Threading.Monitor.Enter(m_Locker);
					if (m_Styles == null)
						GetLoadDefaultStyles(null);
					System.Threading.Monitor.Exit(m_Locker);
				}
				return m_Styles;
			}
		}
		public Guid StyleGuid
		{
			get { return m_StylesGuid; }
		}


		public void OnSolutionLoaded(Item parentItem)
		{
			// The new item carries the configured name and GUID as its id; its document is a
			// thread-safe Lazy that loads or reuses the styles and attaches them to this item on
			// first access.
			var properties = new object[] { ItemProperties.NameProperty, m_Name, ItemProperties.IdProperty, m_StylesGuid };
			FactoryPrototype prototype = FactoryPrototype.Create("hmi_default_graphic_gadget_styles", properties);
			Item styles = prototype.Instantiate<Item>(null, null);
			ItemProperties.DocumentLazyProperty.Set(styles, new Lazy<IDocument>(() => GetLoadDefaultStyles(styles), true));
			UIContextHelpers.InvokeOrSendInContext(() => { parentItem.Children.Add(styles); });
			System.Threading.Monitor.Enter(m_Locker);
			m_StyleReference = ItemReference.Create(styles);
			System.Threading.Monitor.Exit(m_Locker);
			ReferencesManager.UpdateSpecific<ItemReference, RALROVO.Core.Collections.WeakReferenceKey<Item>>(new[] { m_StyleReference });
		}
		public void OnSolutionClosed(Item parentItem)
		{
			// Demotes cached styles to a weak reference instead of dropping them, so
			// TryRestoreDefaultStyle can revive them on the next load; with no cached styles any
			// older weak reference is cleared.
			System.Threading.Monitor.Enter(m_Locker);
			m_StyleReference = null;
			if (m_Styles != null)
			{
				m_WeakStyles = RALROVO.Core.Extensions.DefferedExtensions.AsWeakRef(m_Styles);
				m_Styles = null;
			}
			else
			{
				m_WeakStyles = null;
			}
			System.Threading.Monitor.Exit(m_Locker);
		}


		private GadgetStyles GetLoadDefaultStyles(Item stylesItem)
		{
			GadgetStyles result = null;
			System.Threading.Monitor.Enter(m_Locker);
			// Loads from the resource only when nothing is cached and no weakly held copy can be
			// restored; if the resource is missing, result and m_Styles stay null.
			if (m_Styles == null && !TryRestoreDefaultStyle())
			{
				using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(m_ResourcePath))
				{
					bool exitLockWasCalled = true;
					try
					{
						if (stream != null)
						{
							result = new GadgetStyles(stylesItem);
							// The new object is stored before loading, and the lock is released
							// for the duration of LoadFrom. exitLockWasCalled is true whenever
							// this thread holds the lock, so the catch re-acquires it only after
							// it was let go and the final Exit stays balanced. When called from
							// Styles, the outer Enter still holds the lock during LoadFrom.
							m_Styles = result;
							System.Threading.Monitor.Exit(m_Locker);
							exitLockWasCalled = false;
							result.LoadFrom(stream);
							System.Threading.Monitor.Enter(m_Locker);
							exitLockWasCalled = true;
						}
					}
					catch
					{
						// Exceptions from loading are not rethrown; m_Styles and result keep the
						// object created above.
						if (!exitLockWasCalled)
							System.Threading.Monitor.Enter(m_Locker);
					}
				}
			}
			else
			{
				// Cached or restored styles are reused and, when an item is given, moved under it.
				result = m_Styles;
				if (stylesItem != null)
					result.ParentItem = stylesItem;
			}
			System.Threading.Monitor.Exit(m_Locker);

			return result;
		}
		/// <summary>
		/// Runs under m_Locker; moves the weak target, if still alive, back into m_Styles and
		/// discards the weak reference in either case.
		/// </summary>
		private bool TryRestoreDefaultStyle()
		{
			if (m_WeakStyles != null)
			{
				m_WeakStyles.TryGetTarget(out m_Styles);
				m_WeakStyles = null;
			}
			return m_Styles != null;
		}


		#region Fields

		private string m_Name;
		private Guid m_StylesGuid;
		private string m_ResourcePath;
		private ItemReference m_StyleReference;
		private GadgetStyles m_Styles = null;
		private WeakReference m_WeakStyles;
		private readonly object m_Locker = new object();

		#endregion
	}
	#endregion


	public class DefaultStyle
	{
		public static void Generate(System.IO.Stream output)
		{
		}
	}
}
