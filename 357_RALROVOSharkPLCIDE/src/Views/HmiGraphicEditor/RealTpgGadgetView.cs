/*
 * Builds the editor view of a "tpgreal" gadget and keeps it in step with the gadget's settings.
 * The view is a layout panel holding a border rectangle, an inset background rectangle, an image
 * and an optional value text block, with a text evaluator and a real-value set action attached.
 * InitializeView creates every part from the wrapped item's properties, and
 * OnWrappedItemPropertyChanged then patches only the parts tied to each changed property name.
 * UpdateVariables derives linked variables from the gadget's variable link, and GetHmiData copies
 * the first usable one of each kind into the evaluator and action before handing back the panel's
 * item.
 */
namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.Core.Extensions;
	using RALROVO.SharkPLC.IDE.Definitions;
	using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
	using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
	using RALROVO.SharkPLC.IDE.HmiData;
	using HorizontalAlignment = System.Windows.HorizontalAlignment;
	using VerticalAlignment = System.Windows.VerticalAlignment;
	using System;
    using System.Collections.Generic;
    using System.Linq;
	using System.Windows;

	/// <summary>
	/// Besides building the view, the class reports the image source through RelatedFiles and the
	/// derived variable links through LinkedVariables.
	/// </summary>
	public class RealTpgGadgetView : GadgetBaseView, IRelatedFiles, ILinkedVariables
    {
		private RectangleView							m_Part_BorderRectangle;
		private RectangleView							m_Part_BackgroundRectangle;
		private LayoutPanelView							m_Part_LayoutPanel;
		private TextBlockView							m_Part_TextBlock;
		private ImageView								m_Part_Image;
		/// <summary>
		/// Receives title, format, min, max and step from the gadget properties, and variable
		/// references from GetHmiData.
		/// </summary>
		protected TpgRealSetValueAction					m_Part_SetValueAction;
		/// <summary>
		/// Attached to the text block's wrapped item; GetHmiData fills its variable reference from
		/// the first usable output link.
		/// </summary>
		protected TextValueEvaluator					m_Part_TextValueEvaluator;

		/// <summary>
		/// All five link fields stay null until UpdateVariables finds a variable link on the
		/// wrapped item.
		/// </summary>
		protected LinkedVariable						m_ExceptionsVariable;
		protected LinkedVariable						m_TpgVariable;
		/// <summary>
		/// The array fields hold candidate links; GetHmiData uses only the first one whose offset
		/// data is present and correct.
		/// </summary>
		protected LinkedVariable[]						m_OutVariable;
		protected LinkedVariable[]						m_TpgValueVariable;
		protected LinkedVariable[]						m_DefaultValueVariable;

		/// <summary>
		/// Creates a fresh gadget of kind "tpgreal", the same string later written to the panel's
		/// GadgetName.
		/// </summary>
		public RealTpgGadgetView(Object parent)
			: this(new GadgetBase("tpgreal"), parent)
		{ }

		public RealTpgGadgetView(GadgetBase gadgetBase, Object parent)
			: base(gadgetBase, parent)
		{
			// Builds all parts and resolves the variable links, so every m_Part_ field is set once
			// construction returns.
			InitializeView();
		}

		#region Properties

		/// <summary>
		/// These properties read and write the wrapped item directly; the view reacts by property
		/// name in OnWrappedItemPropertyChanged.
		/// </summary>
		public String													Text
		{
			get { return GadgetProperties.TextProperty.Get(WrappedItem); }
			set { GadgetProperties.TextProperty.Set(WrappedItem, value); }
		}

		/// <summary>
		/// A null Min, Max or Step is sent to the action as 0, 100 and 1 respectively.
		/// </summary>
		public Double?													Min
		{
			get { return GadgetProperties.MinValueProperty.Get(WrappedItem); }
			set { GadgetProperties.MinValueProperty.Set(WrappedItem, value); }
		}

		public Double?													Max
		{
			get { return GadgetProperties.MaxValueProperty.Get(WrappedItem); }
			set { GadgetProperties.MaxValueProperty.Set(WrappedItem, value); }
		}

		public Double?													Step
		{
			get { return GadgetProperties.StepValueProperty.Get(WrappedItem); }
			set { GadgetProperties.StepValueProperty.Set(WrappedItem, value); }
		}

		public ItemReference											Source
		{
			get { return GadgetProperties.SourceProperty.Get(WrappedItem); }
			set { GadgetProperties.SourceProperty.Set(WrappedItem, value); }
		}

		public Boolean													ValueVisible
		{
			get { return GadgetProperties.ValueVisibleProperty.Get(WrappedItem); }
			set { GadgetProperties.ValueVisibleProperty.Set(WrappedItem, value); }
		}

		public Boolean													AutomatedSpaces
		{
			get { return GadgetProperties.AutomatedSpacesProperty.Get(WrappedItem); }
			set { GadgetProperties.AutomatedSpacesProperty.Set(WrappedItem, value); }
		}

		/// <summary>
		/// Handle for the handler on the current image resource; it is disposed when the resource
		/// is replaced and in OnDisposing.
		/// </summary>
		private IDisposable												m_ImageResourceSubscription;
		private HmiImageResource										m_ImageResource;
		public HmiImageResource											ImageResource
		{
			get { return m_ImageResource; }
			set
			{
				// Dropping the old subscription first stops a replaced resource from still pushing
				// its image into m_Part_Image.
				if (m_ImageResourceSubscription != null) { m_ImageResourceSubscription.Dispose(); m_ImageResourceSubscription = null; }

				// "ImageResource" is the name OnPropertyChanged checks to resize the image.
				DoPropertyChange(ref m_ImageResource, "ImageResource", value);

				if (m_ImageResource != null)
				{
					// Whenever the resource's "Image" property changes, the new source is shown
					// and the image is resized to the content area.
					m_ImageResourceSubscription = m_ImageResource.AddPropertyChangedHandler(obj =>
					{
						m_Part_Image.Source = m_ImageResource.Source;
						UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
					}, "Image");


					// The handler covers later changes, so the resource's current source is
					// applied here.
					m_Part_Image.Source = m_ImageResource.Source;
				}
				else
				{
					// With no resource, the image part shows nothing.
					m_Part_Image.Source = null;
				}
			}
		}

		#endregion // Properties

		#region InitializeView

		/// <summary>
		/// Builds the parts in a fixed order: m_Part_Image must exist before ImageResource is
		/// assigned, because the setter writes to it, and UpdateVariables runs last.
		/// </summary>
		protected override void InitializeView()
		{
			base.InitializeView();

			// The border rectangle fills the whole Width by Height with the border color; the
			// background rectangle drawn over it is centered at content size, so the border shows
			// as the gap between the two.
			m_Part_BorderRectangle = new RectangleView(new Rectangle());
			m_Part_BorderRectangle.Fill					= GetBrush(BorderColor);

			m_Part_BorderRectangle.Width				= Width;
			m_Part_BorderRectangle.Height				= Height;
			m_Part_BorderRectangle.CornerRadius			= CappedCornerRadius;

			m_Part_BackgroundRectangle = new RectangleView(new Rectangle());
			m_Part_BackgroundRectangle.Fill				= GetBrush(Background);

			m_Part_BackgroundRectangle.HorizontalAlignment	= HorizontalAlignment.Center;
			m_Part_BackgroundRectangle.VerticalAlignment	= VerticalAlignment.Center;

			m_Part_BackgroundRectangle.Width			= ContentWidth;
			m_Part_BackgroundRectangle.Height			= ContentHeight;

			// The inner radius is the outer radius minus the border thickness, floored at zero:
			// radius 10 with thickness 3 gives 7, and radius 4 with thickness 6 gives 0.
			m_Part_BackgroundRectangle.CornerRadius		= Math.Max(CappedCornerRadius - CappedBorderThickness, 0);

			m_Part_Image								= new ImageView(new Image());
			m_Part_Image.HorizontalAlignment			= ImageHorizontalAlignment;
			m_Part_Image.VerticalAlignment				= ImageVerticalAlignment;
			m_Part_Image.ImageStretch					= GadgetImageStretchHelpers.IsStretch(Stretch);
			m_Part_Image.ShowAlternateText				= false;

			// image size
			{
				// Assigning through the property also sets up the subscription and the image
				// source. The explicit resize is only needed when no resource is found, since a
				// non-null assignment goes through the "ImageResource" change path.
				ImageResource = HmiResourcesManager.Current.GetImageResource(Source);
				if (ImageResource == null)
				{
					UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
				}
			}

			m_Part_TextBlock = new TextBlockView(new TextBlock());
			m_Part_TextBlock.FontSize					= FontSize;
			m_Part_TextBlock.FontFamily					= HmiGraphicTemplateManager.Current.GetFontFamily(this.FontFamily);
			m_Part_TextBlock.FontWeight					= BoldText ? FontWeights.Bold : FontWeights.Normal;
			m_Part_TextBlock.FontStyle					= ItalicText ? FontStyles.Italic : FontStyles.Normal;
			m_Part_TextBlock.Color						= GetBrush(Foreground);

			m_Part_TextBlock.HorizontalAlignment		= HorizontalAlignment;
			m_Part_TextBlock.VerticalAlignment			= VerticalAlignment;
			// The editor shows a sample of the formatted value rather than a live value.
			m_Part_TextBlock.Text						= ValuePreview;

			// evaluator
			{
				// One format string, built from the label text, a C-style format derived from
				// Format, the unit and the automated-spaces flag, is shared by the evaluator and
				// the action. It is rebuilt the same way when any of those four properties
				// changes.
				String format = HmiTemplateExportHelpers.CombineFormattingString(Text, HmiTemplateExportHelpers.CreateCFormattingString(Format), Unit, AutomatedSpaces);
				m_Part_TextValueEvaluator							= new TextValueEvaluator();
				m_Part_TextValueEvaluator.StringFormat				= format;

				// The evaluator belongs to the text block, so it is carried only where the text
				// block itself is.
				m_Part_TextBlock.WrappedItem.Evaluators.Add(m_Part_TextValueEvaluator);

				// action
				{
					m_Part_SetValueAction							= new TpgRealSetValueAction();
					m_Part_SetValueAction.Title						= Name;
					m_Part_SetValueAction.StringFormat				= format;
				}
			}

			// The limits and step pass through TrimToFloat after the null defaults are applied.
			m_Part_SetValueAction.Min	= TrimToFloat(Min ?? 0.0d);
			m_Part_SetValueAction.Max	= TrimToFloat(Max ?? 100.0d);
			m_Part_SetValueAction.Step	= TrimToFloat(Step ?? 1.0d);

			// The panel is the root element and takes the full gadget size and position.
			m_Part_LayoutPanel							= new LayoutPanelView(new LayoutPanel());
			m_Part_LayoutPanel.Width					= Width;
			m_Part_LayoutPanel.Height					= Height;
			// important for border blending
			m_Part_LayoutPanel.HorizontalAlignment		= HorizontalAlignment.Stretch;

			// The border, background and image are always children; the text block is added only
			// while ValueVisible is true, and the ValueVisible handler adds or removes it later.
			m_Part_LayoutPanel.AddChild(m_Part_BorderRectangle);
			m_Part_LayoutPanel.AddChild(m_Part_BackgroundRectangle);
			m_Part_LayoutPanel.AddChild(m_Part_Image);
			m_Part_LayoutPanel.MetadataName				= Name;
			m_Part_LayoutPanel.MetadataTooltip			= Tooltip;

			if (ValueVisible)
			{
				m_Part_LayoutPanel.AddChild(m_Part_TextBlock);
			}

			m_Part_LayoutPanel.Top						= Top;
			m_Part_LayoutPanel.Left						= Left;

			// The set-value action is attached to the panel itself.
			m_Part_LayoutPanel.WrappedItem.Actions.Add(m_Part_SetValueAction);

			m_Part_LayoutPanel.GadgetName				= "tpgreal";

			// The panel becomes the view before the variable links are built from the current
			// variable property.
			View = m_Part_LayoutPanel;
			UpdateVariables();
		}

		#endregion // InitializeView

		#region Helpers

		/// <summary>
		/// Preview text for the designer. '#' placeholders in Format become '0' (so "#.##" shows as
		/// "0.00"), and "%%" is collapsed to "%" so a literal percent sign appears once.
		/// </summary>
		private String ValuePreview
		{
			get
			{
				String result = HmiTemplateExportHelpers.CombineFormattingString(Text, (Format ?? String.Empty).Replace('#', '0'), Unit, AutomatedSpaces);
				result = result.Replace("%%", "%");
				return result;
			}
		}

		#endregion // Helpers

		#region Import

		/// <summary>
		/// Every reference is first reset to null, so a link that no longer exists or is no longer
		/// correct leaves nothing stale behind. Each array then contributes its first entry whose
		/// offset data is present and correct, or null if none qualifies.
		/// </summary>
		public override HmiElement GetHmiData()
		{
			m_Part_TextValueEvaluator.VariableReference = null;
			if (m_OutVariable != null)
			{
				foreach (var tpgOutLink in m_OutVariable)
				{
					if (tpgOutLink.OffsetData != null && tpgOutLink.OffsetData.IsCorrect)
					{
						m_Part_TextValueEvaluator.VariableReference = tpgOutLink.Uri;
						break;
					}
				}
			}

			m_Part_SetValueAction.SchedulesVarRef = null;
			if (m_TpgValueVariable != null)
			{
				foreach (var tpgValueLink in m_TpgValueVariable)
				{
					if (tpgValueLink.OffsetData != null && tpgValueLink.OffsetData.IsCorrect)
					{
						m_Part_SetValueAction.SchedulesVarRef = tpgValueLink.Uri;
						break;
					}
				}
			}

			// The exceptions link is a single variable, so it is used only if present with correct
			// offset data.
			if (m_ExceptionsVariable != null && m_ExceptionsVariable.OffsetData != null && m_ExceptionsVariable.OffsetData.IsCorrect)
			{
				m_Part_SetValueAction.ExceptionsVarRef		= m_ExceptionsVariable.Uri;
			}
			else
			{
				m_Part_SetValueAction.ExceptionsVarRef		= null;
			}

			m_Part_SetValueAction.DefaultVarRef = null;
			if (m_DefaultValueVariable != null)
			{
				foreach (var tpgDefaultValueLink in m_DefaultValueVariable)
				{
					if (tpgDefaultValueLink.OffsetData != null && tpgDefaultValueLink.OffsetData.IsCorrect)
					{
						m_Part_SetValueAction.DefaultVarRef = tpgDefaultValueLink.Uri;
						break;
					}
				}
			}

			// The returned item is the panel's wrapped item, which carries the action and, through
			// the text block, the evaluator.
			return m_Part_LayoutPanel.WrappedItem;
		}

		#endregion // Import

		#region PropertyChanged

		/// <summary>
		/// Each test compares against a different property name, and base handling runs first.
		/// </summary>
		protected override void OnWrappedItemPropertyChanged(String propertyName)
		{
			base.OnWrappedItemPropertyChanged(propertyName);

			// A rename updates both the panel metadata and the action's title.
			if (propertyName.Equals(ItemProperties.NameProperty.Name))
			{
				m_Part_LayoutPanel.MetadataName			= this.Name;
				m_Part_SetValueAction.Title				= this.Name;
			}
			if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
			{
				m_Part_LayoutPanel.MetadataTooltip			= this.Tooltip;
			}

			if (propertyName.Equals(GadgetProperties.BackgroundProperty.Name))
			{
				m_Part_BackgroundRectangle.Fill			= GetBrush(Background);
			}
			if (propertyName.Equals(GadgetProperties.BorderColorProperty.Name))
			{
				m_Part_BorderRectangle.Fill				= GetBrush(BorderColor);
			}

			// Border thickness changes the content size, so the background rectangle, its inner
			// radius and the image size are all recomputed.
			if (propertyName.Equals(GadgetProperties.BorderThicknessProperty.Name))
			{
				m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
				m_Part_BackgroundRectangle.Width		= ContentWidth;
				m_Part_BackgroundRectangle.Height		= ContentHeight;
				UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
			}
			if (propertyName.Equals(GadgetProperties.CornerRadiusProperty.Name))
			{
				m_Part_BorderRectangle.CornerRadius		= CappedCornerRadius;
				m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
			}

			// The chained assignment gives the border rectangle and the panel the same width. The
			// content area, image size and both corner radii are then reapplied from the new size.
			if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
			{
				m_Part_BorderRectangle.Width			= m_Part_LayoutPanel.Width = Width;
				m_Part_BackgroundRectangle.Width		= ContentWidth;
				m_Part_BackgroundRectangle.Height		= ContentHeight;
				UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
				m_Part_BorderRectangle.CornerRadius		= CappedCornerRadius;
				m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
			}
			// Same as the width case, applied to height.
			if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
			{
				m_Part_BorderRectangle.Height			= m_Part_LayoutPanel.Height = Height;
				m_Part_BackgroundRectangle.Width		= ContentWidth;
				m_Part_BackgroundRectangle.Height		= ContentHeight;
				UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
				m_Part_BorderRectangle.CornerRadius		= CappedCornerRadius;
				m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
			}

			if (propertyName.Equals(GadgetProperties.TopProperty.Name))
			{
				m_Part_LayoutPanel.Top					= Top;
			}
			if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
			{
				m_Part_LayoutPanel.Left					= Left;
			}

			if (propertyName.Equals(GadgetProperties.VerticalAlignmentProperty.Name))
			{
				m_Part_TextBlock.VerticalAlignment		= VerticalAlignment;
			}
			if (propertyName.Equals(GadgetProperties.HorizontalAlignmentProperty.Name))
			{
				m_Part_TextBlock.HorizontalAlignment	= HorizontalAlignment;
			}
			if (propertyName.Equals(GadgetProperties.ImageVerticalAlignmentProperty.Name))
			{
				m_Part_Image.VerticalAlignment			= ImageVerticalAlignment;
			}
			if (propertyName.Equals(GadgetProperties.ImageHorizontalAlignmentProperty.Name))
			{
				m_Part_Image.HorizontalAlignment		= ImageHorizontalAlignment;
			}

			if (propertyName.Equals(GadgetProperties.FontSizeProperty.Name))
			{
				m_Part_TextBlock.FontSize				= FontSize;
			}

			if (propertyName.Equals(GadgetProperties.FontFamilyProperty.Name))
			{
				m_Part_TextBlock.FontFamily				= HmiGraphicTemplateManager.Current.GetFontFamily(this.FontFamily);
			}

			if (propertyName.Equals(GadgetProperties.BoldTextProperty.Name))
			{
				m_Part_TextBlock.FontWeight				= BoldText ? FontWeights.Bold : FontWeights.Normal;
			}
			if (propertyName.Equals(GadgetProperties.ItalicTextProperty.Name))
			{
				m_Part_TextBlock.FontStyle				= ItalicText ? FontStyles.Italic : FontStyles.Normal;
			}

			if (propertyName.Equals(GadgetProperties.ForegroundProperty.Name))
			{
				m_Part_TextBlock.Color					= GetBrush(Foreground);
			}

			// Reassigning through the ImageResource setter moves the subscription to the new
			// resource and clears the image when none is found.
			if (propertyName.Equals(GadgetProperties.SourceProperty.Name))
			{
				ImageResource = HmiResourcesManager.Current.GetImageResource(Source);
			}

			// The Contains checks keep the text block from being added twice or removed when it is
			// absent.
			if (propertyName.Equals(GadgetProperties.ValueVisibleProperty.Name))
			{
				if (ValueVisible && !m_Part_LayoutPanel.Children.Contains(m_Part_TextBlock))
				{
					m_Part_LayoutPanel.AddChild(m_Part_TextBlock);
				}
				if (!ValueVisible && m_Part_LayoutPanel.Children.Contains(m_Part_TextBlock))
				{
					m_Part_LayoutPanel.RemoveChild(m_Part_TextBlock);
				}
			}

			// These four properties feed both the preview text and the shared format string, so
			// both the evaluator and the action receive the rebuilt format.
			if (propertyName.Equals(GadgetProperties.FormatProperty.Name) || propertyName.Equals(GadgetProperties.UnitProperty.Name) || propertyName.Equals(GadgetProperties.TextProperty.Name) || propertyName.Equals(GadgetProperties.AutomatedSpacesProperty.Name))
			{
				m_Part_TextBlock.Text = ValuePreview;

				{
					String format = HmiTemplateExportHelpers.CombineFormattingString(Text, HmiTemplateExportHelpers.CreateCFormattingString(Format), Unit, AutomatedSpaces);
					m_Part_TextValueEvaluator.StringFormat			= format;
					m_Part_SetValueAction.StringFormat				= format;
				}
			}

			// Stretch changes both the stretch flag and the computed image size.
			if (propertyName.Equals(GadgetProperties.StretchProperty.Name))
			{
				m_Part_Image.ImageStretch				= GadgetImageStretchHelpers.IsStretch(Stretch);
				UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
			}

			// Each limit is updated on its own, with the same null defaults as in InitializeView.
			if (propertyName.Equals(GadgetProperties.MinValueProperty.Name))
			{
				m_Part_SetValueAction.Min = TrimToFloat(Min ?? 0.0d);
			}
			if (propertyName.Equals(GadgetProperties.MaxValueProperty.Name))
			{
				m_Part_SetValueAction.Max = TrimToFloat(Max ?? 100.0d);
			}
			if (propertyName.Equals(GadgetProperties.StepValueProperty.Name))
			{
				m_Part_SetValueAction.Step = TrimToFloat(Step ?? 1.0d);
			}

			// A new variable link means every derived link must be rebuilt.
			if (propertyName.Equals(GadgetProperties.VariableProperty.Name))
			{
				UpdateVariables();
			}
		}

		/// <summary>
		/// Handles changes to the view's own properties, as opposed to those of the wrapped item.
		/// </summary>
		protected override void OnPropertyChanged(String propertyName)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName.Equals("ImageResource"))
			{
				UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
			}
		}

		#endregion // PropertyChanged

		#region Variables

		/// <summary>
		/// All five fields are cleared first, so a removed link leaves them all null. The main link
		/// is created with false and the derived links with true. Each derived link is named with a
		/// prefix plus its path preview, for example "out_" followed by the output path.
		/// </summary>
		protected virtual void UpdateVariables()
		{
			m_TpgValueVariable = null;
			m_OutVariable = null;
			m_ExceptionsVariable = null;
			m_DefaultValueVariable = null;
			m_TpgVariable = null;

			var link = GadgetProperties.VariableProperty.Get(WrappedItem);

			if (link != null)
			{
				m_TpgVariable = new LinkedVariable(GadgetProperties.VariableProperty, link, false);
				m_TpgValueVariable = HmiExportConstants.CreateTpgValueVariableLinks(link).Select(l => new LinkedVariable(GadgetProperties.TpgValueLinkProperty, String.Format("tpgValue_{0}", l.PathPreview), l, true)).ToArray();
				HmiLinkBase tpgExceptionsPath = HmiExportConstants.CreateTpgExceptionsVariablePath(link);
				// The exceptions path may be null, in which case no exceptions variable is
				// created.
				if (tpgExceptionsPath != null) { m_ExceptionsVariable = new LinkedVariable(GadgetProperties.TpgExceptionsLinkProperty, String.Format("exceptions_{0}", tpgExceptionsPath.PathPreview), tpgExceptionsPath, true); }
				m_OutVariable = HmiExportConstants.CreateTpgOutVariableLinks(link).Select(l => new LinkedVariable(GadgetProperties.TpgOutputLinkProperty, String.Format("out_{0}", l.PathPreview), l, true)).ToArray();
				m_DefaultValueVariable = HmiExportConstants.CreateTpgDefaultValueVariableLinks(link).Select(l => new LinkedVariable(GadgetProperties.TpgDefaultValueLinkProperty, String.Format("defaultValue_{0}", l.PathPreview), l, true)).ToArray();
			}
		}

		#endregion // Variables

		#region IRelatedFiles

		/// <summary>
		/// Yields a single entry for the image Source property.
		/// </summary>
		public virtual IEnumerable<RelatedFileInfo> RelatedFiles
		{
			get
			{
				yield return RelatedFileInfo.Create(Source, GadgetProperties.SourceProperty);
			}
		}

		#endregion // IRelatedFiles

		#region ILinkedVariables

		/// <summary>
		/// Yields in a fixed order: main link, value links, exceptions link, output links, then
		/// default-value links, skipping any that are null.
		/// </summary>
		public IEnumerable<LinkedVariable> LinkedVariables
		{
			get
			{
				if (m_TpgVariable != null) { yield return m_TpgVariable; }
				if (m_TpgValueVariable != null)
				{
					foreach (LinkedVariable tpgValueVariable in m_TpgValueVariable)
					{
						yield return tpgValueVariable;
					}
				}
				if (m_ExceptionsVariable != null) { yield return m_ExceptionsVariable; }
				if (m_OutVariable != null)
				{
					foreach (LinkedVariable tpgOutVariable in m_OutVariable)
					{
						yield return tpgOutVariable;
					}
				}
				if (m_DefaultValueVariable != null)
				{
					foreach (LinkedVariable defaultValueVariable in m_DefaultValueVariable)
					{
						yield return defaultValueVariable;
					}
				}
			}
		}

		#endregion // ILinkedVariables

		#region OnDisposing

		/// <summary>
		/// The image resource handler is disposed before base disposal so it can no longer write to
		/// the image part.
		/// </summary>
		protected override void OnDisposing()
		{
			if (m_ImageResourceSubscription != null) { m_ImageResourceSubscription.Dispose(); m_ImageResourceSubscription = null; }

			base.OnDisposing();
		}

		#endregion // OnDisposing
	}
}
