/*
 * Builds and maintains the editor view of an HMI slider gadget: a border rectangle and an outer
 * panel, plus an inner panel holding a background, a decrease image, an increase image and a value
 * slider. InitializeView creates these parts from the wrapped gadget's properties, and
 * OnWrappedItemPropertyChanged updates only the parts each changed property affects. The Capped*
 * properties divide the content area between the two buttons and the slider. GetHmiData re-reads
 * the linked variable's type, rebuilds the slider and the button click actions, and returns the
 * outer panel's item. Image resource subscriptions are replaced on each resource change and
 * disposed in OnDisposing.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiData;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Bindable.Linq;
using System.Windows;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.Core.Nt;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
	public class SliderGadgetView : GadgetBaseView, IRelatedFiles, ILinkedVariables
	{
		/// <summary>
		/// The linked value variable, rebuilt from VariableProperty at initialization and on each
		/// change of that property; null when no link is set.
		/// </summary>
		private LinkedVariable m_ValueVariable;
		/// <summary>
		/// The variable type last used to build the slider and the button actions; compared with a
		/// fresh snapshot to decide when the slider must be rebuilt.
		/// </summary>
		private ElementaryType m_CurrentVariableType;
		private RectangleView m_Part_BorderRectangle;
		private RectangleView m_Part_BackgroundRectangle;
		private ValueSliderView m_Part_Slider;
		private LayoutPanelView m_Part_InnerLayoutPanel;
		private LayoutPanelView m_Part_OuterLayoutPanel;
		private ImageView m_Part_IncreaseImage;
		private ImageView m_Part_DecreaseImage;
		/// <summary>
		/// The actions currently attached to the increase and decrease images; kept so each rebuild
		/// can remove the previous action before adding a new one.
		/// </summary>
		private IOnEventVariableAction m_Part_IncrementValueAction;
		private IOnEventVariableAction m_Part_DecrementValueAction;
		private HmiImageResource m_IncrementImageResource;
		private HmiImageResource m_DecrementImageResource;
		/// <summary>
		/// Handles returned by AddPropertyChangedHandler on the image resources; each is disposed
		/// before its resource is replaced and again in OnDisposing.
		/// </summary>
		private IDisposable m_IncrementImageResourceSubscription;
		private IDisposable m_DecrementImageResourceSubscription;

		public double MinValue
		{
			// The getter falls back to 0 when the property is unset; MaxValue and StepValue fall
			// back to 100 and 1 the same way.
			get { return GadgetProperties.MinValueProperty.Get(WrappedItem) ?? 0.0; }
			set { GadgetProperties.MinValueProperty.Set(WrappedItem, value); }
		}

		public double MaxValue
		{
			get { return GadgetProperties.MaxValueProperty.Get(WrappedItem) ?? 100; }
			set { GadgetProperties.MaxValueProperty.Set(WrappedItem, value); }
		}

		public double StepValue
		{
			get { return GadgetProperties.StepValueProperty.Get(WrappedItem) ?? 1; }
			set { GadgetProperties.StepValueProperty.Set(WrappedItem, value); }
		}

		public bool ValueVisible
		{
			get { return GadgetProperties.ValueVisibleProperty.Get(WrappedItem); }
			set { GadgetProperties.ValueVisibleProperty.Set(WrappedItem, value); }
		}

		public bool ShowTicks
		{
			get { return GadgetProperties.ShowTicksProperty.Get(WrappedItem); }
			set { GadgetProperties.ShowTicksProperty.Set(WrappedItem, value); }
		}

		public bool SnapToTicks
		{
			get { return GadgetProperties.SnapToTicksProperty.Get(WrappedItem); }
			set { GadgetProperties.SnapToTicksProperty.Set(WrappedItem, value); }
		}

		public Flow Orientation
		{
			get { return GadgetProperties.FlowProperty.Get(WrappedItem); }
			set { GadgetProperties.FlowProperty.Set(WrappedItem, value); }
		}

		public Color TrackColor
		{
			get { return GadgetProperties.TrackColorProperty.Get(WrappedItem); }
			set { GadgetProperties.TrackColorProperty.Set(WrappedItem, value); }
		}

		public int TrackThickness
		{
			get { return GadgetProperties.TrackThicknessProperty.Get(WrappedItem); }
			set { GadgetProperties.TrackThicknessProperty.Set(WrappedItem, value); }
		}

		public bool AutomatedSpaces
		{
			get { return GadgetProperties.AutomatedSpacesProperty.Get(WrappedItem); }
			set { GadgetProperties.AutomatedSpacesProperty.Set(WrappedItem, value); }
		}

		public ItemReference DecreaseButtonSource
		{
			get { return GadgetProperties.DecreaseButtonSourceProperty.Get(WrappedItem); }
			set { GadgetProperties.DecreaseButtonSourceProperty.Set(WrappedItem, value); }
		}

		public GadgetImageStretch DecreaseButtonStretch
		{
			get { return GadgetProperties.DecreaseButtonStretchProperty.Get(WrappedItem); }
			set { GadgetProperties.DecreaseButtonStretchProperty.Set(WrappedItem, value); }
		}

		public ItemReference IncreaseButtonSource
		{
			get { return GadgetProperties.IncreaseButtonSourceProperty.Get(WrappedItem); }
			set { GadgetProperties.IncreaseButtonSourceProperty.Set(WrappedItem, value); }
		}

		public GadgetImageStretch IncreaseButtonStretch
		{
			get { return GadgetProperties.IncreaseButtonStretchProperty.Get(WrappedItem); }
			set { GadgetProperties.IncreaseButtonStretchProperty.Set(WrappedItem, value); }
		}

		public int ButtonSide
		{
			// Backed by ButtonWidthProperty, but CappedButtonWidth and CappedButtonHeight use it
			// as the button length along the flow axis.
			get { return GadgetProperties.ButtonWidthProperty.Get(WrappedItem); }
			set { GadgetProperties.ButtonWidthProperty.Set(WrappedItem, value); }
		}

		protected ElementaryType VariableTypeSnapshot
		{
			// Recomputed from the current link on every read, so two reads can differ after the
			// variable changes; m_CurrentVariableType holds the value last acted on.
			get { return GetElementaryTypeForLink(this, GadgetProperties.VariableProperty, null); }
		}

		public HmiImageResource IncrementImageResource
		{
			get { return m_IncrementImageResource; }
			set
			{
				// The old subscription is dropped first so a replaced resource no longer updates
				// this view's image.
				if (m_IncrementImageResourceSubscription != null)
				{
					m_IncrementImageResourceSubscription.Dispose();
					m_IncrementImageResourceSubscription = null;
				}
				DoPropertyChange(ref m_IncrementImageResource, nameof(IncrementImageResource), value);
				if (m_IncrementImageResource != null)
				{
					// Reloads the image and its size whenever the resource's Image changes; the
					// size uses the resource passed to this setter, captured as value.
					m_IncrementImageResourceSubscription = m_IncrementImageResource.AddPropertyChangedHandler(obj =>
					{
						m_Part_IncreaseImage.Source = m_IncrementImageResource.Source;
						UpdateImageSize(m_Part_IncreaseImage, CappedButtonWidth, CappedButtonHeight, value, IncreaseButtonStretch, ImageRotation.Degrees0);
					}, nameof(HmiImageResource.Image));
					// Sets the source right away as well, since the handler only runs on later
					// changes.
					m_Part_IncreaseImage.Source = m_IncrementImageResource.Source;
				}
				else
				{
					m_Part_IncreaseImage.Source = null;
				}
			}
		}

		public HmiImageResource DecrementImageResource
		{
			get { return m_DecrementImageResource; }
			set
			{
				if (m_DecrementImageResourceSubscription != null)
				{
					m_DecrementImageResourceSubscription.Dispose();
					m_DecrementImageResourceSubscription = null;
				}
				DoPropertyChange(ref m_DecrementImageResource, nameof(DecrementImageResource), value);
				if (m_DecrementImageResource != null)
				{
					// Mirrors the increment setter: reloads the decrease image source and size
					// when the resource's Image changes.
					m_DecrementImageResourceSubscription = m_DecrementImageResource.AddPropertyChangedHandler(obj =>
					{
						m_Part_DecreaseImage.Source = m_DecrementImageResource.Source;
						UpdateImageSize(m_Part_DecreaseImage, CappedButtonWidth, CappedButtonHeight, value, DecreaseButtonStretch, ImageRotation.Degrees0);
					}, nameof(HmiImageResource.Image));
					m_Part_DecreaseImage.Source = m_DecrementImageResource.Source;
				}
				else
				{
					m_Part_DecreaseImage.Source = null;
				}
			}
		}

		private int CappedButtonWidth
		{
			get
			{
				// For LeftToRight and RightToLeft flows the buttons sit side by side, so each
				// takes at most half the width; for example ContentWidth 200 and ButtonSide 30
				// gives min(100, 30) = 30. In the other flows a button spans the full width.
				if (IsVertical)
					return Math.Min(ContentWidth / 2, ButtonSide);
				return ContentWidth;
			}
		}

		private int CappedButtonHeight
		{
			get
			{
				// For TopToBottom and BottomToTop flows each button takes at most half the height,
				// capped by ButtonSide; otherwise it spans the full height.
				if (!IsVertical)
					return Math.Min(ContentHeight / 2, ButtonSide);
				return ContentHeight;
			}
		}

		private int CappedSliderWidth
		{
			get
			{
				// The slider gets what the two buttons leave: with ContentWidth 200 and button
				// width 30 it is 200 - 60 = 140. Math.Max keeps it at 0 if the buttons fill the
				// width.
				if (IsVertical)
					return Math.Max(0, ContentWidth - CappedButtonWidth * 2);
				return ContentWidth;
			}
		}

		private int CappedSliderHeight
		{
			get
			{
				// Same split along the height for the top/bottom flows: ContentHeight 120 with
				// buttons of 30 leaves 60 for the slider.
				if (!IsVertical)
					return Math.Max(0, ContentHeight - CappedButtonHeight * 2);
				return ContentHeight;
			}
		}

		private bool IsVertical
		{
			// True only for the LeftToRight and RightToLeft flows; every Capped* property branches
			// on this.
			get { return Orientation == Flow.LeftToRight || Orientation == Flow.RightToLeft; }
		}

		public SliderGadgetView(GadgetBase wrappedItem, object parent) : base(wrappedItem, parent)
		{
			InitializeView();
		}

		protected override void InitializeView()
		{
			base.InitializeView();
			// The snapshot is taken before UpdateSlider so it can fall back to it when a later
			// snapshot returns null.
			m_CurrentVariableType = VariableTypeSnapshot;
			// border
			m_Part_BorderRectangle = new RectangleView(new Rectangle());
			m_Part_BorderRectangle.Fill = GetBrush(BorderColor);
			m_Part_BorderRectangle.HorizontalAlignment = HorizontalAlignment.Stretch;
			m_Part_BorderRectangle.VerticalAlignment = VerticalAlignment.Stretch;
			m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;
			// background
			m_Part_BackgroundRectangle = new RectangleView(new Rectangle());
			m_Part_BackgroundRectangle.Fill = GetBrush(Background);
			m_Part_BackgroundRectangle.HorizontalAlignment = HorizontalAlignment.Stretch;
			m_Part_BackgroundRectangle.VerticalAlignment = VerticalAlignment.Stretch;
			// The inner corner is shrunk by the border thickness so it follows the outer curve:
			// radius 8 with border 3 gives 5, and a border of 10 clamps to 0.
			m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
			// slider
			UpdateSlider();
			// decrement button
			m_Part_DecreaseImage = new ImageView(new Image());
			m_Part_DecreaseImage.ImageStretch = DecreaseButtonStretch.IsStretch();
			m_Part_DecreaseImage.VerticalAlignment = VerticalAlignment.Center;
			m_Part_DecreaseImage.HorizontalAlignment = HorizontalAlignment.Left;
			DecrementImageResource = HmiResourcesManager.Current.GetImageResource(DecreaseButtonSource);
			// With no image resource, the setter above did not size the image, so it gets
			// ButtonSide by ContentHeight here. UpdateButtonSizes below resizes it again from the
			// capped values.
			if (DecrementImageResource == null)
				UpdateImageSize(m_Part_DecreaseImage, ButtonSide, ContentHeight, DecrementImageResource, DecreaseButtonStretch, ImageRotation.Degrees0);
			// increment button
			m_Part_IncreaseImage = new ImageView(new Image());
			m_Part_IncreaseImage.ImageStretch = IncreaseButtonStretch.IsStretch();
			m_Part_IncreaseImage.VerticalAlignment = VerticalAlignment.Center;
			m_Part_IncreaseImage.HorizontalAlignment = HorizontalAlignment.Right;
			IncrementImageResource = HmiResourcesManager.Current.GetImageResource(IncreaseButtonSource);
			if (IncrementImageResource == null)
				UpdateImageSize(m_Part_IncreaseImage, ButtonSide, ContentHeight, IncrementImageResource, IncreaseButtonStretch, ImageRotation.Degrees0);
			// buttons
			UpdateButtonFlow();
			UpdateButtonSizes();
			// inner layout panel
			m_Part_InnerLayoutPanel = new LayoutPanelView(new LayoutPanel());
			m_Part_InnerLayoutPanel.Width = ContentWidth;
			m_Part_InnerLayoutPanel.Height = ContentHeight;
			m_Part_InnerLayoutPanel.HorizontalAlignment = HorizontalAlignment.Center;
			m_Part_InnerLayoutPanel.VerticalAlignment = VerticalAlignment.Center;
			// Children are added background first and slider last.
			m_Part_InnerLayoutPanel.AddChild(m_Part_BackgroundRectangle);
			m_Part_InnerLayoutPanel.AddChild(m_Part_DecreaseImage);
			m_Part_InnerLayoutPanel.AddChild(m_Part_IncreaseImage);
			m_Part_InnerLayoutPanel.AddChild(m_Part_Slider);
			// outer layout panel
			m_Part_OuterLayoutPanel = new LayoutPanelView(new LayoutPanel());
			m_Part_OuterLayoutPanel.Top = Top;
			m_Part_OuterLayoutPanel.Left = Left;
			m_Part_OuterLayoutPanel.Height = Height;
			m_Part_OuterLayoutPanel.Width = Width;
			m_Part_OuterLayoutPanel.AddChild(m_Part_BorderRectangle);
			m_Part_OuterLayoutPanel.AddChild(m_Part_InnerLayoutPanel);
			// Tags the outer panel with the gadget kind, name and tooltip; the name and tooltip
			// are kept current in OnWrappedItemPropertyChanged.
			m_Part_OuterLayoutPanel.GadgetName = "slider";
			m_Part_OuterLayoutPanel.MetadataName = Name;
			m_Part_OuterLayoutPanel.MetadataTooltip = Tooltip;
			View = m_Part_OuterLayoutPanel;
			// variable
			HmiLinkBase link = GadgetProperties.VariableProperty.Get(WrappedItem);
			if (link != null)
			{
				// The link is wrapped only when present; with no link, LinkedVariables yields
				// nothing and the slider and actions get a null variable reference.
				m_ValueVariable = new LinkedVariable(GadgetProperties.VariableProperty, link, true);
			}
			else
			{
				m_ValueVariable = null;
			}
		}

		/// <summary>
		/// Places decrease at the start and increase at the end of the flow. For example, bottom-to-top
		/// puts increase at the top.
		/// </summary>
		private void UpdateButtonFlow()
		{
			switch (Orientation)
			{
				case Flow.BottomToTop:
					{
						// BottomToTop puts decrease at the bottom and increase at the top, both
						// centered horizontally. TopToBottom is the reverse.
						m_Part_DecreaseImage.VerticalAlignment = VerticalAlignment.Bottom;
						m_Part_DecreaseImage.HorizontalAlignment = HorizontalAlignment.Center;
						m_Part_IncreaseImage.VerticalAlignment = VerticalAlignment.Top;
						m_Part_IncreaseImage.HorizontalAlignment = HorizontalAlignment.Center;
						break;
					}
				case Flow.TopToBottom:
					{
						m_Part_DecreaseImage.VerticalAlignment = VerticalAlignment.Top;
						m_Part_DecreaseImage.HorizontalAlignment = HorizontalAlignment.Center;
						m_Part_IncreaseImage.VerticalAlignment = VerticalAlignment.Bottom;
						m_Part_IncreaseImage.HorizontalAlignment = HorizontalAlignment.Center;
						break;
					}
				case Flow.LeftToRight:
					{
						m_Part_DecreaseImage.VerticalAlignment = VerticalAlignment.Center;
						m_Part_DecreaseImage.HorizontalAlignment = HorizontalAlignment.Left;
						m_Part_IncreaseImage.VerticalAlignment = VerticalAlignment.Center;
						m_Part_IncreaseImage.HorizontalAlignment = HorizontalAlignment.Right;
						break;
					}
				case Flow.RightToLeft:
					{
						// RightToLeft mirrors LeftToRight, putting decrease on the right and
						// increase on the left. A Flow value outside the four cases leaves the
						// alignments unchanged.
						m_Part_DecreaseImage.VerticalAlignment = VerticalAlignment.Center;
						m_Part_DecreaseImage.HorizontalAlignment = HorizontalAlignment.Right;
						m_Part_IncreaseImage.VerticalAlignment = VerticalAlignment.Center;
						m_Part_IncreaseImage.HorizontalAlignment = HorizontalAlignment.Left;
						break;
					}
			}
		}

		private void UpdateButtonSizes(bool export = false)
		{
			int height = CappedButtonHeight;
			int width = CappedButtonWidth;
			// If the split leaves no room (for example ContentWidth 1 with a side-by-side flow
			// gives 1 / 2 = 0), both images collapse to zero size instead of being sized. With
			// export set, they are also removed from the inner panel; the calls in this class all
			// pass the default false.
			if (width <= 0 || height <= 0)
			{
				m_Part_IncreaseImage.Width = 0;
				m_Part_DecreaseImage.Width = 0;
				m_Part_IncreaseImage.Height = 0;
				m_Part_DecreaseImage.Height = 0;
				if (export)
				{
					m_Part_InnerLayoutPanel.RemoveChild(m_Part_IncreaseImage);
					m_Part_InnerLayoutPanel.RemoveChild(m_Part_DecreaseImage);
				}
				return;
			}
			UpdateImageSize(m_Part_IncreaseImage, width, height, IncrementImageResource, IncreaseButtonStretch, ImageRotation.Degrees0);
			UpdateImageSize(m_Part_DecreaseImage, width, height, DecrementImageResource, DecreaseButtonStretch, ImageRotation.Degrees0);
		}

		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			// Each branch below tests one property name and updates only the affected parts. The
			// checks are independent ifs, so every matching branch runs.
			base.OnWrappedItemPropertyChanged(propertyName);
			// outer
			if (propertyName.Equals(ItemProperties.NameProperty.Name))
			{
				m_Part_OuterLayoutPanel.MetadataName = Name;
			}
			if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
			{
				m_Part_OuterLayoutPanel.MetadataTooltip = Tooltip;
			}
			// inner
			if (propertyName.Equals(GadgetProperties.BackgroundProperty.Name))
			{
				m_Part_BackgroundRectangle.Fill = GetBrush(Background);
			}
			if (propertyName.Equals(GadgetProperties.BorderColorProperty.Name))
			{
				m_Part_BorderRectangle.Fill = GetBrush(BorderColor);
			}
			if (propertyName.Equals(GadgetProperties.BorderThicknessProperty.Name))
			{
				// Border thickness changes the content area, so the inner panel, the background
				// corner and the button sizes are recomputed.
				m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
				m_Part_InnerLayoutPanel.Width = ContentWidth;
				m_Part_InnerLayoutPanel.Height = ContentHeight;
				UpdateButtonSizes();
			}
			if (propertyName.Equals(GadgetProperties.CornerRadiusProperty.Name))
			{
				m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;
				m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
			}
			if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
			{
				m_Part_OuterLayoutPanel.Left = Left;
			}
			if (propertyName.Equals(GadgetProperties.TopProperty.Name))
			{
				m_Part_OuterLayoutPanel.Top = Top;
			}
			if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
			{
				// A size change resizes the outer panel and then recomputes the inner panel,
				// slider and buttons from the new content area. The Height branch below does the
				// same and also refreshes the border's corner radius.
				m_Part_OuterLayoutPanel.Width = Width;
				m_Part_InnerLayoutPanel.Width = ContentWidth;
				m_Part_InnerLayoutPanel.Height = ContentHeight;
				m_Part_Slider.Width = CappedSliderWidth;
				m_Part_Slider.Height = CappedSliderHeight;
				UpdateButtonSizes();
				m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
			}
			if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
			{
				m_Part_OuterLayoutPanel.Height = Height;
				m_Part_InnerLayoutPanel.Width = ContentWidth;
				m_Part_InnerLayoutPanel.Height = ContentHeight;
				m_Part_Slider.Width = CappedSliderWidth;
				m_Part_Slider.Height = CappedSliderHeight;
				UpdateButtonSizes();
				m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;
				m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
			}
			if (propertyName.Equals(GadgetProperties.ButtonWidthProperty.Name))
			{
				// ButtonSide changes how much space the buttons take, so the slider gets the
				// remainder again.
				m_Part_Slider.Width = CappedSliderWidth;
				m_Part_Slider.Height = CappedSliderHeight;
				UpdateButtonSizes();
			}
			// value
			if (propertyName.Equals(GadgetProperties.VariableProperty.Name))
			{
				HmiLinkBase link = GadgetProperties.VariableProperty.Get(WrappedItem);
				// The variable wrapper is rebuilt on every link change, but the slider is rebuilt
				// only when the variable's type differs from the last one used.
				m_ValueVariable = link != null ? new LinkedVariable(GadgetProperties.VariableProperty, link, true) : null;
				ElementaryType currentVariableType = VariableTypeSnapshot;
				if (currentVariableType != m_CurrentVariableType)
				{
					m_CurrentVariableType = currentVariableType;
					UpdateSlider();
				}
			}
			// slider
			if (propertyName.Equals(GadgetProperties.ValueVisibleProperty.Name))
			{
				m_Part_Slider.ValueVisible = ValueVisible;
			}
			if (propertyName.Equals(GadgetProperties.FlowProperty.Name))
			{
				// A flow change sets the slider's direction, recomputes both slider and button
				// sizes for the new axis, then realigns the buttons to the new ends.
				m_Part_Slider.SetFlow(Orientation);
				m_Part_Slider.Width = CappedSliderWidth;
				m_Part_Slider.Height = CappedSliderHeight;
				UpdateButtonSizes();
				UpdateButtonFlow();
			}
			if (propertyName.Equals(GadgetProperties.TrackThicknessProperty.Name))
			{
				m_Part_Slider.TrackThickness = TrackThickness;
			}
			if (propertyName.Equals(GadgetProperties.TrackColorProperty.Name))
			{
				m_Part_Slider.TrackColor = GetBrush(TrackColor);
			}
			if (propertyName.Equals(GadgetProperties.FormatProperty.Name) || propertyName.Equals(GadgetProperties.UnitProperty.Name) || propertyName.Equals(GadgetProperties.AutomatedSpacesProperty.Name))
			{
				// Built with the same expression as in UpdateSlider, so the slider's text format
				// matches on both paths.
				m_Part_Slider.StringFormat = HmiTemplateExportHelpers.CombineFormattingString(string.Empty, HmiTemplateExportHelpers.CreateCFormattingString(Format), Unit, AutomatedSpaces);
			}
			if (propertyName.Equals(GadgetProperties.MinValueProperty.Name) || propertyName.Equals(GadgetProperties.MaxValueProperty.Name) || propertyName.Equals(GadgetProperties.StepValueProperty.Name))
			{
				// Range and step go into the slider data, so a change to any of them rebuilds the
				// slider.
				UpdateSlider();
			}
			// increment
			if (propertyName.Equals(GadgetProperties.IncreaseButtonSourceProperty.Name))
			{
				// Assigning through the setter replaces the old resource subscription and updates
				// the image source.
				IncrementImageResource = HmiResourcesManager.Current.GetImageResource(IncreaseButtonSource);
			}
			// decrement
			if (propertyName.Equals(GadgetProperties.DecreaseButtonSourceProperty.Name))
			{
				DecrementImageResource = HmiResourcesManager.Current.GetImageResource(DecreaseButtonSource);
			}
			// button stretch
			if (propertyName.Equals(GadgetProperties.IncreaseButtonStretchProperty.Name))
			{
				// A stretch change updates the image's stretch flag and resizes the image within
				// the current capped button area.
				m_Part_IncreaseImage.ImageStretch = IncreaseButtonStretch.IsStretch();
				UpdateImageSize(m_Part_IncreaseImage, CappedButtonWidth, CappedButtonHeight, IncrementImageResource, IncreaseButtonStretch, ImageRotation.Degrees0);
			}
			if (propertyName.Equals(GadgetProperties.DecreaseButtonStretchProperty.Name))
			{
				m_Part_DecreaseImage.ImageStretch = DecreaseButtonStretch.IsStretch();
				UpdateImageSize(m_Part_DecreaseImage, CappedButtonWidth, CappedButtonHeight, DecrementImageResource, DecreaseButtonStretch, ImageRotation.Degrees0);
			}
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			// When change notices for the image resource properties come through here, the
			// matching image is resized to the capped button area.
			if (propertyName.Equals(nameof(IncrementImageResource)))
				UpdateImageSize(m_Part_IncreaseImage, CappedButtonWidth, CappedButtonHeight, IncrementImageResource, IncreaseButtonStretch, ImageRotation.Degrees0);
			if (propertyName.Equals(nameof(DecrementImageResource)))
				UpdateImageSize(m_Part_DecreaseImage, CappedButtonWidth, CappedButtonHeight, DecrementImageResource, DecreaseButtonStretch, ImageRotation.Degrees0);
		}

		private void UpdateSlider()
		{
			// Uses the fresh variable type, or the last known one when the snapshot is null;
			// ElementaryType.Int is passed as the default type. The slider data is rebuilt from
			// the gadget's current properties on each call.
			ValueSliderBase sliderData = CreateValueSliderOrDefault(VariableTypeSnapshot ?? m_CurrentVariableType, MinValue, MaxValue, StepValue, ElementaryType.Int);
			sliderData.ShowTicks = ShowTicks;
			sliderData.SnapToTicks = SnapToTicks;
			sliderData.TrackThickness = TrackThickness;
			sliderData.ValueVisible = ValueVisible;
			sliderData.StringFormat = HmiTemplateExportHelpers.CombineFormattingString(string.Empty, HmiTemplateExportHelpers.CreateCFormattingString(Format), Unit, AutomatedSpaces);
			sliderData.Orientation = Orientation;
			// The first call creates the view. Later calls remove it from the inner panel, swap
			// its data and add it back, which leaves it as the last child of the panel.
			if (m_Part_Slider == null)
			{
				m_Part_Slider = new ValueSliderView(sliderData);
			}
			else
			{
				m_Part_InnerLayoutPanel.RemoveChild(m_Part_Slider);
				m_Part_Slider.SetWrappedSlider(sliderData);
				m_Part_InnerLayoutPanel.AddChild(m_Part_Slider);
			}
			m_Part_Slider.HorizontalAlignment = HorizontalAlignment.Center;
			m_Part_Slider.VerticalAlignment = VerticalAlignment.Center;
			m_Part_Slider.Width = CappedSliderWidth;
			m_Part_Slider.Height = CappedSliderHeight;
			m_Part_Slider.TrackColor = GetBrush(TrackColor);
			// Null when no variable is linked.
			m_Part_Slider.VariableReference = m_ValueVariable?.Uri;
		}

		private void UpdateIncrementValueAction()
		{
			// Any earlier action is removed first, so repeated calls through GetHmiData never
			// stack duplicate actions on the image.
			if (m_Part_IncrementValueAction != null)
			{
				m_Part_IncreaseImage.WrappedItem.Actions.Remove(m_Part_IncrementValueAction);
				m_Part_IncrementValueAction = null;
			}
			if (m_CurrentVariableType.IsBoolVariableType())
			{
				// For a boolean variable the increase button sets true, and only when MaxValue is
				// non-zero and StepValue is 1. For example, Min 0, Max 1, Step 1 gives a set-true
				// action, while Max 0 gives no increase action.
				if (MaxValue != 0 && StepValue == 1)
				{
					m_Part_IncrementValueAction = CreateBoolSetValueAction(true);
				}
			}
			else
			{
				// For other types the helper builds an increment bounded by MaxValue; it may
				// return null, which leaves the button without an action.
				m_Part_IncrementValueAction = CreateIncrementNumericalValueActionOrDefault(m_CurrentVariableType, MaxValue, StepValue, ElementaryType.Int);
			}
			if (m_Part_IncrementValueAction != null)
			{
				// The action fires on the left-button-down event and targets the linked variable's
				// URI.
				m_Part_IncrementValueAction.Event = "onLeftDown";
				m_Part_IncrementValueAction.VariableReference = m_ValueVariable?.Uri;
				m_Part_IncreaseImage.WrappedItem.Actions.Add(m_Part_IncrementValueAction);
			}
		}

		private void UpdateDecrementValueAction()
		{
			if (m_Part_DecrementValueAction != null)
			{
				m_Part_DecreaseImage.WrappedItem.Actions.Remove(m_Part_DecrementValueAction);
				m_Part_DecrementValueAction = null;
			}
			if (m_CurrentVariableType.IsBoolVariableType())
			{
				// For a boolean variable the decrease button sets false, and only when MinValue is
				// not 1 and StepValue is 1; Min 1 means false is out of range, so no action is
				// attached.
				if (MinValue != 1 && StepValue == 1)
				{
					m_Part_DecrementValueAction = CreateBoolSetValueAction(false);
				}
			}
			else
			{
				// For other types the helper builds a decrement bounded by MinValue; a null result
				// leaves the button without an action.
				m_Part_DecrementValueAction = CreateDecrementNumericalValueActionOrDefault(m_CurrentVariableType, MinValue, StepValue, ElementaryType.Int);
			}
			if (m_Part_DecrementValueAction != null)
			{
				m_Part_DecrementValueAction.Event = "onLeftDown";
				m_Part_DecrementValueAction.VariableReference = m_ValueVariable?.Uri;
				m_Part_DecreaseImage.WrappedItem.Actions.Add(m_Part_DecrementValueAction);
			}
		}

		public override HmiElement GetHmiData()
		{
			// Refreshes the type snapshot and rebuilds the slider and both actions in that order,
			// since the actions read m_CurrentVariableType and the slider's variable reference.
			// The returned item is the outer panel with all parts inside.
			m_CurrentVariableType = VariableTypeSnapshot;
			UpdateSlider();
			UpdateIncrementValueAction();
			UpdateDecrementValueAction();
			return m_Part_OuterLayoutPanel.WrappedItem;
		}

		IEnumerable<LinkedVariable> ILinkedVariables.LinkedVariables
		{
			get
			{
				// Yields one variable when a link is set and none otherwise.
				if (m_ValueVariable != null)
					yield return m_ValueVariable;
				yield break;
			}
		}

		public IEnumerable<RelatedFileInfo> RelatedFiles
		{
			get
			{
				// Both button image sources are always reported, whether or not each is set.
				yield return RelatedFileInfo.Create(IncreaseButtonSource, GadgetProperties.IncreaseButtonSourceProperty);
				yield return RelatedFileInfo.Create(DecreaseButtonSource, GadgetProperties.DecreaseButtonSourceProperty);
				yield break;
			}
		}

		protected override void OnDisposing()
		{
			// Both image resource subscriptions are released before base disposal, so a later
			// image change cannot reach this view's images.
			if (m_IncrementImageResourceSubscription != null)
			{
				m_IncrementImageResourceSubscription.Dispose();
				m_IncrementImageResourceSubscription = null;
			}
			if (m_DecrementImageResourceSubscription != null)
			{
				m_DecrementImageResourceSubscription.Dispose();
				m_DecrementImageResourceSubscription = null;
			}
			base.OnDisposing();
		}
	}
}
