/*
 * Builds and maintains an editor view for an HMI setter gadget: a decrement image button, an
 * optional center value text and an increment image button, drawn over a border and a background
 * rectangle. InitializeView, called from the constructor, creates the whole tree of part views:
 * the outer panel holds the border rectangle and the inner panel, and the inner panel holds the
 * background, the center panel and both button images. The public settings read and write through
 * GadgetProperties on WrappedItem, and OnWrappedItemPropertyChanged pushes each change into the
 * matching parts. GetHmiData is the export path: it refreshes the variable type, rebuilds the
 * button and input actions, binds the value evaluator to the linked variable and returns the outer
 * panel's item. The two image-resource properties own change subscriptions that are swapped on
 * every assignment and released in OnDisposing.
 */
#region

using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiData;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Rectangle = RALROVO.SharkPLC.IDE.HmiData.Rectangle;

#endregion

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Gadget view whose buttons write to one linked variable: for numeric types they step it
    /// within a range, and for bool types they set it true or false. It exposes the button image
    /// files through IRelatedFiles and the variable through ILinkedVariables.
    /// </summary>
    public class AnalogSetterGadgetView : GadgetBaseView, IRelatedFiles, ILinkedVariables
    {
        /// <summary>
        /// Creates a new gadget item of kind "analogsetter", the same name that InitializeView
        /// stamps on the exported outer panel.
        /// </summary>
        public AnalogSetterGadgetView(object parent) : this(new GadgetBase("analogsetter"), parent)
        {
        }

        public AnalogSetterGadgetView(GadgetBase gadgetBase, object parent) : base(gadgetBase, parent)
        {
            // Every part field is created here; the property-change handlers and GetHmiData
            // dereference those fields without null checks, so this call must come before any
            // change notification is handled.
            InitializeView();
        }

        /// <summary>
        /// Null means unset; the action builders then use 0 as minimum, 100 as maximum and 1 as
        /// step.
        /// </summary>
        public double? MinValue
        {
            get => GadgetProperties.MinValueProperty.Get(WrappedItem);
            set => GadgetProperties.MinValueProperty.Set(WrappedItem, value);
        }

        public double? MaxValue
        {
            get => GadgetProperties.MaxValueProperty.Get(WrappedItem);
            set => GadgetProperties.MaxValueProperty.Set(WrappedItem, value);
        }

        public double? StepValue
        {
            get => GadgetProperties.StepValueProperty.Get(WrappedItem);
            set => GadgetProperties.StepValueProperty.Set(WrappedItem, value);
        }

        /// <summary>
        ///     This member is used to serialize the description for decrement button
        /// </summary>
        public ItemReference DecreaseButtonSource
        {
            get => GadgetProperties.DecreaseButtonSourceProperty.Get(WrappedItem);
            set => GadgetProperties.DecreaseButtonSourceProperty.Set(WrappedItem, value);
        }

        /// <summary>
        ///     This member is used to serialize the description for decrement button stretch
        /// </summary>
        public GadgetImageStretch DecreaseButtonStretch
        {
            get => GadgetProperties.DecreaseButtonStretchProperty.Get(WrappedItem);
            set => GadgetProperties.DecreaseButtonStretchProperty.Set(WrappedItem, value);
        }

        /// <summary>
        ///     This member is used to serialize the description for increment button
        /// </summary>
        public ItemReference IncreaseButtonSource
        {
            get => GadgetProperties.IncreaseButtonSourceProperty.Get(WrappedItem);
            set => GadgetProperties.IncreaseButtonSourceProperty.Set(WrappedItem, value);
        }

        /// <summary>
        ///     This member is used to serialize the description for increment button stretch
        /// </summary>
        public GadgetImageStretch IncreaseButtonStretch
        {
            get => GadgetProperties.IncreaseButtonStretchProperty.Get(WrappedItem);
            set => GadgetProperties.IncreaseButtonStretchProperty.Set(WrappedItem, value);
        }

        /// <summary>
        ///     This member is used to serialize whether or not the value is visible
        /// </summary>
        public bool ValueVisible
        {
            get => GadgetProperties.ValueVisibleProperty.Get(WrappedItem);
            set => GadgetProperties.ValueVisibleProperty.Set(WrappedItem, value);
        }

        /// <summary>
        ///     This member is used to serialize Format String for numeric variables
        /// </summary>
        public string Text
        {
            get => GadgetProperties.TextProperty.Get(WrappedItem);
            set => GadgetProperties.TextProperty.Set(WrappedItem, value);
        }

        /// <summary>
        ///     This member is used to serialize automated spaces for numeric variables
        /// </summary>
        public bool AutomatedSpaces
        {
            get => GadgetProperties.AutomatedSpacesProperty.Get(WrappedItem);
            set => GadgetProperties.AutomatedSpacesProperty.Set(WrappedItem, value);
        }

        /// <summary>
        ///     This member is used to serialize whether or not the value is interactive
        /// </summary>
        public bool InteractiveValue
        {
            get => GadgetProperties.InteractiveValueProperty.Get(WrappedItem);
            set => GadgetProperties.InteractiveValueProperty.Set(WrappedItem, value);
        }

        /// <summary>
        /// Editor-only preview text: each '#' in Format becomes '0', so "##.#" previews as "00.0",
        /// and a doubled percent sign in the combined string is shown as a single one; returns null
        /// while the value is hidden, which leaves the text block empty.
        /// </summary>
        string ValuePreview => ValueVisible
            ? HmiTemplateExportHelpers.CombineFormattingString(Text, (Format ?? string.Empty).Replace('#', '0'), Unit,
                AutomatedSpaces).Replace("%%", "%")
            : null;

        /// <summary>
        /// Elementary type of the linked variable as resolved by GetElementaryTypeForLink, with
        /// Uint passed as the fallback type.
        /// </summary>
        protected ElementaryType VariableTypeSnapshot =>
            GetElementaryTypeForLink(this, GadgetProperties.VariableProperty, ElementaryType.Uint);

        /// <summary>
        /// Type that decides which button actions are built; it is refreshed in InitializeView, on
        /// a variable change and at the start of every GetHmiData.
        /// </summary>
        protected ElementaryType m_CurrentVariableType = null;

        public HmiImageResource IncrementImageResource
        {
            get => m_IncrementImageResource;
            // Swaps the increment image resource: the old subscription is dropped so the previous
            // resource stops writing into the image, then the new one is stored and watched for
            // Image changes.
            set
            {
                // dispose previous subscription
                if (m_IncrementImageResourceSubscription != null)
                {
                    m_IncrementImageResourceSubscription.Dispose();
                    m_IncrementImageResourceSubscription = null;
                }

                // OnPropertyChanged handles the name IncrementImageResource by resizing the
                // increase image.
                DoPropertyChange(ref m_IncrementImageResource, nameof(IncrementImageResource), value);

                if (m_IncrementImageResource != null)
                {
                    // Keeps the image in step when the resource's own Image changes later, copying
                    // the new source and resizing to the current button width and content height.
                    m_IncrementImageResourceSubscription = m_IncrementImageResource.AddPropertyChangedHandler(obj =>
                    {
                        m_Part_IncreaseImage.Source = m_IncrementImageResource.Source;

                        UpdateImageSize(m_Part_IncreaseImage, ButtonWidth, ContentHeight, value, IncreaseButtonStretch,
                            ImageRotation.Degrees0);
                    }, nameof(HmiImageResource.Image));

                    // The subscription only reacts to later changes, so the current source is
                    // copied at once.
                    m_Part_IncreaseImage.Source = m_IncrementImageResource.Source;
                }
                else
                {
                    // A null resource leaves the button with no picture.
                    m_Part_IncreaseImage.Source = null;
                }
            }
        }

        public HmiImageResource DecrementImageResource
        {
            get => m_DecrementImageResource;
            // Same swap as IncrementImageResource, for the decrease image.
            set
            {
                // dispose previous subscription
                if (m_DecrementImageResourceSubscription != null)
                {
                    m_DecrementImageResourceSubscription.Dispose();
                    m_DecrementImageResourceSubscription = null;
                }

                DoPropertyChange(ref m_DecrementImageResource, nameof(DecrementImageResource), value);

                if (m_DecrementImageResource != null)
                {
                    // Updates the decrease image source and size whenever the resource reports a
                    // new Image.
                    m_DecrementImageResourceSubscription = m_DecrementImageResource.AddPropertyChangedHandler(obj =>
                    {
                        m_Part_DecreaseImage.Source = m_DecrementImageResource.Source;

                        UpdateImageSize(m_Part_DecreaseImage, ButtonWidth, ContentHeight, value, DecreaseButtonStretch,
                            ImageRotation.Degrees0);
                    }, nameof(HmiImageResource.Image));

                    m_Part_DecreaseImage.Source = m_DecrementImageResource.Source;
                }
                else
                {
                    m_Part_DecreaseImage.Source = null;
                }
            }
        }

        /// <summary>
        /// Export path: refreshes the variable type, rebuilds all three actions, binds the value
        /// text to the variable and returns the finished part tree; repeated calls replace the
        /// previous actions rather than adding to them.
        /// </summary>
        public override HmiElement GetHmiData()
        {
            m_CurrentVariableType = VariableTypeSnapshot;

            if (m_ValueVariable != null)
            {
                // When the variable's offset data carries a type section that maps to an
                // elementary type, that type wins; a missing section or an unmapped one keeps the
                // snapshot.
                m_CurrentVariableType =
                    GetElementaryTypeForTypeSection(m_ValueVariable.OffsetData?.TypeSection) ?? m_CurrentVariableType;
            }

            // The three update methods branch on m_CurrentVariableType, so the type has to be
            // settled before them.
            UpdateIncrementValueAction();
            UpdateDecrementValueAction();
            UpdateInputValueAction();

            // The evaluator reads the variable through this URI; with no linked variable it gets
            // null.
            m_Part_TextEvaluator.VariableReference = m_ValueVariable?.Uri;

            // This removes the center panel from the layout that is about to be exported. It is
            // put back once the value is visible again.
            if (!ValueVisible)
            {
                // With the value hidden the whole center panel, including its input action, leaves
                // the exported layout; the flag lets RestoreCenterLayoutPanel put it back.
                m_Part_InnerLayoutPanel.RemoveChild(m_Part_CenterLayoutPanel);
                m_CenterLayoutPanelRemoved = true;
            }
            else
            {
                RestoreCenterLayoutPanel();
            }

            // The exported element is the outer panel's item, not the gadget item itself.
            return m_Part_OuterLayoutPanel.WrappedItem;
        }

        /// <summary>
        /// Puts the center panel back into the inner panel after an export removed it; it does
        /// nothing when the flag is clear.
        /// </summary>
        void RestoreCenterLayoutPanel()
        {
            if (!m_CenterLayoutPanelRemoved)
            {
                return;
            }

            // The buttons are re-added after the center panel to keep the drawing order.
            m_Part_InnerLayoutPanel.RemoveChild(m_Part_IncreaseImage);
            // Child order matters for drawing: re-adding the center panel alone would put it after
            // the buttons, so the buttons are taken out and appended again, giving background,
            // center, increase, decrease as in InitializeView.
            m_Part_InnerLayoutPanel.RemoveChild(m_Part_DecreaseImage);
            m_Part_InnerLayoutPanel.AddChild(m_Part_CenterLayoutPanel);
            m_Part_InnerLayoutPanel.AddChild(m_Part_IncreaseImage);
            m_Part_InnerLayoutPanel.AddChild(m_Part_DecreaseImage);
            m_CenterLayoutPanelRemoved = false;
        }

        /// <summary>
        /// Builds the part tree once; later updates change the parts in place instead of rebuilding
        /// them.
        /// </summary>
        protected override void InitializeView()
        {
            base.InitializeView();

            m_CurrentVariableType = VariableTypeSnapshot;

            // The border rectangle fills the outer panel and the background rectangle fills the
            // centered inner panel, so the border color shows around the background as a frame.
            m_Part_BorderRectangle =
                new RectangleView(new Rectangle())
                {
                    Fill = GetBrush(BorderColor),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    CornerRadius = CappedCornerRadius
                };

            m_Part_BackgroundRectangle =
                new RectangleView(new Rectangle())
                {
                    Fill = GetBrush(Background),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0)
                };

            m_Part_TextBlock = new TextBlockView(new TextBlock())
            {
                FontSize = FontSize,
                FontFamily = HmiGraphicTemplateManager.Current.GetFontFamily(FontFamily),
                FontWeight = BoldText ? FontWeights.Bold : FontWeights.Normal,
                FontStyle = ItalicText ? FontStyles.Italic : FontStyles.Normal,
                Color = GetBrush(Foreground),
                HorizontalAlignment = HorizontalAlignment,
                VerticalAlignment = VerticalAlignment,
                Text = ValuePreview
            };

            // Unlike the preview, the exported format string turns Format into a C-style format
            // through CreateCFormattingString.
            m_Part_TextEvaluator = new TextValueEvaluator
            {
                StringFormat = HmiTemplateExportHelpers.CombineFormattingString(Text,
                    HmiTemplateExportHelpers.CreateCFormattingString(Format), Unit, AutomatedSpaces)
            };

            ((HmiElement)m_Part_TextBlock.WrappedItem).Evaluators.Add(m_Part_TextEvaluator);

            // Center width is what the two buttons leave: with the value shown and ContentWidth
            // 200, each button is 50 and the center 100; with the value hidden, buttons are 100
            // each and the center 0.
            m_Part_CenterLayoutPanel =
                new LayoutPanelView(new LayoutPanel())
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Width = ContentWidth - 2 * ButtonWidth
                };
            // The text block lives in the center panel only while the value is visible; the
            // ValueVisible handler adds or removes it later.
            if (ValueVisible)
            {
                m_Part_CenterLayoutPanel.AddChild(m_Part_TextBlock);
            }

            // The decrease button sits at the left edge and the increase button at the right.
            m_Part_DecreaseImage = new ImageView(new Image())
            {
                ImageStretch = DecreaseButtonStretch.IsStretch(),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            // The image view must exist before this assignment, because the setter writes its
            // Source.
            DecrementImageResource = HmiResourcesManager.Current.GetImageResource(DecreaseButtonSource);

            // A non-null resource is sized through OnPropertyChanged; for a null one the size is
            // set here directly.
            if (DecrementImageResource == null)
            {
                UpdateImageSize(m_Part_DecreaseImage, ButtonWidth, ContentHeight, DecrementImageResource,
                    DecreaseButtonStretch, ImageRotation.Degrees0);
            }

            m_Part_IncreaseImage = new ImageView(new Image())
            {
                ImageStretch = IncreaseButtonStretch.IsStretch(),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
            };

            IncrementImageResource = HmiResourcesManager.Current.GetImageResource(IncreaseButtonSource);

            if (IncrementImageResource == null)
            {
                UpdateImageSize(m_Part_IncreaseImage, ButtonWidth, ContentHeight, IncrementImageResource,
                    IncreaseButtonStretch, ImageRotation.Degrees0);
            }

            // The inner panel takes the content size and is centered in the outer panel.
            m_Part_InnerLayoutPanel =
                new LayoutPanelView(new LayoutPanel())
                {
                    Width = ContentWidth,
                    Height = ContentHeight,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
            // Added first so the background is drawn beneath the value and the buttons.
            m_Part_InnerLayoutPanel.AddChild(m_Part_BackgroundRectangle);
            m_Part_InnerLayoutPanel.AddChild(m_Part_CenterLayoutPanel);
            m_Part_InnerLayoutPanel.AddChild(m_Part_IncreaseImage);
            m_Part_InnerLayoutPanel.AddChild(m_Part_DecreaseImage);

            // The outer panel carries the gadget's position and full size.
            m_Part_OuterLayoutPanel = new LayoutPanelView(new LayoutPanel())
            {
                Top = Top,
                Left = Left,
                Height = Height,
                Width = Width,
            };
            m_Part_OuterLayoutPanel.AddChild(m_Part_BorderRectangle);
            m_Part_OuterLayoutPanel.AddChild(m_Part_InnerLayoutPanel);

            // Name and tooltip are copied as metadata and kept current by
            // OnWrappedItemPropertyChanged.
            m_Part_OuterLayoutPanel.GadgetName = "analogsetter";
            m_Part_OuterLayoutPanel.MetadataName = Name;
            m_Part_OuterLayoutPanel.MetadataTooltip = Tooltip;

            View = m_Part_OuterLayoutPanel;

            // Without a variable link, m_ValueVariable stays null, and every action built later
            // gets a null variable reference.
            var variableLink = GadgetProperties.VariableProperty.Get(WrappedItem);
            if (variableLink != null)
            {
                m_ValueVariable = new LinkedVariable(GadgetProperties.VariableProperty, variableLink, true);
            }
            else
            {
                m_ValueVariable = null;
            }
        }

        /// <summary>
        /// Builds the input action for the center value, with range 0 to 100 and step 1 wherever
        /// MinValue, MaxValue or StepValue is unset, and Int passed as the last argument; it fires
        /// on a left press.
        /// </summary>
        IInputSetValueAction CreateAnalogValueInputAction(ElementaryType variableType)
        {
            var inputValueAction = CreateAnalogInputActionOrDefault(
                variableType, MinValue ?? 0, MaxValue ?? 100, StepValue ?? 1, ElementaryType.Int);

            inputValueAction.Title = Name;
            inputValueAction.Event = "onLeftDown";

            inputValueAction.VariableReference = m_ValueVariable != null ? m_ValueVariable.Uri : null;

            return inputValueAction;
        }

        /// <summary>
        /// Rebuilds the increase button's action, removing the previous one first so repeated
        /// exports never stack duplicates on the image.
        /// </summary>
        void UpdateIncrementValueAction()
        {
            if (m_Part_IncrementValueAction != null)
            {
                m_Part_IncreaseImage.WrappedItem.Actions.Remove(m_Part_IncrementValueAction);
                m_Part_IncrementValueAction = null;
            }

            if (m_CurrentVariableType.IsBoolVariableType())
            {
                // For bool variables the button sets true only if MaxValue is not 0 and StepValue
                // is exactly 1: a null MaxValue passes, but a null StepValue fails, so StepValue
                // unset gives no action.
                if (MaxValue != 0 && StepValue == 1)
                {
                    m_Part_IncrementValueAction = CreateBoolSetValueAction(true);
                }
            }
            else
            {
                // Numeric variables step upward toward MaxValue (default 100) by StepValue
                // (default 1); the result may be null, which the check below handles.
                m_Part_IncrementValueAction = CreateIncrementNumericalValueActionOrDefault(
                    m_CurrentVariableType, MaxValue ?? 100, StepValue ?? 1, ElementaryType.Int);
            }

            if (m_Part_IncrementValueAction != null)
            {
                m_Part_IncrementValueAction.VariableReference = m_ValueVariable != null ? m_ValueVariable.Uri : null;
                m_Part_IncrementValueAction.Event = "onLeftDown";
                m_Part_IncreaseImage.WrappedItem.Actions.Add(m_Part_IncrementValueAction);
            }
        }

        /// <summary>
        /// Mirror of UpdateIncrementValueAction for the decrease button.
        /// </summary>
        void UpdateDecrementValueAction()
        {
            if (m_Part_DecrementValueAction != null)
            {
                m_Part_DecreaseImage.WrappedItem.Actions.Remove(m_Part_DecrementValueAction);
                m_Part_DecrementValueAction = null;
            }

            if (m_CurrentVariableType.IsBoolVariableType())
            {
                // For bool variables the button sets false only if MinValue is not 1 (null passes)
                // and StepValue is exactly 1.
                if (MinValue != 1 && StepValue == 1)
                {
                    m_Part_DecrementValueAction = CreateBoolSetValueAction(false);
                }
            }
            else
            {
                // Numeric variables step down toward MinValue (default 0) by StepValue (default
                // 1).
                m_Part_DecrementValueAction = CreateDecrementNumericalValueActionOrDefault(
                    m_CurrentVariableType, MinValue ?? 0, StepValue ?? 1, ElementaryType.Int);
            }

            if (m_Part_DecrementValueAction != null)
            {
                m_Part_DecrementValueAction.VariableReference = m_ValueVariable != null ? m_ValueVariable.Uri : null;
                m_Part_DecrementValueAction.Event = "onLeftDown";
                m_Part_DecreaseImage.WrappedItem.Actions.Add(m_Part_DecrementValueAction);
            }
        }

        /// <summary>
        /// Rebuilds the click-to-enter action on the center panel, removing the previous one first.
        /// </summary>
        void UpdateInputValueAction()
        {
            if (m_Part_InputValueAction != null)
            {
                m_Part_CenterLayoutPanel.WrappedItem.Actions.Remove(m_Part_InputValueAction);
                m_Part_InputValueAction = null;
            }

            // Direct entry is offered only for a shown, interactive value of a non-bool type; in
            // every other case the center panel gets no action.
            if (ValueVisible && InteractiveValue && !m_CurrentVariableType.IsBoolVariableType())
            {
                m_Part_InputValueAction = CreateAnalogValueInputAction(m_CurrentVariableType);
            }

            if (m_Part_InputValueAction != null)
            {
                // Title, variable reference and event are set again here after
                // CreateAnalogValueInputAction set them.
                m_Part_InputValueAction.Title = Name;
                m_Part_InputValueAction.VariableReference = m_ValueVariable != null ? m_ValueVariable.Uri : null;
                m_Part_InputValueAction.Event = "onLeftDown";
                m_Part_CenterLayoutPanel.WrappedItem.Actions.Add(m_Part_InputValueAction);
            }
        }

        /// <summary>
        /// Syncs the parts with one changed gadget property; each test is independent, and the base
        /// handler runs first.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            if (propertyName.Equals(ItemProperties.NameProperty.Name))
            {
                m_Part_OuterLayoutPanel.MetadataName = Name;
            }

            if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
            {
                m_Part_OuterLayoutPanel.MetadataTooltip = Tooltip;
            }

            if (propertyName.Equals(GadgetProperties.BackgroundProperty.Name))
            {
                m_Part_BackgroundRectangle.Fill = GetBrush(Background);
            }

            if (propertyName.Equals(GadgetProperties.BorderColorProperty.Name))
            {
                m_Part_BorderRectangle.Fill = GetBrush(BorderColor);
            }

            // Border thickness changes the content size, so the inner panel, both buttons and the
            // center width are all recomputed from it.
            if (propertyName.Equals(GadgetProperties.BorderThicknessProperty.Name))
            {
                m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
                m_Part_InnerLayoutPanel.Width = ContentWidth;
                m_Part_InnerLayoutPanel.Height = ContentHeight;

                UpdateImageSize(m_Part_DecreaseImage, ButtonWidth, ContentHeight, DecrementImageResource,
                    DecreaseButtonStretch, ImageRotation.Degrees0);

                UpdateImageSize(m_Part_IncreaseImage, ButtonWidth, ContentHeight, IncrementImageResource,
                    IncreaseButtonStretch, ImageRotation.Degrees0);

                m_Part_CenterLayoutPanel.Width = ContentWidth - 2 * ButtonWidth;
            }

            if (propertyName.Equals(GadgetProperties.CornerRadiusProperty.Name))
            {
                m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;
                m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
            }

            // A new width changes ContentWidth and thus ButtonWidth, so every derived size follows
            // and the background radius is reapplied.
            if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
            {
                m_Part_OuterLayoutPanel.Width = Width;

                m_Part_InnerLayoutPanel.Width = ContentWidth;
                m_Part_InnerLayoutPanel.Height = ContentHeight;

                UpdateImageSize(m_Part_DecreaseImage, ButtonWidth, ContentHeight, DecrementImageResource,
                    DecreaseButtonStretch, ImageRotation.Degrees0);

                UpdateImageSize(m_Part_IncreaseImage, ButtonWidth, ContentHeight, IncrementImageResource,
                    IncreaseButtonStretch, ImageRotation.Degrees0);

                m_Part_CenterLayoutPanel.Width = ContentWidth - 2 * ButtonWidth;

                m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
            }

            // Same as the width case, with both corner radii reapplied.
            if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
            {
                m_Part_OuterLayoutPanel.Height = Height;

                m_Part_InnerLayoutPanel.Width = ContentWidth;
                m_Part_InnerLayoutPanel.Height = ContentHeight;

                UpdateImageSize(m_Part_DecreaseImage, ButtonWidth, ContentHeight, DecrementImageResource,
                    DecreaseButtonStretch, ImageRotation.Degrees0);

                UpdateImageSize(m_Part_IncreaseImage, ButtonWidth, ContentHeight, IncrementImageResource,
                    IncreaseButtonStretch, ImageRotation.Degrees0);

                m_Part_CenterLayoutPanel.Width = ContentWidth - 2 * ButtonWidth;

                m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;
                m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
            }

            if (propertyName.Equals(GadgetProperties.TopProperty.Name))
            {
                m_Part_OuterLayoutPanel.Top = Top;
            }

            if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
            {
                m_Part_OuterLayoutPanel.Left = Left;
            }

            if (propertyName.Equals(GadgetProperties.FontSizeProperty.Name))
            {
                m_Part_TextBlock.FontSize = FontSize;
            }

            if (propertyName.Equals(GadgetProperties.FontFamilyProperty.Name))
            {
                m_Part_TextBlock.FontFamily = HmiGraphicTemplateManager.Current.GetFontFamily(FontFamily);
            }

            if (propertyName.Equals(GadgetProperties.BoldTextProperty.Name))
            {
                m_Part_TextBlock.FontWeight = BoldText ? FontWeights.Bold : FontWeights.Normal;
            }

            if (propertyName.Equals(GadgetProperties.ItalicTextProperty.Name))
            {
                m_Part_TextBlock.FontStyle = ItalicText ? FontStyles.Italic : FontStyles.Normal;
            }

            if (propertyName.Equals(GadgetProperties.ForegroundProperty.Name))
            {
                m_Part_TextBlock.Color = GetBrush(Foreground);
            }

            // Any change to the format inputs refreshes both the editor preview and the exported
            // format string, keeping the two in agreement.
            if (propertyName.Equals(GadgetProperties.FormatProperty.Name) ||
                propertyName.Equals(GadgetProperties.UnitProperty.Name) ||
                propertyName.Equals(GadgetProperties.TextProperty.Name) ||
                propertyName.Equals(GadgetProperties.AutomatedSpacesProperty.Name))
            {
                m_Part_TextBlock.Text = ValuePreview;
                m_Part_TextEvaluator.StringFormat = HmiTemplateExportHelpers.CombineFormattingString(Text,
                    HmiTemplateExportHelpers.CreateCFormattingString(Format), Unit, AutomatedSpaces);
            }

            // Showing or hiding the value switches ButtonWidth between a quarter and a half of
            // ContentWidth, so buttons and center are resized before the text block is moved.
            if (propertyName.Equals(GadgetProperties.ValueVisibleProperty.Name))
            {
                m_Part_TextBlock.Text = ValuePreview;

                UpdateImageSize(m_Part_DecreaseImage, ButtonWidth, ContentHeight, DecrementImageResource,
                    DecreaseButtonStretch, ImageRotation.Degrees0);

                UpdateImageSize(m_Part_IncreaseImage, ButtonWidth, ContentHeight, IncrementImageResource,
                    IncreaseButtonStretch, ImageRotation.Degrees0);

                m_Part_CenterLayoutPanel.Width = ContentWidth - 2 * ButtonWidth;

                if (ValueVisible)
                {
                    m_Part_CenterLayoutPanel.AddChild(m_Part_TextBlock);
                    // Puts back a center panel that a previous export with the value hidden took
                    // out of the inner panel.
                    RestoreCenterLayoutPanel();
                }
                else
                {
                    m_Part_CenterLayoutPanel.RemoveChild(m_Part_TextBlock);
                }
            }

            if (propertyName.Equals(GadgetProperties.VerticalAlignmentProperty.Name))
            {
                m_Part_TextBlock.VerticalAlignment = VerticalAlignment;
            }

            if (propertyName.Equals(GadgetProperties.HorizontalAlignmentProperty.Name))
            {
                m_Part_TextBlock.HorizontalAlignment = HorizontalAlignment;
            }

            // Resolving through the setter also replaces the image subscription.
            if (propertyName.Equals(GadgetProperties.DecreaseButtonSourceProperty.Name))
            {
                DecrementImageResource = HmiResourcesManager.Current.GetImageResource(DecreaseButtonSource);
            }

            // Stretch mode changes both the image's stretch flag and its computed size.
            if (propertyName.Equals(GadgetProperties.DecreaseButtonStretchProperty.Name))
            {
                m_Part_DecreaseImage.ImageStretch = DecreaseButtonStretch.IsStretch();

                UpdateImageSize(m_Part_DecreaseImage, ButtonWidth, ContentHeight, DecrementImageResource,
                    DecreaseButtonStretch, ImageRotation.Degrees0);
            }

            if (propertyName.Equals(GadgetProperties.IncreaseButtonSourceProperty.Name))
            {
                IncrementImageResource = HmiResourcesManager.Current.GetImageResource(IncreaseButtonSource);
            }

            if (propertyName.Equals(GadgetProperties.IncreaseButtonStretchProperty.Name))
            {
                m_Part_IncreaseImage.ImageStretch = IncreaseButtonStretch.IsStretch();

                UpdateImageSize(m_Part_IncreaseImage, ButtonWidth, ContentHeight, IncrementImageResource,
                    IncreaseButtonStretch, ImageRotation.Degrees0);
            }

            // Rebuilds the linked variable and its type; the actions that depend on them are
            // rebuilt only at the next GetHmiData.
            if (propertyName.Equals(GadgetProperties.VariableProperty.Name))
            {
                var variableLink = GadgetProperties.VariableProperty.Get(WrappedItem);
                if (variableLink != null)
                {
                    m_ValueVariable = new LinkedVariable(GadgetProperties.VariableProperty, variableLink, true);
                }
                else
                {
                    m_ValueVariable = null;
                }

                var currentVariableType = VariableTypeSnapshot;
                if (currentVariableType != m_CurrentVariableType)
                {
                    m_CurrentVariableType = currentVariableType;
                }
            }
        }

        /// <summary>
        /// Handles changes of the view's own properties: a replaced image resource means the
        /// matching button must be resized.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName.Equals(nameof(IncrementImageResource)))
            {
                UpdateImageSize(m_Part_IncreaseImage, ButtonWidth, ContentHeight, IncrementImageResource,
                    IncreaseButtonStretch, ImageRotation.Degrees0);
            }

            if (propertyName.Equals(nameof(DecrementImageResource)))
            {
                UpdateImageSize(m_Part_DecreaseImage, ButtonWidth, ContentHeight, DecrementImageResource,
                    DecreaseButtonStretch, ImageRotation.Degrees0);
            }
        }

        /// <summary>
        /// Integer division: with the value shown, ContentWidth 101 gives buttons of 25 and a
        /// center of 51.
        /// </summary>
        int ButtonWidth => ContentWidth / (ValueVisible ? 4 : 2);

        /// <summary>
        /// Yields exactly two entries, increase first, each tied to the property it came from.
        /// </summary>
        public IEnumerable<RelatedFileInfo> RelatedFiles
        {
            get
            {
                yield return RelatedFileInfo.Create(IncreaseButtonSource, GadgetProperties.IncreaseButtonSourceProperty);
                yield return RelatedFileInfo.Create(DecreaseButtonSource, GadgetProperties.DecreaseButtonSourceProperty);
            }
        }

        /// <summary>
        /// Yields the linked variable when one exists, otherwise nothing.
        /// </summary>
        public IEnumerable<LinkedVariable> LinkedVariables
        {
            get
            {
                if (m_ValueVariable != null)
                {
                    yield return m_ValueVariable;
                }
            }
        }

        /// <summary>
        /// Both subscriptions are released before the base teardown so the resources stop writing
        /// into the image parts.
        /// </summary>
        protected override void OnDisposing()
        {
            // dispose subscriptions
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

        #region Private fields


        /// <summary>
        /// Backing fields for IncrementImageResource and DecrementImageResource; assign through the
        /// properties so subscriptions stay in step.
        /// </summary>
        HmiImageResource m_IncrementImageResource;
        HmiImageResource m_DecrementImageResource;


        /// <summary>
        /// Null whenever the gadget has no variable link.
        /// </summary>
        LinkedVariable m_ValueVariable;

        RectangleView m_Part_BorderRectangle;
        RectangleView m_Part_BackgroundRectangle;
        LayoutPanelView m_Part_OuterLayoutPanel;
        LayoutPanelView m_Part_InnerLayoutPanel;
        LayoutPanelView m_Part_CenterLayoutPanel;
        /// <summary>
        /// True only while GetHmiData has taken the center panel out of the inner panel.
        /// </summary>
        bool m_CenterLayoutPanelRemoved;

        TextBlockView m_Part_TextBlock;
        ImageView m_Part_IncreaseImage;
        ImageView m_Part_DecreaseImage;

        TextValueEvaluator m_Part_TextEvaluator;

        /// <summary>
        /// Actions are kept so the next rebuild can remove exactly what it added.
        /// </summary>
        IOnEventVariableAction m_Part_IncrementValueAction;
        IOnEventVariableAction m_Part_DecrementValueAction;
        IInputSetValueAction m_Part_InputValueAction;

        /// <summary>
        /// Handles from AddPropertyChangedHandler; disposed on every resource swap and in
        /// OnDisposing.
        /// </summary>
        IDisposable m_IncrementImageResourceSubscription;
        IDisposable m_DecrementImageResourceSubscription;

        #endregion
    }
}
