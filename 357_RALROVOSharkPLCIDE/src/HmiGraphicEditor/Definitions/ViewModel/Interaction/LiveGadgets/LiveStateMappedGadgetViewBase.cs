/*
 * Base for live gadgets that draw one visual per state. StateMappings reads the definition's
 * mappings or falls back to HmiGraphicStateMappings.Default, and CreateStatePanel turns one
 * mapping into a content-sized panel with an optional background rectangle and then either an
 * image or a text block. TryConvertColor parses the mapping's color strings, giving null instead
 * of throwing on a bad format.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System;
using System.Windows;
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets;

public abstract class LiveStateMappedGadgetViewBase : LinkedLiveGadgetBaseView
{
    #region Constructors

    protected LiveStateMappedGadgetViewBase(GadgetBase definition, object parent, HmiCommissioningContext context) : base(definition, parent, context)
    {
    }

    #endregion

    #region Protected Properties

    protected HmiGraphicStateMappings StateMappings => GadgetProperties.StatesMappingProperty.Get(Definition) ?? HmiGraphicStateMappings.Default;

    #endregion

    #region Methods

    protected LayoutPanelView CreateStatePanel(HmiGraphicStateMapping mapping)
    {
        var stackedElement = new LayoutPanelView
        {
            Width = ContentWidth,
            Height = ContentHeight,
        };
        // The background rectangle is added only when the color string parses and the color is not
        // fully transparent.
        if (TryConvertColor(mapping.BackgroundColor) is Color bgColor && bgColor.A > 0) // Transparent
            stackedElement.AddChild(new RectangleView()
            {
                Fill = GetBrush(bgColor),
                Width = ContentWidth,
                Height = ContentHeight,
                CornerRadius = ContentCappedCornerRadius,
            });
        // An image takes precedence over text: text is shown only when the mapping has no image
        // source or the resource lookup finds nothing.
        if (mapping.ImageSource != null && HmiResourcesManager.Current.GetImageResource(mapping.ImageSource) is {} image)
        {
            var imageView = new ImageView()
            {
                HorizontalAlignment = ImageHorizontalAlignment,
                VerticalAlignment = ImageVerticalAlignment,
                ImageStretch = Stretch.IsStretch(),
                Source = image.Source,
                ShowAlternateText = false,
            };
            UpdateImageSize(imageView, ContentWidth, ContentHeight, image, Stretch, ImageRotation.Degrees0);
            stackedElement.AddChild(imageView);
        }
        else
        {
            // Mapping values override the gadget's own: an unparseable foreground falls back to
            // Foreground, and a null font family falls back to FontFamily.
            var fgColor = TryConvertColor(mapping.ForegroundColor) is Color result ? result : Foreground;
            var textBox = new TextBlockView()
            {
                Text = mapping.Text,
                HorizontalAlignment = HorizontalAlignment,
                VerticalAlignment = VerticalAlignment,
                Color = GetBrush(fgColor),
                FontFamily = HmiGraphicTemplateManager.Current.GetFontFamily(mapping.FontFamily ?? FontFamily),
                FontSize = mapping.FontSize,
                FontWeight = mapping.Bold ? FontWeights.Bold : FontWeights.Normal,
                FontStyle = mapping.Italic ? FontStyles.Italic : FontStyles.Normal,
            };
            stackedElement.AddChild(textBox);
        }
        return stackedElement;
    }

    /// <summary>
    /// Returns a boxed Color or null, so callers test the result with "is Color". Only
    /// FormatException is caught; any other exception from the converter propagates.
    /// </summary>
    protected static object TryConvertColor(string value)
    {
        try
        {
            return ColorConverter.ConvertFromString(value);
        }
        catch (FormatException)
        {
            return null;
        }
    }

    #endregion
}
