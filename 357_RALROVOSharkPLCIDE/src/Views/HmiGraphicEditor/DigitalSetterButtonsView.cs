/*
 * Builds an editor preview of a row or column of buttons, each tied to one state mapping and to a
 * single linked variable. InitializeView builds the panel with a border rectangle, a background
 * rectangle and a canvas. InsertMappings fills the canvas with one SwitchView per mapping, plus a
 * separator rectangle between neighbours when separators are on. Property changes either resize
 * the existing children in place (UpdateVisibleStates) or clear and rebuild them (RecreateStates).
 * GetHmiData writes the current variable URI into every stored action and evaluator before it
 * returns the panel's HMI element.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    public class DigitalSetterButtonsView : GadgetBaseView, ILinkedVariables, IRelatedFiles
    {
        /// <summary>
        /// State id shown by a button's unpressed content when the evaluator's value matches a
        /// known mapping other than the default one. It is used only with the button bound to the
        /// default mapping.
        /// </summary>
        public const string KNOWN_VALUE = "(KNOWN_VALUE)";
        /// <summary>
        /// State id shown by a non-default button's unpressed content, and the evaluator's fallback
        /// state for those buttons.
        /// </summary>
        public const string DEFAULT_VALUE = "(DEFAULT_VALUE)";

        /// <summary>
        /// Set by InsertMappings when separators were drawn. Decides whether a separator thickness
        /// change can resize the existing children or must rebuild them, and whether GetHmiData has
        /// separator rectangles to remove.
        /// </summary>
        private bool m_HasSeparators;

        protected LayoutPanelView m_Part_LayoutPanel;

        /// <summary>
        /// Every action created by CreateState. Kept so that GetHmiData can write the variable
        /// reference into each one. Cleared on every rebuild.
        /// </summary>
        protected List<IOnEventVariableAction> m_StateChangeActions;

        /// <summary>
        /// Every evaluator created by CreateState, kept for the same reason as m_StateChangeActions
        /// and cleared on every rebuild.
        /// </summary>
        protected List<StateEvaluatorBase> m_StateEvaluators;

        protected LinkedVariable m_ValueVariable;

        /// <summary>
        /// Variable type that the current buttons were built for. A Variable property change
        /// compares it with VariableTypeSnapshot and rebuilds only when the type differs.
        /// </summary>
        protected ElementaryType m_CurrentVariableType;
        CanvasView m_Part_Canvas;

        /// <summary>
        /// Groups the created image elements by their image resource. CreateImageContent fills it,
        /// and InsertMappings clears it before each rebuild.
        /// </summary>
        private Dictionary<HmiImageResource, List<Image>> m_ImageStates;
        RectangleView m_Part_BorderRectangle;
        RectangleView m_Part_BackgroundRectangle;
        /// <summary>
        /// Reads the elementary type from the link in the gadget's Variable property each time it
        /// is accessed, with Uint passed as the last argument to the lookup.
        /// </summary>
        protected ElementaryType VariableTypeSnapshot => GetElementaryTypeForLink(this, GadgetProperties.VariableProperty, ElementaryType.Uint);

        #region Properties

        public HmiGraphicStateMappings StateMappings
        {
            get => GadgetProperties.StatesMappingProperty.Get(WrappedItem);
            set => GadgetProperties.StatesMappingProperty.Set(WrappedItem, value);
        }

        /// <summary>
        /// A missing mapping collection counts as zero states rather than throwing.
        /// </summary>
        public int StateCount => (StateMappings ?? Enumerable.Empty<HmiGraphicStateMapping>()).Count();

        /// <summary>
        /// Number of separator rectangles between buttons, which is one fewer than the number of
        /// states. It is zero when the thickness is not positive or there are fewer than two
        /// states. For example, 4 states with thickness 2 give 3.
        /// </summary>
        public int SeparatorCount
        {
            get
            {
                if (SeparatorThickness <= 0)
                    return 0;

                int stateCount = StateCount;
                if (stateCount <= 1)
                    return 0;

                return stateCount - 1;
            }
        }

        /// <summary>
        /// Caps CornerRadius so that it fits a single button rather than the whole gadget. The
        /// content is split evenly along the orientation axis. For example, a horizontal layout
        /// with ContentWidth 120, ContentHeight 30 and 3 states gives buttons of 40 by 30, so the
        /// radius is at most 30. Max(...,1) avoids dividing by zero when there are no states.
        /// </summary>
        public override int CappedCornerRadius
        {
            get
            {
                int stateCount = System.Math.Max(StateCount, 1);
                // Both flags hold the same value. The width is divided only when the layout is
                // horizontal, and the height only when it is not.
                bool isHorizontal = Orientation, ortogonal = isHorizontal;

                int width = isHorizontal ? ContentWidth / stateCount : ContentWidth;
                int height = ortogonal ? ContentHeight : ContentHeight / stateCount;

                return System.Math.Min(CornerRadius, System.Math.Min(width, height));
            }
        }

        /// <summary>
        /// Same capping as CappedCornerRadius, but it applies to BorderThickness and uses the full
        /// Width and Height instead of the content size.
        /// </summary>
        public override int CappedBorderThickness
        {
            get
            {
                int stateCount = System.Math.Max(StateCount, 1);
                bool isHorizontal = Orientation, ortogonal = isHorizontal;

                int width = isHorizontal ? Width / stateCount : Width;
                int height = ortogonal ? Height : Height / stateCount;

                return System.Math.Min(BorderThickness, System.Math.Min(width, height));
            }
        }

        /// <summary>
        /// Radius for the background and the button rectangles inside the border, reduced by half
        /// the border thickness so that the inner curve follows the outer one. For example, radius
        /// 10 with border 4 gives 8. The result is clamped at 0 and truncated to an int.
        /// </summary>
        public int InnerCornerRadius
        {
            get
            {
                int cornerRadius = CappedCornerRadius;
                int borderThickness = CappedBorderThickness;

                if (cornerRadius > 0 && borderThickness > 0)
                {
                    cornerRadius = (int)System.Math.Max(0d, cornerRadius - borderThickness / 2d);
                }
                return cornerRadius;
            }
        }

        /// <summary>
        /// True is treated as a horizontal row of buttons throughout this class, and false as a
        /// vertical column.
        /// </summary>
        public bool Orientation => GadgetProperties.OrientationProperty.Get(WrappedItem);

        public int SeparatorThickness => GadgetProperties.SeparatorThicknessProperty.Get(WrappedItem);

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new gadget model with the "digitalsetter" name and then goes through the main
        /// constructor.
        /// </summary>
        public DigitalSetterButtonsView(object parent)
            : this(new GadgetBase("digitalsetter"), parent)
        {
        }

        public DigitalSetterButtonsView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
            InitializeView();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The lists, the dictionary and the three part views must exist before InsertMappings
        /// runs, because it clears those lists and adds children to m_Part_Canvas. The variable
        /// type is snapshotted before the buttons are built so that later Variable changes can be
        /// compared against it.
        /// </summary>
        protected override void InitializeView()
        {
            base.InitializeView();

            m_ImageStates = new Dictionary<HmiImageResource, List<Image>>();

            m_StateChangeActions = new List<IOnEventVariableAction>();
            m_StateEvaluators = new List<StateEvaluatorBase>();

            // Falls back to the default mapping set when the gadget has none, so that a new gadget
            // still shows buttons.
            var stateMappings = StateMappings ?? HmiGraphicStateMappings.Default;

            var variableType = m_CurrentVariableType = VariableTypeSnapshot;

            m_Part_LayoutPanel = new LayoutPanelView(new LayoutPanel());
            m_Part_LayoutPanel.MetadataName = Name;
            m_Part_LayoutPanel.GadgetName = "digitalsetterbuttons";
            m_Part_LayoutPanel.Width = Width;
            m_Part_LayoutPanel.Height = Height;

            // The border rectangle stretches to the full panel and is filled with the border
            // color. The background rectangle drawn over it is only ContentWidth by ContentHeight,
            // so the border color shows through wherever the two sizes differ.
            m_Part_BorderRectangle = new RectangleView(new Rectangle());
            m_Part_BorderRectangle.Fill = GetBrush(BorderColor);
            m_Part_BorderRectangle.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_Part_BorderRectangle.VerticalAlignment = VerticalAlignment.Stretch;
            m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;

            var backgroundBrush = GetBrush(Background);

            m_Part_BackgroundRectangle = new RectangleView(new Rectangle());
            m_Part_BackgroundRectangle.Fill = backgroundBrush;
            m_Part_BackgroundRectangle.Width = ContentWidth;
            m_Part_BackgroundRectangle.Height = ContentHeight;
            m_Part_BackgroundRectangle.HorizontalAlignment = HorizontalAlignment.Center;
            m_Part_BackgroundRectangle.VerticalAlignment = VerticalAlignment.Center;
            m_Part_BackgroundRectangle.CornerRadius = InnerCornerRadius;

            m_Part_Canvas = new CanvasView(new Canvas());
            m_Part_Canvas.Width = ContentWidth;
            m_Part_Canvas.Height = ContentHeight;
            m_Part_Canvas.HorizontalAlignment = HorizontalAlignment.Center;
            m_Part_Canvas.VerticalAlignment = VerticalAlignment.Center;

            InsertMappings(stateMappings, variableType, Orientation);

            // Creates m_ValueVariable from the current link. It is read later by GetHmiData and
            // LinkedVariables.
            UpdateValueVariable();

            // The parts are added in this order: border, then background, then the canvas that
            // holds the buttons.
            m_Part_LayoutPanel.AddChild(m_Part_BorderRectangle);
            m_Part_LayoutPanel.AddChild(m_Part_BackgroundRectangle);
            m_Part_LayoutPanel.AddChild(m_Part_Canvas);
            
            m_Part_LayoutPanel.Left = Left;
            m_Part_LayoutPanel.Top = Top;
            m_Part_LayoutPanel.MetadataName = Name;
            m_Part_LayoutPanel.GadgetName = "digitalsetterbuttons";

            View = m_Part_LayoutPanel;
        }

        /// <summary>
        /// Resizes and restyles the existing canvas children without recreating them. It is used
        /// for layout and appearance changes that leave the number and type of buttons unchanged.
        /// </summary>
        protected void UpdateVisibleStates()
        {
            HmiGraphicStateMappings stateMappings = StateMappings ?? HmiGraphicStateMappings.Default;

            UpdateSizes(stateMappings, Orientation);
        }

        /// <summary>
        /// Rebuilds every button from scratch. It is needed when the mappings or the variable type
        /// change, because the evaluators, the actions and the separator count all depend on them.
        /// </summary>
        protected void RecreateStates()
        {
            var variableType = m_CurrentVariableType = VariableTypeSnapshot;

            HmiGraphicStateMappings stateMappings = StateMappings ?? HmiGraphicStateMappings.Default;

            m_Part_Canvas.ClearChildren();

            InsertMappings(stateMappings, variableType, Orientation);
        }

        /// <summary>
        /// Walks the canvas children in the order InsertMappings created them, which is switch,
        /// separator, switch, and so on. It reapplies positions, sizes, brushes, corner radii and
        /// alignments. The order of the children must match the mapping order, or buttons would get
        /// the wrong mapping's image size.
        /// </summary>
        void UpdateSizes(HmiGraphicStateMappings stateMappings, bool horizontal)
        {
            int stateCount = System.Math.Max(1, stateMappings.Count);

            int separatorCount = SeparatorCount;

            int separatorThickness = SeparatorThickness;

            int cornerRadius = InnerCornerRadius;

            var stretch = Stretch;

            int length = Orientation ? ContentWidth : ContentHeight;

            // Shrinks the separators when their total would exceed the available length. For
            // example, 3 separators of thickness 10 along a length of 20 become 20/3 = 6 each.
            if (separatorThickness * SeparatorCount > length)
                separatorThickness = length / SeparatorCount;

            int width;
            int height;

            int contentWidth = ContentWidth;
            int contentHeight = ContentHeight;
            int itrCornerRadius = cornerRadius;
            int itrSeparatorThickness = separatorThickness;
            int overlap_Out;

            // Recomputes the per-button size and the leftover pixels from the possibly reduced
            // separator thickness.
            CalculateSizes(horizontal, contentWidth, contentHeight, stateCount, separatorCount, itrSeparatorThickness, out width, out height, out overlap_Out);

            var contentBrush = GetBrush(Background);
            var borderBrush = GetBrush(BorderColor);

            var imageHorizontalAlignment = ImageHorizontalAlignment;
            var imageVerticalAlignment = ImageVerticalAlignment;

            var horizontalAlign = HorizontalAlignment;
            var verticalAlign = VerticalAlignment;

            int itr;
            int posX = 0;
            int posY = 0;
            int contentItr = 0;
            using (IEnumerator<HmiGraphicStateMapping> mappingsEnumerator = stateMappings.GetEnumerator())
            {

                // The enumerator advances on the first child and on each separator. After a
                // separator, reuse is false, so the switch that follows takes the mapping fetched
                // at the separator instead of skipping one. Each switch therefore stays paired
                // with its own mapping.
                bool reuse = true;

                for (itr = 0; itr < m_Part_Canvas.Children.Count; itr++)
                {
                    HmiGraphicStateMapping currentMapping;
                    if (reuse)
                        currentMapping = mappingsEnumerator.MoveNext() ? mappingsEnumerator.Current : null;
                    else
                        currentMapping = mappingsEnumerator.Current;

                    reuse = true;

                    int posX_temp = posX;
                    int posY_temp = posY;
                    int actualWidth = width;
                    int actualHeight = height;

                    var itrContentBrush = contentBrush;
                    // The button marked as the default state has its unpressed rectangle filled
                    // with its own background color. A color string that cannot be parsed leaves
                    // the gadget background in place.
                    if (currentMapping?.IsDefaultState == true)
                    {
                        try { itrContentBrush = GetBrush((Color)ColorConverter.ConvertFromString(currentMapping.BackgroundColor)); }
                        catch (System.FormatException) { }
                    }


                    RectangleView separator = m_Part_Canvas.Children[itr] as RectangleView;

                    // Separators only move the running position by the clamped thickness. They do
                    // not count toward contentItr, so the corner rounding still applies to the
                    // first and last buttons.
                    if (separator != null)
                    {
                        separator.Left = posX;
                        separator.Top = posY;

                        if (horizontal)
                        {
                            separator.Width = itrSeparatorThickness;
                            separator.Height = height;
                            posX += separatorThickness;
                        }
                        else
                        {
                            separator.Width = width;
                            separator.Height = itrSeparatorThickness;
                            posY += separatorThickness;
                        }

                        separator.Fill = borderBrush;

                        reuse = false;
                        continue;
                    }

                    // Leftover pixels from the integer division are given out one per button,
                    // starting from the first, so that the buttons fill the whole content length.
                    // For example, 97 pixels over 3 buttons gives 33, 32 and 32.
                    if (overlap_Out > 0)
                    {
                        if (horizontal)
                        {
                            actualWidth = actualWidth + 1;
                            posX = posX + 1;
                        }
                        else
                        {
                            actualHeight = actualHeight + 1;
                            posY = posY + 1;
                        }
                        overlap_Out = overlap_Out - 1;
                    }

                    // The step uses the base size. The extra pixel was already added to the
                    // position above, so the next item starts right after this one's enlarged
                    // extent.
                    if (horizontal)
                    {
                        posX += width;
                    }
                    else
                    {
                        posY += height;
                    }

                    SwitchView view = m_Part_Canvas.Children[itr] as SwitchView;

                    if (view != null)
                    {
                        view.Left = posX_temp;
                        view.Top = posY_temp;
                        view.Width = actualWidth;
                        view.Height = actualHeight;

                        var content = view.Content;

                        var visibleContent = content as LayoutPanelView;
                        // Only the content currently shown is reached through view wrappers. The
                        // other states' LayoutPanels are plain HMI data and are updated below
                        // through the data model's own properties.
                        if (visibleContent != null)
                        {
                            visibleContent.Width = actualWidth;
                            visibleContent.Height = actualHeight;

                            for (int insideItr = 0; insideItr < visibleContent.Children.Count; insideItr++)
                            {
                                IHmiElementView element = visibleContent.Children[insideItr];
                                RectangleView rectangle = element as RectangleView;
                                if (rectangle != null)
                                {
                                    rectangle.Fill = itrContentBrush;

                                    rectangle.CornerRadius = GetCornerRadius(contentItr, stateCount, itrCornerRadius);
                                    rectangle.SetCornerRadiusMask(GetCornerRadiusMask(contentItr, stateCount, horizontal));
                                }

                                ImageView image = element as ImageView;
                                if (image != null)
                                {
                                    // The image resource is looked up again for each image, so
                                    // that the stretched size reflects the mapping's current
                                    // image. When there is no mapping, null is passed to the
                                    // stretch helper.
                                    HmiImageResource imageResource = currentMapping != null ? HmiResourcesManager.Current.GetImageResource(currentMapping.ImageSource) : null;
                                    var stretchedSize = GadgetImageStretchHelpers.CalculateSizeForStretch(Stretch, actualWidth, actualHeight, imageResource, ImageRotation.Degrees0);

                                    image.ObjectHeight = actualHeight;
                                    image.ObjectWidth = actualWidth;
                                    image.Width = stretchedSize[0];
                                    image.Height = stretchedSize[1];
                                    image.ImageStretch = GadgetImageStretchHelpers.IsStretch(stretch);
                                    image.HorizontalAlignment = imageHorizontalAlignment;
                                    image.VerticalAlignment = imageVerticalAlignment;
                                }

                                TextBlockView text = element as TextBlockView;
                                if (text != null)
                                {
                                    text.HorizontalAlignment = horizontalAlign;
                                    text.VerticalAlignment = verticalAlign;
                                }
                            }

                            // Applies the same size, corners and alignment to every state panel
                            // except the visible one, so that the change is kept whichever state
                            // is shown at run time. The fill brush is not reapplied here.
                            view.States.Select(state => state.Content).OfType<LayoutPanel>().Where(elem => elem != visibleContent.WrappedItem).ToList().ForEach(
                                panel =>
                                {
                                    panel.Width = actualWidth;
                                    panel.Height = actualHeight;

                                    for (int insideItr = 0; insideItr < panel.Children.Count; insideItr++)
                                    {
                                        HmiElement element = panel.Children[insideItr];
                                        Rectangle rectangle = element as Rectangle;
                                        if (rectangle != null)
                                        {
                                            rectangle.CornerRadius = GetCornerRadius(contentItr, stateCount, itrCornerRadius);
                                            rectangle.CornerRadiusMask = GetCornerRadiusMask(contentItr, stateCount, horizontal);
                                        }

                                        Image image = element as Image;
                                        if (image != null)
                                        {
                                            HmiImageResource imageResource = currentMapping != null ? HmiResourcesManager.Current.GetImageResource(currentMapping.ImageSource) : null;
                                            var stretchedSize = GadgetImageStretchHelpers.CalculateSizeForStretch(Stretch, actualWidth, actualHeight, imageResource, ImageRotation.Degrees0);

                                            image.Width = stretchedSize[0];
                                            image.Height = stretchedSize[1];
                                            image.Stretch = GadgetImageStretchHelpers.IsStretch(stretch) ? HmiData.Stretch.Fill : HmiData.Stretch.None;

                                            image.HorizontalAlignment = imageHorizontalAlignment.ToHmiData();
                                            image.VerticalAlignment = imageVerticalAlignment.ToHmiData();
                                        }

                                        TextBlock text = element as TextBlock;
                                        if (text != null)
                                        {
                                            text.HorizontalAlignment = horizontalAlign.ToHmiData();
                                            text.VerticalAlignment = verticalAlign.ToHmiData();
                                        }
                                    }
                                });
                        }
                    }

                    // Counts only button views, so it matches the index that InsertMappings passed
                    // to CreateState for the same button.
                    contentItr++;
                }
            }
        }

        /// <summary>
        /// Creates one SwitchView per mapping, with a separator rectangle after each button except
        /// the last when separators are on. It clears and refills m_StateEvaluators,
        /// m_StateChangeActions and m_ImageStates. Callers must clear m_Part_Canvas first, because
        /// this method only appends children.
        /// </summary>
        void InsertMappings(HmiGraphicStateMappings stateMappings, ElementaryType variableType, bool horizontal)
        {
            int stateCount = System.Math.Max(1, stateMappings.Count);

            int separatorCount = SeparatorCount;

            int cornerRadius = InnerCornerRadius;

            int separatorThickness = SeparatorThickness;

            int length = Orientation ? ContentWidth : ContentHeight;

            // Uses the same clamping as UpdateSizes, so a rebuild and a resize produce the same
            // geometry.
            if (separatorThickness * SeparatorCount > length)
                separatorThickness = length / SeparatorCount;

            int width;
            int height;
            int overlap;
            int contentWidth = ContentWidth;
            int contentHeight = ContentHeight;
            int itrSeparatorThickness = separatorThickness;
            CalculateSizes(horizontal, contentWidth, contentHeight, stateCount, separatorCount, itrSeparatorThickness, out width, out height, out overlap);

            // Based on the raw thickness, not on SeparatorCount. With a single state and a
            // positive thickness, the flag is set even though no separator is added.
            m_HasSeparators = separatorThickness > 0;

            var contentBrush = GetBrush(Background);
            var borderBrush = GetBrush(BorderColor);

            m_StateEvaluators.Clear();
            m_StateChangeActions.Clear();
            m_ImageStates.Clear();

            int posX = 0;
            int posY = 0;
            int itr = 0;
            foreach (var mapping in stateMappings)
            {
                int itemWidth = width;
                int itemHeight = height;
                int posX_temp = posX;
                int posY_temp = posY;

                // Hands out the pixels left over from the even split one per button, as in
                // UpdateSizes. For example, a width of 101 with two separators of 2 across 3
                // buttons gives 33, 32 and 32.
                if (overlap > 0)
                {
                    if (horizontal)
                    {
                        itemWidth = itemWidth + 1;
                        posX = posX + 1;
                    }
                    else
                    {
                        itemHeight = itemHeight + 1;
                        posY = posY + 1;
                    }
                    overlap = overlap - 1;
                }

                if (horizontal)
                {
                    posX += width;
                }
                else
                {
                    posY += height;
                }

                var stateView = CreateState(stateMappings, mapping, itr, stateCount, posX_temp, posY_temp, itemWidth, itemHeight, horizontal, cornerRadius, borderBrush, contentBrush, variableType, stateMappings.MappingType);
                m_Part_Canvas.AddChild(stateView);

                // itr < separatorCount means that no separator follows the last button. A
                // separatorCount of zero suppresses all separators.
                if (itr < separatorCount)
                {
                    RectangleView separator = new RectangleView(new Rectangle());
                    separator.Left = posX;
                    separator.Top = posY;

                    if (horizontal)
                    {
                        separator.Width = separatorThickness;
                        separator.Height = height;
                        posX += separatorThickness;
                    }
                    else
                    {
                        separator.Width = width;
                        separator.Height = separatorThickness;
                        posY += separatorThickness;
                    }

                    separator.Fill = borderBrush;
                    m_Part_Canvas.AddChild(separator);
                }
                itr++;
            }
        }

        /// <summary>
        /// Builds one button as a Switch with two states. The unset state shows a rectangle in the
        /// gadget background, and the set state shows one in the mapping's BackgroundColor. Each
        /// state also holds the mapping's image or text. The evaluator that picks the state is
        /// registered both on the switch and in m_StateEvaluators.
        /// </summary>
        private SwitchView CreateState(HmiGraphicStateMappings stateMappings, HmiGraphicStateMapping currentMapping, int itr, int count, int posX, int posY, int itemWidth, int itemHeight, bool horizontal, int cornerRadius, SolidColorBrush borderBrush, SolidColorBrush backgroundBrush, ElementaryType variableType, StateMappingType mappingType)
        {
            SwitchView switchView = new SwitchView(new HmiData.Switch());
            switchView.HorizontalAlignment = HorizontalAlignment.Stretch;
            switchView.VerticalAlignment = VerticalAlignment.Stretch;

            switchView.Left = posX;
            switchView.Top = posY;
            switchView.Width = itemWidth;
            switchView.Height = itemHeight;

            string setStateString;
            string unsetStateString;
            StateEvaluatorBase evaluator = CreateStateEvaluator(stateMappings, currentMapping, mappingType, variableType, out setStateString, out unsetStateString);
            m_StateEvaluators.Add(evaluator);
            switchView.WrappedItem.Evaluators.Add(evaluator);

            var button = new LayoutPanel { HorizontalAlignment = HmiData.HorizontalAlignment.Stretch, VerticalAlignment = HmiData.VerticalAlignment.Stretch, Width = itemWidth, Height = itemHeight, Children = { new Rectangle { Fill = backgroundBrush.ToString(), CornerRadius = GetCornerRadius(itr, count, cornerRadius), CornerRadiusMask = GetCornerRadiusMask(itr, count, horizontal), HorizontalAlignment = HmiData.HorizontalAlignment.Stretch, VerticalAlignment = HmiData.VerticalAlignment.Stretch } } };
            var pressedButton = new LayoutPanel { HorizontalAlignment = HmiData.HorizontalAlignment.Stretch, VerticalAlignment = HmiData.VerticalAlignment.Stretch, Width = itemWidth, Height = itemHeight, Children = { new Rectangle { Fill = currentMapping.BackgroundColor, CornerRadiusMask = GetCornerRadiusMask(itr, count, horizontal), CornerRadius = GetCornerRadius(itr, count, cornerRadius), HorizontalAlignment = HmiData.HorizontalAlignment.Stretch, VerticalAlignment = HmiData.VerticalAlignment.Stretch } } };

            // For Mask mappings, the action goes on the unpressed panel, so it runs only while the
            // button shows as unpressed. For other mappings, it goes on the switch itself and runs
            // on any left-down, whichever state is shown.
            IOnEventVariableAction undoStateAction = CreateUnsetStateAction(variableType, currentMapping);
            if (undoStateAction != null)
            {
                undoStateAction.Event = "onLeftDown";
                m_StateChangeActions.Add(undoStateAction);

                if (currentMapping.MappingType == StateMappingType.Mask)
                    button.Actions.Add(undoStateAction);
                else
                    switchView.WrappedItem.Actions.Add(undoStateAction);
            }

            // Only Mask mappings get a second action, on the pressed panel. This lets a click on
            // the pressed content apply a different mask operation.
            if (currentMapping.MappingType == StateMappingType.Mask)
            {
                IOnEventVariableAction setStateAction = CreateSetStateAction(variableType, currentMapping);
                if (setStateAction != null)
                {
                    setStateAction.Event = "onLeftDown";
                    m_StateChangeActions.Add(setStateAction);
                    pressedButton.Actions.Add(setStateAction);
                }
            }

            // Image and text content are exclusive. When ImageSource is set, no text is added,
            // even if the mapping has text.
            if (currentMapping.ImageSource != null)
            {
                // Two separate image elements are created, because one HMI element cannot be a
                // child of both state panels.
                Image defaultContent = CreateImageContent(currentMapping, itemWidth, itemHeight, Stretch, ImageHorizontalAlignment.ToHmiData(), ImageVerticalAlignment.ToHmiData());
                button.Children.Add(defaultContent);

                Image pressedContent = CreateImageContent(currentMapping, itemWidth, itemHeight, Stretch, ImageHorizontalAlignment.ToHmiData(), ImageVerticalAlignment.ToHmiData());
                pressedButton.Children.Add(pressedContent);
            }
            else
            {
                TextBlock pressedContent = CreateTextContent(currentMapping);
                pressedButton.Children.Add(pressedContent);

                TextBlock defaultContent = CreateTextContent(currentMapping);
                button.Children.Add(defaultContent);
            }

            // The first state's id is the unset string and the second's is the set string, both
            // produced by CreateStateEvaluator. The evaluator's output picks between them.
            switchView.States.AddRange(new[]
            {
                new SwitchState { Content = button, State = unsetStateString },
                new SwitchState { Content = pressedButton, State = setStateString }
            });
            switchView.UpdatePreviewState();
            switchView.UpdateContent();

            return switchView;
        }

        /// <summary>
        /// Used only for Mask mappings in CreateState. It passes 0 and the mapping's NopMask to the
        /// mask action, whereas CreateUnsetStateAction passes the AndMask. For Value mappings it
        /// builds the same action as CreateUnsetStateAction.
        /// </summary>
        protected virtual IOnEventVariableAction CreateSetStateAction(ElementaryType variableType, HmiGraphicStateMapping mapping)
        {
            IOnEventVariableAction action = null;

            switch (mapping.MappingType)
            {
                case StateMappingType.Value:
                    // For boolean variables, the action writes true only when the mapping value is
                    // exactly 1. Any other value writes false. The numeric path converts the
                    // decimal value to double, with ElementaryType.Int given as the last argument.
                    if (!variableType.IsBoolVariableType())
                    {
                        action = GadgetBaseView.CreateNumericalSetValueActionOrDefault(variableType, (double)mapping.Value, ElementaryType.Int);
                    }
                    else
                    {
                        action = GadgetBaseView.CreateBoolSetValueAction(mapping.Value == System.Decimal.One);
                    }
                    break;
                case StateMappingType.Mask:
                    // Uses m_CurrentVariableType rather than the variableType parameter. Both are
                    // set from the same snapshot before the buttons are built.
                    action = GadgetBaseView.CreateSetMaskAction(0, mapping.NopMask, m_CurrentVariableType);
                    break;
            }
            return action;
        }

        /// <summary>
        /// For Value mappings, it writes the mapping's value, which makes the button select its own
        /// value. For Mask mappings, it applies the mapping's AndMask and NopMask. Any other
        /// mapping type yields null, and CreateState then attaches nothing.
        /// </summary>
        protected virtual IOnEventVariableAction CreateUnsetStateAction(ElementaryType variableType, HmiGraphicStateMapping mapping)
        {
            IOnEventVariableAction action = null;

            switch (mapping.MappingType)
            {
                case StateMappingType.Value:
                    if (!variableType.IsBoolVariableType())
                    {
                        action = GadgetBaseView.CreateNumericalSetValueActionOrDefault(variableType, (double)mapping.Value, ElementaryType.Int);
                    }
                    else
                    {
                        action = GadgetBaseView.CreateBoolSetValueAction(mapping.Value == System.Decimal.One);
                    }
                    break;
                case StateMappingType.Mask:
                    action = GadgetBaseView.CreateSetMaskAction(mapping.AndMask, mapping.NopMask, m_CurrentVariableType);
                    break;
            }
            return action;
        }

        /// <summary>
        /// Returns the evaluator that shows a button as pressed, and the two state ids it can
        /// produce. The branch follows the collection's mapping type. The set id is always this
        /// mapping's state id. For a non-default button, the unset id is DEFAULT_VALUE, and for the
        /// default button it is KNOWN_VALUE.
        /// </summary>
        protected virtual StateEvaluatorBase CreateStateEvaluator(HmiGraphicStateMappings stateMappings, HmiGraphicStateMapping currentMapping, StateMappingType mappingType, ElementaryType variableType, out string setStateString, out string unsetStateString)
        {
            switch (mappingType)
            {
                case StateMappingType.Value:
                    // For booleans, the unset id is the opposite of this mapping's value. A
                    // mapping with value 1 shows as unpressed on "false", and any other value
                    // shows as unpressed on "true".
                    if (variableType.IsBoolVariableType())
                    {
                        setStateString = StateMappingHelper.GetStateId(currentMapping, variableType, false);
                        unsetStateString = currentMapping.Value != System.Decimal.One ? "true" : "false";

                        return new BoolStateEvaluator { DefaultState = unsetStateString };
                    }
                    else
                    {
                        ValueStateMapping[] mappings = new[] { new ValueStateMapping { Value = currentMapping.Value, State = StateMappingHelper.GetStateId(currentMapping, variableType, false) } };
                        setStateString = StateMappingHelper.GetStateId(currentMapping, variableType, false);
                        unsetStateString = currentMapping.IsDefaultState ? KNOWN_VALUE : DEFAULT_VALUE;

                        // The default button lists every known mapping. Its own value maps to its
                        // id, and any other known value maps to KNOWN_VALUE, which is unpressed. A
                        // value that matches no mapping falls through to its own id. So the
                        // default button shows as pressed for any value that no other button
                        // claims.
                        if (currentMapping.IsDefaultState)
                        {
                            mappings = stateMappings.Where(m => !m.IsUnknownValue).Select(m => new ValueStateMapping { Value = m.Value, State = m.IsDefaultState ? StateMappingHelper.GetStateId(m, variableType, false) : KNOWN_VALUE }).ToArray();
                        }

                        return new IntStateEvaluator { Mappings = mappings, DefaultState = currentMapping.IsDefaultState ? StateMappingHelper.GetStateId(currentMapping, variableType, false) : DEFAULT_VALUE };
                    }
                case StateMappingType.Mask:
                    {
                        // Follows the same scheme as the numeric Value branch, but the entries are
                        // matched by AndMask and NopMask instead of by an exact value.
                        MaskStateMapping[] mappings = System.Array.Empty<MaskStateMapping>();
                        setStateString = StateMappingHelper.GetStateId(currentMapping, variableType, false);
                        unsetStateString = currentMapping.IsDefaultState ? KNOWN_VALUE : DEFAULT_VALUE;

                        if (!currentMapping.IsDefaultState)
                        {
                            mappings = new[] { new MaskStateMapping { AndMask = currentMapping.AndMask, NopMask = currentMapping.NopMask, State = StateMappingHelper.GetStateId(currentMapping, variableType, false) } };
                        }
                        else
                        {
                            mappings = stateMappings.Where(m => !m.IsUnknownValue).Select(m => new MaskStateMapping { AndMask = m.AndMask, NopMask = m.NopMask, State = m.IsDefaultState ? StateMappingHelper.GetStateId(m, variableType, false) : KNOWN_VALUE }).ToArray();
                        }

                        return new IntMaskStateEvaluator { Mappings = mappings, DefaultState = currentMapping.IsDefaultState ? StateMappingHelper.GetStateId(currentMapping, variableType, false) : DEFAULT_VALUE };
                    }
                // Any other mapping type gives no evaluator and null state ids. CreateState still
                // adds the null evaluator and the two states.
                default:
                    setStateString = null;
                    unsetStateString = null;

                    return null;
            }
        }

        private TextBlock CreateTextContent(HmiGraphicStateMapping mapping)
        {
            // Missing per-mapping foreground and font values fall back to the gadget's Foreground
            // and FontFamily. Text alignment uses the gadget's HorizontalAlignment and
            // VerticalAlignment.
            TextBlock text = new TextBlock { Text = mapping.Text, HorizontalAlignment = HorizontalAlignment.ToHmiData(), VerticalAlignment = VerticalAlignment.ToHmiData(), Color = mapping.ForegroundColor ?? Foreground.ToString(), Font = mapping.FontFamily ?? FontFamily, FontSize = mapping.FontSize, Bold = mapping.Bold, Italic = mapping.Italic };
            return text;
        }

        private HmiData.Image CreateImageContent(HmiGraphicStateMapping mapping, int width, int height, GadgetImageStretch stretch, HmiData.HorizontalAlignment horizontalAlignment, HmiData.VerticalAlignment verticalAlignment)
        {
            HmiData.Image image = new HmiData.Image();
            // When the resource lookup returns null, the image gets no Source and is not recorded
            // in m_ImageStates. The stretch helper then receives a null resource.
            HmiImageResource imageResource = HmiResourcesManager.Current.GetImageResource(mapping.ImageSource);
            if (imageResource != null)
            {
                var resourceImages = m_ImageStates.GetCreate(imageResource, () => new List<HmiData.Image>());
                resourceImages.Add(image);
                image.Source = imageResource.Source;
            }

            // Uses the gadget's Stretch property for the size, while the stretch mode below comes
            // from the stretch parameter. Every caller in this class passes Stretch, so the two
            // agree.
            var stretchedSize = GadgetImageStretchHelpers.CalculateSizeForStretch(Stretch, width, height, imageResource, ImageRotation.Degrees0);

            image.Width = stretchedSize[0];
            image.Height = stretchedSize[1];

            image.Stretch = GadgetImageStretchHelpers.IsStretch(stretch) ? HmiData.Stretch.Fill : HmiData.Stretch.None;

            image.HorizontalAlignment = horizontalAlignment;
            image.VerticalAlignment = verticalAlignment;

            return image;
        }

        /// <summary>
        /// Splits the content length evenly across the buttons after subtracting the total
        /// separator length. The other axis is used whole. overlap is the remainder lost to integer
        /// division. For example, a width of 100 with 3 buttons and 2 separators of 2 gives (100 -
        /// 4) / 3 = 32 and overlap 100 - 4 - 96 = 0. count must be at least 1, which both callers
        /// ensure with Max(1, ...).
        /// </summary>
        private static void CalculateSizes(bool horizontal, int contentWidth, int contentHeight, int count, int separatorThickenss, int separatorCount, out int itemWidth, out int itemHeight, out int overlap)
        {
            if (horizontal)
            {
                itemWidth = System.Math.Max(0, contentWidth - (separatorCount * separatorThickenss)) / count;
                itemHeight = System.Math.Max(0, contentHeight);
                overlap = contentWidth - (separatorCount * separatorThickenss) - (count * itemWidth);
            }
            else
            {
                itemWidth = System.Math.Max(0, contentWidth);
                itemHeight = System.Math.Max(0, contentHeight - (separatorCount * separatorThickenss)) / count;
                overlap = contentHeight - (separatorCount * separatorThickenss) - (count * itemHeight);
            }
        }

        /// <summary>
        /// Only the first and last buttons keep the radius, and the middle ones get square corners.
        /// With a single button, index 0 is both first and last, so it gets the radius.
        /// </summary>
        private static int GetCornerRadius(int itr, int count, int cornerRadius) =>
            itr == 0 || itr == (count - 1) ? cornerRadius : 0;

        /// <summary>
        /// Precomputed masks for the first and last button in each orientation. They are built once
        /// and shared by every instance.
        /// </summary>
        private static readonly string m_HorizontalMask_First = RectangleView.CreateCornerRadiusMask(1, 0, 0, 1);
        private static readonly string m_HorizontalMask_Last = RectangleView.CreateCornerRadiusMask(0, 1, 1, 0);

        private static readonly string m_VerticalMask_First = RectangleView.CreateCornerRadiusMask(1, 1, 0, 0);
        private static readonly string m_VerticalMask_Last = RectangleView.CreateCornerRadiusMask(0, 0, 1, 1);

        /// <summary>
        /// Returns null for a single button and for every middle button. Only the two end buttons
        /// get an orientation-specific mask.
        /// </summary>
        private static string GetCornerRadiusMask(int index, int count, bool horizontal)
        {
            if (count > 1)
            {
                if (index == 0)
                {
                    if (horizontal)
                        return m_HorizontalMask_First;

                    return m_VerticalMask_First;
                }

                if (index == (count - 1))
                {
                    if (horizontal)
                        return m_HorizontalMask_Last;

                    return m_VerticalMask_Last;
                }
            }

            return null;
        }

        /// <summary>
        /// Routes each gadget property change to the cheapest update that keeps the preview right.
        /// Position and name only touch the outer panel. Size, corner, border, color, alignment,
        /// orientation and stretch changes resize or restyle the existing buttons. Mapping changes,
        /// and variable changes that alter the type, rebuild the buttons.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            if (GadgetProperties.NameProperty.Name.Equals(propertyName))
            {
                m_Part_LayoutPanel.MetadataName = Name;
            }
            if (GadgetProperties.LeftProperty.Name.Equals(propertyName))
            {
                m_Part_LayoutPanel.Left = Left;
            }
            if (GadgetProperties.TopProperty.Name.Equals(propertyName))
            {
                m_Part_LayoutPanel.Top = Top;
            }
            if (GadgetProperties.WidthProperty.Name.Equals(propertyName))
            {
                m_Part_LayoutPanel.Width = this.Width;

                // UpdateDimensions must run before UpdateVisibleStates, so that ContentWidth and
                // ContentHeight are applied to the canvas and the background before the buttons
                // are laid out again.
                UpdateDimensions();

                UpdateVisibleStates();
            }
            if (GadgetProperties.HeightProperty.Name.Equals(propertyName))
            {
                m_Part_LayoutPanel.Height = this.Height;

                UpdateDimensions();

                UpdateVisibleStates();
            }
            if (GadgetProperties.CornerRadiusProperty.Name.Equals(propertyName))
            {
                // Both rectangles get CappedCornerRadius here, whereas InitializeView and
                // UpdateDimensions give the background InnerCornerRadius.
                m_Part_BackgroundRectangle.CornerRadius = CappedCornerRadius;
                m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;

                UpdateVisibleStates();
            }
            if (GadgetProperties.BorderThicknessProperty.Name.Equals(propertyName))
            {
                UpdateDimensions();

                UpdateVisibleStates();
            }
            if (GadgetProperties.BorderColorProperty.Name.Equals(propertyName))
            {
                m_Part_BorderRectangle.Fill = GetBrush(BorderColor);

                UpdateVisibleStates();
            }
            if (GadgetProperties.BackgroundProperty.Name.Equals(propertyName))
            {
                m_Part_BackgroundRectangle.Fill = GetBrush(Background);

                UpdateVisibleStates();
            }
            if (GadgetProperties.HorizontalAlignmentProperty.Name.Equals(propertyName) || GadgetProperties.VerticalAlignmentProperty.Name.Equals(propertyName))
            {
                UpdateVisibleStates();
            }
            if (GadgetProperties.ImageHorizontalAlignmentProperty.Name.Equals(propertyName) || GadgetProperties.ImageVerticalAlignmentProperty.Name.Equals(propertyName))
            {
                UpdateVisibleStates();
            }
            if (GadgetProperties.StatesMappingProperty.Name.Equals(propertyName))
            {
                RecreateStates();
            }
            if (GadgetProperties.VariableProperty.Name.Equals(propertyName))
            {
                // The linked variable is always refreshed. A rebuild happens only when the
                // elementary type changed, because the actions and evaluators are built for a
                // specific type.
                UpdateValueVariable();

                if (VariableTypeSnapshot != m_CurrentVariableType)
                {
                    RecreateStates();
                }
            }
            if (GadgetProperties.OrientationProperty.Name.Equals(propertyName))
            {
                UpdateVisibleStates();
            }
            if (GadgetProperties.SeparatorThicknessProperty.Name.Equals(propertyName))
            {
                // When separators already exist, they can be resized in place. Otherwise the
                // canvas has no separator rectangles, so the buttons are rebuilt to insert them.
                if (m_HasSeparators)
                {
                    UpdateVisibleStates();
                }
                else
                {
                    RecreateStates();
                }
            }
            if (GadgetProperties.StretchProperty.Name.Equals(propertyName))
            {
                UpdateVisibleStates();
            }
        }

        /// <summary>
        /// Reapplies the corner radii and the content size to the fixed parts. The buttons
        /// themselves are resized here only when separators exist and their total would overflow
        /// the length. The callers follow with UpdateVisibleStates in any case.
        /// </summary>
        void UpdateDimensions()
        {
            m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;
            m_Part_BackgroundRectangle.CornerRadius = InnerCornerRadius;

            m_Part_Canvas.Width = ContentWidth;
            m_Part_Canvas.Height = ContentHeight;

            m_Part_BackgroundRectangle.Width = ContentWidth;
            m_Part_BackgroundRectangle.Height = ContentHeight;

            int length = Orientation ? ContentWidth : ContentHeight;

            if (m_HasSeparators && (SeparatorCount * SeparatorThickness) > length)
                UpdateSizes(StateMappings, Orientation);
        }

        /// <summary>
        /// The actions and evaluators are created without a variable reference. This stamps the
        /// current variable URI on each one, or clears it when no variable is linked, just before
        /// the HMI data is handed out.
        /// </summary>
        public override HmiElement GetHmiData()
        {
            foreach (IOnEventVariableAction action in m_StateChangeActions)
            {
                if (m_ValueVariable != null)
                {
                    action.VariableReference = m_ValueVariable.Uri;
                }
                else
                {
                    action.VariableReference = null;
                }
            }

            foreach (StateEvaluatorBase evaluator in m_StateEvaluators)
            {
                if (m_ValueVariable != null)
                {
                    evaluator.VariableReference = m_ValueVariable.Uri;
                }
                else
                {
                    evaluator.VariableReference = null;
                }
            }

            // Drops separator rectangles left over after the separator count fell to zero, for
            // example when the thickness was set to 0 in place. The index advances only when
            // nothing was removed, because removing a child shifts the next one into the same
            // slot.
            if (m_HasSeparators && SeparatorCount <= 0)
            {
                for (int itr = 0; itr < m_Part_Canvas.Children.Count;)
                {
                    if (m_Part_Canvas.Children[itr] is RectangleView)
                        m_Part_Canvas.RemoveChild(m_Part_Canvas.Children[itr]);
                    else
                        itr++;
                }

                m_HasSeparators = false;
            }

            return m_Part_LayoutPanel.WrappedItem;
        }

        /// <summary>
        /// Creates a new LinkedVariable on every call, or sets the field to null when the Variable
        /// property has no link.
        /// </summary>
        protected virtual void UpdateValueVariable()
        {
            Definitions.HmiLinkBase variableLink = GadgetProperties.VariableProperty.Get(WrappedItem);

            if (variableLink != null)
            {
                m_ValueVariable = new LinkedVariable(GadgetProperties.VariableProperty, variableLink, true);
            }
            else
            {
                m_ValueVariable = null;
            }
        }
        #endregion

        /// <summary>
        /// Yields one entry for each mapping whose image source gives a RelatedFileInfo. OfType
        /// drops the null results, and nothing is yielded when there are no mappings.
        /// </summary>
        public IEnumerable<RelatedFileInfo> RelatedFiles
        {
            get
            {
                var mappings = StateMappings;

                if (mappings != null)
                {
                    foreach (RelatedFileInfo relatedFile in mappings.Select(mapping => RelatedFileInfo.Create(mapping.ImageSource, GadgetProperties.StatesMappingProperty)).OfType<RelatedFileInfo>())
                    {
                        yield return relatedFile;
                    }
                }
            }
        }

        /// <summary>
        /// Yields at most one variable: the gadget's value variable, if linked.
        /// </summary>
        public IEnumerable<LinkedVariable> LinkedVariables
        {
            get
            {
                if (m_ValueVariable != null)
                    yield return m_ValueVariable;
            }
        }
    }
}
