/*
 * Draws an HMI gadget in the graphic editor as a layout panel that stacks a border rectangle, an
 * inset background rectangle, an image resolved from Source, and a switch with one state per
 * graphic state mapping. Subclasses supply the mappings and the state evaluator. Changes to the
 * wrapped item's properties and to this view's own LocalStateMappings, ValueVisible and
 * ImageResource are pushed into those parts, and any change that alters content size or default
 * styling rebuilds the switch states. Image resources are watched through "Image" change
 * subscriptions, which are replaced on each rebuild and disposed in OnDisposing. ExportStarted and
 * ExportFinished must be called as a pair, since the first saves the evaluator's default state and
 * the second restores it.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Base view for gadgets whose displayed content is picked by a TStateEvaluator from a set of
    /// SwitchState entries built from HmiGraphicStateMappings.
    /// </summary>
    public abstract class StateMappedGadgetViewBase<TStateEvaluator> : GadgetBaseView, IRelatedFiles
        where TStateEvaluator : StateEvaluatorBase
    {
        #region Fields

        protected RectangleView m_Part_BorderRectangle;
        protected RectangleView m_Part_BackgroundRectangle;
        protected ImageView m_Part_Image;
        protected SwitchView m_Part_Switch;
        protected LayoutPanelView m_Part_LayoutPanel;
        /// <summary>
        /// The evaluator currently registered in the switch's Evaluators; UpdateStateEvaluator
        /// removes it by reference before registering a new one.
        /// </summary>
        protected TStateEvaluator m_Part_StateEvaluator;

        /// <summary>
        /// Backing field; assign through LocalStateMappings so the change notification triggers the
        /// rebuild in OnPropertyChanged.
        /// </summary>
        protected HmiGraphicStateMappings m_LocalStateMappings;
        /// <summary>
        /// Its State id is written into the evaluator's DefaultState for the duration of an export.
        /// </summary>
        protected SwitchState m_DefaultState;

        /// <summary>
        /// Subscription to "Image" changes of the current ImageResource; disposed whenever the
        /// resource is replaced and in OnDisposing.
        /// </summary>
        private IDisposable m_ImageResourceSubscription;
        private HmiImageResource m_ImageResource;

        protected IDisposable m_ImageStateImagesSubscription;
        /// <summary>
        /// Maps each image resource used by a state mapping to the Image elements created for it,
        /// so a later image change can update every copy; cleared and refilled by
        /// UpdateSwitchStates.
        /// </summary>
        protected Dictionary<HmiImageResource, List<Image>> m_ImageStates;

        /// <summary>
        /// Holds the evaluator's DefaultState between ExportStarted and ExportFinished.
        /// </summary>
        private string m_PreviousDefaultStateId;

        #endregion Fields

        #region Private-Methods

        protected abstract void UpdateLocalStateMappings();

        /// <summary>
        /// Called by UpdateStateEvaluator on every refresh; the returned instance is added to the
        /// switch's evaluators.
        /// </summary>
        protected abstract TStateEvaluator CreateStateEvaluator();

        #endregion Private-Methods

        #region ProtectedProperties

        /// <summary>
        /// Defaults to visible and ignores writes here; when false, UpdateSwitchStates returns at
        /// once and the switch is kept out of the layout panel.
        /// </summary>
        protected virtual bool ValueVisible { get { return true; } set { } }

        #endregion ProtectedProperties

        #region PublicProperties

        /// <summary>
        /// Reads and writes the wrapped item's source property; a write comes back through
        /// OnWrappedItemPropertyChanged, which resolves ImageResource again.
        /// </summary>
        public ItemReference Source
        {
            get { return GadgetProperties.SourceProperty.Get(this.WrappedItem); }
            set { GadgetProperties.SourceProperty.Set(this.WrappedItem, value); }
        }

        protected HmiGraphicStateMappings LocalStateMappings
        {
            get { return m_LocalStateMappings; }
            // The name passed here is the one OnPropertyChanged checks to rebuild the switch
            // states and the evaluator.
            set { DoPropertyChange(ref m_LocalStateMappings, "LocalStateMappings", value); }
        }

        public HmiImageResource ImageResource
        {
            get { return this.m_ImageResource; }
            set
            {
                // The old subscription is dropped before the swap so its handler stops writing an
                // outdated resource into the image part.
                if (this.m_ImageResourceSubscription != null)
                {
                    this.m_ImageResourceSubscription.Dispose();
                    this.m_ImageResourceSubscription = null;
                }

                DoPropertyChange(ref m_ImageResource, "ImageResource", value);

                if (this.m_ImageResource != null)
                {
                    // When the resource's "Image" changes, the handler reloads the source and
                    // resizes the image for the current content size and stretch.
                    this.m_ImageResourceSubscription = this.m_ImageResource.AddPropertyChangedHandler(resource =>
                    {
                        this.m_Part_Image.Source = this.m_ImageResource.Source;
                        UpdateImageSize(this.m_Part_Image, this.ContentWidth, this.ContentHeight,
                            this.ImageResource, this.Stretch, ImageRotation.Degrees0);
                    }, "Image");

                    // Sets the source at once, since the handler only reacts to later changes.
                    this.m_Part_Image.Source = this.m_ImageResource.Source;
                }
                else
                {
                    // A null resource leaves the image part without a source.
                    this.m_Part_Image.Source = null;
                }
            }
        }

        #endregion PublicProperties

        #region Constructors

        /// <summary>
        /// Convenience overload that wraps a new GadgetBase created from the type id.
        /// </summary>
        public StateMappedGadgetViewBase(string gadgetTypeId, object parent) : this(new GadgetBase(gadgetTypeId), parent) { }
        public StateMappedGadgetViewBase(GadgetBase gadgetBase, object parent) : base(gadgetBase, parent)
        {
            this.InitializeView();
        }
        #endregion Constructors

        #region OverridenMethods

        protected override void InitializeView()
        {
            // Created before the parts because UpdateSwitchStates, called further down, clears and
            // fills it.
            this.m_ImageStates = new Dictionary<HmiImageResource, List<Image>>();
            base.InitializeView();
            m_Part_BorderRectangle = new RectangleView(new Rectangle());
            m_Part_BorderRectangle.Fill = GetBrush(this.BorderColor);
            m_Part_BorderRectangle.Width = this.Width;
            m_Part_BorderRectangle.Height = this.Height;
            m_Part_BorderRectangle.CornerRadius = this.CappedCornerRadius;

            m_Part_BackgroundRectangle = new RectangleView(new Rectangle());
            m_Part_BackgroundRectangle.Fill = GetBrush(this.Background);
            m_Part_BackgroundRectangle.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            m_Part_BackgroundRectangle.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            m_Part_BackgroundRectangle.Width = this.ContentWidth;
            m_Part_BackgroundRectangle.Height = this.ContentHeight;
            // Inner radius is the outer radius minus the border thickness, floored at zero: radius
            // 10 with border 4 gives 6, radius 2 with border 4 gives 0.
            m_Part_BackgroundRectangle.CornerRadius = Math.Max(this.CappedCornerRadius - this.CappedBorderThickness, 0);

            m_Part_Image = new ImageView(new Image());
            m_Part_Image.HorizontalAlignment = this.ImageHorizontalAlignment;
            m_Part_Image.VerticalAlignment = this.ImageVerticalAlignment;
            m_Part_Image.ImageStretch = GadgetImageStretchHelpers.IsStretch(this.Stretch);
            m_Part_Image.ShowAlternateText = false;

            // The setter writes into m_Part_Image, so the image part must exist before this line.
            this.ImageResource = HmiResourcesManager.Current.GetImageResource(this.Source);

            // A non-null resource gets its size from the ImageResource branch of
            // OnPropertyChanged; this call sizes the image when no resource was found.
            if (this.ImageResource == null)
            {
                UpdateImageSize(this.m_Part_Image, this.ContentWidth, this.ContentHeight,
                    this.ImageResource, this.Stretch, ImageRotation.Degrees0);
            }

            m_Part_Switch = new SwitchView(new Switch());
            m_Part_Switch.Width = this.ContentWidth;
            m_Part_Switch.Height = this.ContentHeight;
            m_Part_Switch.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            m_Part_Switch.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            // Needs m_Part_Switch, so it runs after the switch is created.
            UpdateStateEvaluator();

            m_Part_LayoutPanel = new LayoutPanelView(new LayoutPanel());

            m_Part_LayoutPanel.MetadataName = this.Name;
            m_Part_LayoutPanel.MetadataTooltip = this.Tooltip;

            m_Part_LayoutPanel.Width = this.Width;
            m_Part_LayoutPanel.Height = this.Height;
            m_Part_LayoutPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

            // Children are added in a fixed order: border, background, image, and the switch last
            // when visible.
            m_Part_LayoutPanel.AddChild(m_Part_BorderRectangle);
            m_Part_LayoutPanel.AddChild(m_Part_BackgroundRectangle);
            m_Part_LayoutPanel.AddChild(m_Part_Image);

            // States are built before the switch joins the panel; nothing is built while
            // ValueVisible is false.
            this.UpdateSwitchStates(this.LocalStateMappings);

            // Later visibility changes are handled in OnPropertyChanged and ExportStarted.
            if (this.ValueVisible)
            {
                m_Part_LayoutPanel.AddChild(m_Part_Switch);
            }

            m_Part_LayoutPanel.Top = this.Top;
            m_Part_LayoutPanel.Left = this.Left;
        }

        /// <summary>
        /// Each branch matches one property name and updates only the parts that depend on it; the
        /// checks are independent ifs, so at most one matches per call. Changes to size, borders,
        /// radius, alignment or text defaults rebuild the switch states, because each state's
        /// content is sized and styled when it is built.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            if (propertyName.Equals(ItemProperties.NameProperty.Name))
            {
                m_Part_LayoutPanel.MetadataName = this.Name;
            }
            if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
            {
                m_Part_LayoutPanel.MetadataTooltip = this.Tooltip;
            }
            if (propertyName.Equals(GadgetProperties.BackgroundProperty.Name))
            {
                m_Part_BackgroundRectangle.Fill = GetBrush(this.Background);
            }
            if (propertyName.Equals(GadgetProperties.BorderColorProperty.Name))
            {
                m_Part_BorderRectangle.Fill = GetBrush(this.BorderColor);
            }
            // Border thickness changes the content area, so every content-sized part is resized
            // and the states are rebuilt.
            if (propertyName.Equals(GadgetProperties.BorderThicknessProperty.Name))
            {
                m_Part_BackgroundRectangle.CornerRadius = Math.Max(this.CappedCornerRadius - this.CappedBorderThickness, 0);
                m_Part_BackgroundRectangle.Width = this.ContentWidth;
                m_Part_BackgroundRectangle.Height = this.ContentHeight;
                UpdateImageSize(m_Part_Image, this.ContentWidth, this.ContentHeight, this.ImageResource,
                    this.Stretch, ImageRotation.Degrees0);
                m_Part_Switch.Width = this.ContentWidth;
                m_Part_Switch.Height = this.ContentHeight;
                this.UpdateSwitchStates(this.LocalStateMappings);
            }
            if (propertyName.Equals(GadgetProperties.CornerRadiusProperty.Name))
            {
                m_Part_BorderRectangle.CornerRadius = this.CappedCornerRadius;
                m_Part_BackgroundRectangle.CornerRadius = Math.Max(this.CappedCornerRadius - this.CappedBorderThickness, 0);
                this.UpdateSwitchStates(this.LocalStateMappings);
            }
            if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
            {
                // Chained assignment gives the border rectangle and the layout panel the same
                // outer width.
                m_Part_BorderRectangle.Width = m_Part_LayoutPanel.Width = this.Width;
                m_Part_BackgroundRectangle.Width = this.ContentWidth;
                m_Part_BackgroundRectangle.Height = this.ContentHeight;
                UpdateImageSize(m_Part_Image, this.ContentWidth, this.ContentHeight, this.ImageResource,
                    this.Stretch, ImageRotation.Degrees0);
                m_Part_Switch.Width = this.ContentWidth;
                m_Part_Switch.Height = this.ContentHeight;

                m_Part_BorderRectangle.CornerRadius = this.CappedCornerRadius;
                m_Part_BackgroundRectangle.CornerRadius = Math.Max(this.CappedCornerRadius - this.CappedBorderThickness, 0);

                this.UpdateSwitchStates(this.LocalStateMappings);
            }
            if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
            {
                m_Part_BorderRectangle.Height = m_Part_LayoutPanel.Height = this.Height;
                m_Part_BackgroundRectangle.Width = this.ContentWidth;
                m_Part_BackgroundRectangle.Height = this.ContentHeight;
                UpdateImageSize(m_Part_Image, this.ContentWidth, this.ContentHeight, this.ImageResource,
                    this.Stretch, ImageRotation.Degrees0);
                m_Part_Switch.Width = this.ContentWidth;
                m_Part_Switch.Height = this.ContentHeight;

                m_Part_BorderRectangle.CornerRadius = this.CappedCornerRadius;
                m_Part_BackgroundRectangle.CornerRadius = Math.Max(this.CappedCornerRadius - this.CappedBorderThickness, 0);

                this.UpdateSwitchStates(this.LocalStateMappings);
            }
            if (propertyName.Equals(GadgetProperties.TopProperty.Name))
            {
                m_Part_LayoutPanel.Top = this.Top;
            }
            if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
            {
                m_Part_LayoutPanel.Left = this.Left;
            }
            if (propertyName.Equals(GadgetProperties.VerticalAlignmentProperty.Name))
            {
                this.UpdateSwitchStates(this.LocalStateMappings);
            }
            if (propertyName.Equals(GadgetProperties.HorizontalAlignmentProperty.Name))
            {
                this.UpdateSwitchStates(this.LocalStateMappings);
            }
            if (propertyName.Equals(GadgetProperties.ImageVerticalAlignmentProperty.Name))
            {
                m_Part_Image.VerticalAlignment = this.ImageVerticalAlignment;
                // Image alignment only affects states that show an image, so states are rebuilt
                // only when some mapping has an ImageSource.
                if (this.LocalStateMappings != null && this.LocalStateMappings.Any(mapp => mapp.ImageSource != null))
                {
                    this.UpdateSwitchStates(this.LocalStateMappings);
                }
            }
            if (propertyName.Equals(GadgetProperties.ImageHorizontalAlignmentProperty.Name))
            {
                m_Part_Image.HorizontalAlignment = this.ImageHorizontalAlignment;
                if (this.LocalStateMappings != null && this.LocalStateMappings.Any(mapp => mapp.ImageSource != null))
                {
                    this.UpdateSwitchStates(this.LocalStateMappings);
                }
            }
            if (propertyName.Equals(GadgetProperties.StretchProperty.Name))
            {
                m_Part_Image.ImageStretch = GadgetImageStretchHelpers.IsStretch(this.Stretch);
                UpdateImageSize(m_Part_Image, this.ContentWidth, this.ContentHeight, this.ImageResource,
                    this.Stretch, ImageRotation.Degrees0);
                if (this.LocalStateMappings != null && this.LocalStateMappings.Any(mapp => mapp.ImageSource != null))
                {
                    this.UpdateSwitchStates(this.LocalStateMappings);
                }
            }
            // Font size, family, bold, italic and foreground are the defaults baked into text
            // states, so each of them triggers a rebuild.
            if (propertyName.Equals(GadgetProperties.FontSizeProperty.Name))
            {
                this.UpdateSwitchStates(this.LocalStateMappings);
            }
            if (propertyName.Equals(GadgetProperties.FontFamilyProperty.Name))
            {
                this.UpdateSwitchStates(this.LocalStateMappings);
            }
            if (propertyName.Equals(GadgetProperties.BoldTextProperty.Name))
            {
                this.UpdateSwitchStates(this.LocalStateMappings);
            }
            if (propertyName.Equals(GadgetProperties.ItalicTextProperty.Name))
            {
                this.UpdateSwitchStates(this.LocalStateMappings);
            }
            if (propertyName.Equals(GadgetProperties.ForegroundProperty.Name))
            {
                this.UpdateSwitchStates(this.LocalStateMappings);
            }
            if (propertyName.Equals(GadgetProperties.SourceProperty.Name))
            {
                // Going through the setter also moves the "Image" subscription to the newly
                // resolved resource.
                this.ImageResource = HmiResourcesManager.Current.GetImageResource(this.Source);
            }
        }

        /// <summary>
        /// Reacts to this view's own property changes rather than the wrapped item's.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName.Equals("LocalStateMappings"))
            {
                this.UpdateSwitchStates(this.LocalStateMappings);
                this.UpdateStateEvaluator();
            }
            if (propertyName.Equals("ValueVisible"))
            {
                UpdateSwitchStates(this.LocalStateMappings);
                // The Contains check keeps the switch from being added to the panel twice.
                if (this.ValueVisible && !this.m_Part_LayoutPanel.Children.Contains(this.m_Part_Switch))
                {
                    this.m_Part_LayoutPanel.Children.Add(this.m_Part_Switch);
                }
                else if (!this.ValueVisible)
                {
                    this.m_Part_LayoutPanel.Children.Remove(this.m_Part_Switch);
                }
            }
            // Resizes the image for the new resource right after the swap.
            if (propertyName.Equals("ImageResource"))
            {
                UpdateImageSize(this.m_Part_Image, this.ContentWidth, this.ContentHeight, this.ImageResource,
                    this.Stretch, ImageRotation.Degrees0);
            }
        }

        #endregion OverriddenMethods

        #region Protected-Methods

        /// <summary>
        /// Replaces the registered evaluator with a fresh one from CreateStateEvaluator, so the
        /// switch holds exactly one evaluator from this class, and then refreshes the preview
        /// state.
        /// </summary>
        protected void UpdateStateEvaluator()
        {
            if (m_Part_StateEvaluator != null)
            {
                this.m_Part_Switch.WrappedItem.Evaluators.Remove(m_Part_StateEvaluator);
            }
            m_Part_StateEvaluator = this.CreateStateEvaluator();
            this.m_Part_Switch.WrappedItem.Evaluators.Add(m_Part_StateEvaluator);
            this.m_Part_Switch.UpdatePreviewState();
        }

        /// <summary>
        /// Rebuilds every switch state from the mappings. The image map and its subscription are
        /// reset first, GetSwitchState then registers each state image in m_ImageStates, the
        /// switch's state list is replaced, and finally one "Image" handler is attached per
        /// distinct resource. A null mappings set leaves the switch with no states.
        /// </summary>
        protected virtual void UpdateSwitchStates(HmiGraphicStateMappings mappings)
        {
            if (!ValueVisible)
            {
                return;
            }
            this.m_ImageStates.Clear();

            if (this.m_ImageStateImagesSubscription != null)
            {
                m_ImageStateImagesSubscription.Dispose();
                m_ImageStateImagesSubscription = null;
            }

            IEnumerable<SwitchState> states = Enumerable.Empty<SwitchState>();

            if (mappings != null)
            {
                // ToArray runs GetSwitchState exactly once per mapping, so m_ImageStates is
                // complete before the Any check and no image is registered twice by a second
                // enumeration.
                states = mappings.Select(m => this.GetSwitchState(m)).ToArray();
            }
            m_Part_Switch.WrappedItem.States.Clear();
            m_Part_Switch.WrappedItem.States.AddRange(states);

            if (this.m_ImageStates.Any())
            {
                // One handler per distinct resource key, bundled into a single disposable so the
                // next rebuild can drop them all at once.
                this.m_ImageStateImagesSubscription = CompoundDisposable.Create(this.m_ImageStates.Keys
                    .Select(resource => resource.AddPropertyChangedHandler(
                        res => this.OnImageStateImageChanged(res), "Image")
                    ));
            }

            m_Part_Switch.UpdatePreviewState();
            m_Part_Switch.UpdateContent();
        }

        /// <summary>
        /// Updates every Image created for the changed resource with a freshly computed size and
        /// the new source; a resource that is not in the map is ignored.
        /// </summary>
        protected virtual void OnImageStateImageChanged(HmiImageResource res)
        {
            List<Image> images;

            if (this.m_ImageStates.TryGetValue(res, out images))
            {
                // The helper returns a pair indexed as width at [0] and height at [1], computed
                // from the current stretch and content size.
                int[] imageSize = GadgetImageStretchHelpers.CalculateSizeForStretch(this.Stretch, this.ContentWidth, this.ContentHeight, res, ImageRotation.Degrees0);

                foreach (Image image in images)
                {
                    image.Width = imageSize[0];
                    image.Height = imageSize[1];
                    image.Source = res.Source;
                }
                images.ForEach(img =>
                {
                    img.Source = res.Source;
                });
                m_Part_Switch.UpdateContent();
            }
        }

        /// <summary>
        /// Builds the image content for one state. A resolved resource registers the image under
        /// that resource, creating the list on first use, so later image changes reach it. An
        /// unresolved resource leaves the image unregistered and without a source, but it is still
        /// sized.
        /// </summary>
        protected virtual Image CreateImageStateContent(HmiGraphicStateMapping mapping, VerticalAlignment verticalAlignment,
            HorizontalAlignment horizontalAlignment, int width, int height, GadgetImageStretch stretch)
        {
            Image image = new Image();
            HmiImageResource resource = HmiResourcesManager.Current.GetImageResource(mapping.ImageSource);

            if (resource != null)
            {
                this.m_ImageStates.GetCreate(resource, () => new List<Image>()).Add(image);
                image.Source = resource.Source;
            }
            int[] imageSize = GadgetImageStretchHelpers.CalculateSizeForStretch(this.Stretch, width, height, resource, ImageRotation.Degrees0);

            image.Width = imageSize[0];
            image.Height = imageSize[1];
            // The stretch argument maps to Fill when it counts as stretching and to None
            // otherwise.
            image.Stretch = GadgetImageStretchHelpers.IsStretch(stretch) ? HmiData.Stretch.Fill : HmiData.Stretch.None;
            image.HorizontalAlignment = horizontalAlignment;
            image.VerticalAlignment = verticalAlignment;
            return image;
        }

        /// <summary>
        /// Builds the text content for one state; a mapping with no foreground or font falls back
        /// to the given defaults.
        /// </summary>
        protected virtual TextBlock CreateTextBlockStateContent(HmiGraphicStateMapping mapping, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment,
            string defaultFont, string defaultColor)
        {
            var textBlock = new TextBlock()
            {
                Text = mapping.Text,
            };
            textBlock.HorizontalAlignment = this.HorizontalAlignment.ToHmiData();
            textBlock.VerticalAlignment = this.VerticalAlignment.ToHmiData();
            // Null-coalescing keeps the gadget's default when the mapping sets no color.
            textBlock.Color = mapping.ForegroundColor ?? defaultColor;
            textBlock.Font = mapping.FontFamily ?? defaultFont;
            textBlock.FontSize = mapping.FontSize;
            textBlock.Bold = mapping.Bold;
            textBlock.Italic = mapping.Italic;
            return textBlock;
        }

        /// <summary>
        /// Prepares for export: panel membership of the switch is made to match ValueVisible, and
        /// when visible the evaluator's DefaultState is saved and replaced with m_DefaultState's id
        /// until ExportFinished.
        /// </summary>
        public override void ExportStarted()
        {
            base.ExportStarted();
            if (this.ValueVisible && !this.m_Part_LayoutPanel.Children.Contains(this.m_Part_Switch))
            {
                this.m_Part_LayoutPanel.Children.Add(this.m_Part_Switch);
            }
            if (!this.ValueVisible && this.m_Part_LayoutPanel.Children.Contains(this.m_Part_Switch))
            {
                this.m_Part_LayoutPanel.Children.Remove(this.m_Part_Switch);
            }
            if (this.ValueVisible)
            {
                m_PreviousDefaultStateId = m_Part_StateEvaluator.DefaultState;
                m_Part_StateEvaluator.DefaultState = this.m_DefaultState.State;
            }
        }

        /// <summary>
        /// Restores the DefaultState saved by ExportStarted.
        /// </summary>
        public override void ExportFinished()
        {
            base.ExportFinished();
            m_Part_StateEvaluator.DefaultState = m_PreviousDefaultStateId;
        }

        /// <summary>
        /// Subclasses can override this to change how a mapping maps to a switch state id.
        /// </summary>
        protected virtual string GetStateId(IStateMapping stateMapping)
        {
            return StateMappingHelper.GetStateId(stateMapping, null, false);
        }

        /// <summary>
        /// Builds one state whose content panel fills the content area. The background goes in
        /// first, then either an image when the mapping has an ImageSource or otherwise a text
        /// block styled from the gadget's current font and foreground.
        /// </summary>
        protected virtual SwitchState GetSwitchState(HmiGraphicStateMapping mapping)
        {
            var width = this.ContentWidth;
            var height = this.ContentHeight;
            var content = new LayoutPanel()
            {
                Width = width,
                Height = height
            };
            var switchState = new SwitchState()
            {
                State = this.GetStateId(mapping),
                Content = content
            };
            // A null result, for a missing or transparent color, simply leaves the state without a
            // background.
            var background = this.CreateStateBackground(mapping, this.Background.ToString(), width, height);
            if (background != null)
            {
                content.Children.Add(background);
            }
            if (mapping.ImageSource != null)
            {
                content.Children.Add(this.CreateImageStateContent(mapping, this.ImageVerticalAlignment.ToHmiData(),
                    this.ImageHorizontalAlignment.ToHmiData(), width, height, this.Stretch));
            }
            else
            {
                content.Children.Add(this.CreateTextBlockStateContent(mapping, this.HorizontalAlignment.ToHmiData(),
                    this.VerticalAlignment.ToHmiData(), this.FontFamily, this.Foreground.ToString()));
            }
            return switchState;
        }

        /// <summary>
        /// Returns a rounded rectangle in the mapping's background color only when that string
        /// parses as a WPF color with a non-zero alpha: "#00FFFFFF" has alpha 0 and returns null,
        /// an unparseable string is caught and also returns null, while "Red" gives a rectangle.
        /// </summary>
        protected virtual HmiElement CreateStateBackground(HmiGraphicStateMapping mapping, string backgroundColor, int contentWidth, int contentHeight)
        {
            object backgroundBrush;
            try
            {
                backgroundBrush = System.Windows.Media.ColorConverter.ConvertFromString(mapping.BackgroundColor);
            }
            catch (FormatException)
            {
                backgroundBrush = null;
            }
            if (!(backgroundBrush is System.Windows.Media.Color) || ((System.Windows.Media.Color)backgroundBrush).A == 0)
            {
                return null;
            }
            var rectangle = new Rectangle()
            {
                Fill = mapping.BackgroundColor,
                Width = contentWidth,
                Height = contentHeight,
                CornerRadius = this.CappedCornerRadius
            };
            return rectangle;
        }

        /// <summary>
        /// Collects the layout panels used as state content together with their text, image and
        /// rectangle children; an empty sequence comes back before the switch part exists.
        /// </summary>
        protected virtual IEnumerable<HmiElement> GetScalingAffectedStateContent()
        {
            if (this.m_Part_Switch == null)
            {
                return Enumerable.Empty<HmiElement>();
            }
            List<LayoutPanel> layoutPanels = this.m_Part_Switch.States.Select(state => state.Content).OfType<LayoutPanel>().ToList();
            return layoutPanels.Cast<HmiElement>().Concat(layoutPanels.SelectMany(panel => panel.Children).Where(ch =>
                ch is TextBlock || ch is Image || ch is Rectangle).OfType<HmiElement>());
        }

        /// <summary>
        /// Returns a FileInfo only for absolute file URIs and null otherwise. The local path is
        /// percent-unescaped, so "%20" becomes a space.
        /// </summary>
        public FileInfo GetLocalFile(Uri source)
        {
            if (source == null || !source.IsAbsoluteUri || !source.IsFile)
            {
                return null;
            }
            return new FileInfo(Uri.UnescapeDataString(source.LocalPath));
        }

        /// <summary>
        /// Yields a single entry linking Source to its gadget property.
        /// </summary>
        public virtual IEnumerable<RelatedFileInfo> RelatedFiles
        {
            get
            {
                yield return RelatedFileInfo.Create(this.Source, GadgetProperties.SourceProperty);
            }
        }

        /// <summary>
        /// Disposes both image subscriptions and drops the image map before handing over to the
        /// base dispose logic.
        /// </summary>
        protected override void OnDisposing()
        {
            if (this.m_ImageResourceSubscription != null)
            {
                this.m_ImageResourceSubscription.Dispose();
                this.m_ImageResourceSubscription = null;
            }
            if (this.m_ImageStates != null)
            {
                this.m_ImageStates.Clear();
            }
            this.m_ImageStates = null;
            if (this.m_ImageStateImagesSubscription != null)
            {
                this.m_ImageStateImagesSubscription.Dispose();
                this.m_ImageStateImagesSubscription = null;
            }
            base.OnDisposing();
        }

        #endregion Protected-Methods
    }
}
