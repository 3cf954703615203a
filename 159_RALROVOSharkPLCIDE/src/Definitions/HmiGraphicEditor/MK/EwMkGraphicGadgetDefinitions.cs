/*
 * Defines the palette of graphic gadgets for the HMI editor and the code that turns each placed
 * gadget into a record of the export data model. Each public static field is a gadget definition
 * exported through MEF as IHmiGadgetDefinition, pairing a display name, palette category, icon,
 * type id and view type with an ewMkExport delegate. Each delegate reads the gadget's attached
 * properties, divides positions and sizes by the gadget's grid size, and resolves linked variables
 * through exportParameters.GetVariableLinkHmiOffsetData. The results go through the internal
 * extension methods at the top, which turn offsets into data pointers, alignments into 0/1/2
 * codes, colours into RGB triples and state lists into preset or map arrays. None of the helpers
 * keeps state between calls, so the delegates do not depend on each other or on call order.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;

using RALROVO.HmiData.EmbeddedWizard.MK;
using System.Windows.Media;
using System.ComponentModel.Composition;
using System.Windows;
using System;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using ColorData = RALROVO.HmiData.EmbeddedWizard.MK.ColorData;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Linq;
using FontSize = RALROVO.HmiData.EmbeddedWizard.MK.FontSize;
using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGadgetModel;
using RALROVO.Controls.Wpf;
using IO = System.IO;

/// <summary>
/// Static holder for both the converter extensions and the exported definitions. Static fields are
/// initialised in the order they appear in the text, so a definition may call the helper methods
/// freely but should not read another definition field declared further down, which would still be
/// null at that point.
/// </summary>
public static class EwMkGraphicGadgetDefinitions
{
    /// <summary>
    /// Turns resolved offset data for a linked variable into the export pointer. UID, Offset and
    /// Size are copied one to one into UId, Offset and Length. For example, data with UID 7, Offset
    /// 12 and Size 4 becomes a pointer with UId 7, Offset 12 and Length 4.
    /// </summary>
    internal static DataPointer ToEwMkDataPointer(this Definitions.HmiOffsetData? hmiOffsetData)
    {
        // A null input, which the delegates get for a property with no resolved variable link,
        // yields default(DataPointer) rather than an exception, so every unlinked Value, Min, Max
        // or VisibilityVariable is exported as the type's default pointer.
        return hmiOffsetData is null
            ? default
            : new DataPointer
            {
                UId = hmiOffsetData.UID,
                Offset = hmiOffsetData.Offset,
                Length = hmiOffsetData.Size
            };
    }

    /// <summary>
    /// Encodes horizontal alignment as 0 for Left, 1 for Center and 2 for Right. Stretch, the one
    /// remaining WPF value, falls through the discard arm and is written as 0, the same code as
    /// Left.
    /// </summary>
    internal static uint ToEwMkAlign(this HorizontalAlignment horizontalAlignment)
    {
        return horizontalAlignment switch
        {
            HorizontalAlignment.Center => 1u,
            HorizontalAlignment.Right => 2u,
            _ => 0u
        };
    }

    /// <summary>
    /// Same 0/1/2 scheme for vertical alignment: Top is 0, Center 1, Bottom 2. Stretch falls into
    /// the discard arm and is exported as 0, so it cannot be told apart from Top in the output.
    /// </summary>
    internal static uint ToEwMkAlign(this VerticalAlignment verticalAlignment)
    {
        return verticalAlignment switch
        {
            VerticalAlignment.Center => 1u,
            VerticalAlignment.Bottom => 2u,
            _ => 0u
        };
    }

    /// <summary>
    /// Keeps only the red, green and blue bytes of a WPF colour; the alpha channel is dropped. For
    /// example, ARGB #80FF8000 becomes Red 255, Green 128, Blue 0, and the half transparency is
    /// lost, so a transparent colour exports as a solid one.
    /// </summary>
    internal static ColorData ToColorData(this Color color)
    {
        return new ColorData { Red = color.R, Green = color.G, Blue = color.B };
    }

    /// <summary>
    /// Converts one state mapping into a value and colour pair for integer and bool schedulers.
    /// Colors.White stands for a colour that does not parse. The value is cast to int.
    /// </summary>
    internal static (int value, ColorData color) ToIntValueColorDataTuple(
        this HmiGraphicStateMapping tpgStateMapping)
    {
        // TryConvertToColor is tried on the stored foreground text; on failure the fallback is
        // Colors.White, which ToColorData then exports as Red 255, Green 255, Blue 255.
        var color = (tpgStateMapping.ForegroundColor.TryConvertToColor(out var foregroundColor) ? foregroundColor : Colors.White);
        // The cast to int runs before the tuple is built, so the value written to the presets is
        // whatever the conversion of Value gives, independent of the colour result.
        return ((int)tpgStateMapping.Value, color.ToColorData());
    }

    /// <summary>
    /// Builds the integer preset table used by both the Int and the Bool scheduler. Each mapping
    /// becomes one (value, colour) entry in the same order as the source collection, and duplicate
    /// values are kept as separate entries.
    /// </summary>
    internal static SchedulerPresets ToSchedulerPresets(
        this StateMappings<HmiGraphicStateMapping>? tpgStateMappings)
    {
        // A null mapping collection produces a SchedulerPresets made with its parameterless
        // constructor, leaving Data at whatever that type sets by default; an empty but non-null
        // collection instead gives Data an empty array.
        return tpgStateMappings is not null
            ? new SchedulerPresets
            {
                Data = tpgStateMappings.Select(HmiGraphicStateMapping => HmiGraphicStateMapping.ToIntValueColorDataTuple()).ToArray()
            }
            : new SchedulerPresets();
    }

    /// <summary>
    /// Float counterpart of the integer tuple conversion, used by the real-valued scheduler. The
    /// value is cast to float, and a foreground colour that does not parse falls back to
    /// Colors.White, exported as 255, 255, 255.
    /// </summary>
    internal static (float value, ColorData color) ToFloatValueColorDataTuple(
        this HmiGraphicStateMapping tpgStateMapping)
    {
        // Same colour fallback as the integer version, so both scheduler kinds show an unparseable
        // colour the same way.
        var color = (tpgStateMapping.ForegroundColor.TryConvertToColor(out var foregroundColor) ? foregroundColor : Colors.White);
        return ((float)tpgStateMapping.Value, color.ToColorData());
    }

    /// <summary>
    /// Builds the float preset table for the real scheduler, one (value, colour) entry per mapping,
    /// in source order.
    /// </summary>
    internal static RealSchedulerPresets ToRealSchedulerPresets(
        this StateMappings<HmiGraphicStateMapping>? tpgStateMappings)
    {
        return tpgStateMappings is not null
            ? new RealSchedulerPresets
            {
                Data = tpgStateMappings.Select(HmiGraphicStateMapping => HmiGraphicStateMapping.ToFloatValueColorDataTuple()).ToArray()
            }
            : new RealSchedulerPresets();
    }

    /// <summary>
    /// Converts one gauge segment into a pair of data pointers plus a colour. The From and To ends
    /// are variable links, not numbers, so each is resolved through the export parameters in the
    /// context of the owning gadget and the gadget property that holds the segment list.
    /// </summary>
    internal static (DataPointer from, DataPointer to, ColorData color) ToDataPointerDataPointerColorDataTuple(
        this GaugeSegment gaugeSegment,
        IHmiGadget gadget,
        PropertyDefinitionBase property,
        EwMkDisplayTemplateExportParameters exportParameters)
    {
        // Both ends are resolved separately; if one end has no resolvable link it becomes a
        // default pointer while the other can still be valid, so a segment may come out half
        // linked.
        var from = exportParameters.GetVariableLinkHmiOffsetData(gadget, gaugeSegment.From, property).ToEwMkDataPointer();
        var to = exportParameters.GetVariableLinkHmiOffsetData(gadget, gaugeSegment.To, property).ToEwMkDataPointer();
        // The segment colour is exported as RGB only; any alpha on it is discarded by ToColorData.
        var color = gaugeSegment.Color.ToColorData();
        return (from, to, color);
    }

    /// <summary>
    /// Converts the whole segment list of a gauge. The gadget, the property and the export
    /// parameters are passed through unchanged to each segment so every From and To link is looked
    /// up against the same gadget and property.
    /// </summary>
    internal static GaugeSegments ToGaugeSegments(
        this IEnumerable<GaugeSegment>? gaugeSegments,
        IHmiGadget gadget,
        PropertyDefinitionBase property,
        EwMkDisplayTemplateExportParameters exportParameters)
    {
        // A null list yields a GaugeSegments from its parameterless constructor; otherwise Data
        // holds one tuple per segment, in the order the list enumerates them.
        return gaugeSegments is not null
            ? new GaugeSegments
            {
                Data = gaugeSegments
                    .Select(gaugeSegment => gaugeSegment.ToDataPointerDataPointerColorDataTuple(gadget, property, exportParameters))
                    .ToArray()
            }
            : new GaugeSegments();
    }

    /// <summary>
    /// Converts one bar graph limit into a (pointer, colour) pair; the limit value is a linked
    /// variable, resolved like the gauge segment ends.
    /// </summary>
    internal static (DataPointer value, ColorData color) ToDataPointerColorDataTuple(
        this BarGraphLimit barGraphLimit,
        IHmiGadget gadget,
        PropertyDefinitionBase property,
        EwMkDisplayTemplateExportParameters exportParameters)
    {
        // An unresolved link gives a default pointer here too, while the colour is still exported,
        // so the limit keeps its colour even without a usable value.
        var value = exportParameters.GetVariableLinkHmiOffsetData(gadget, barGraphLimit.Value, property).ToEwMkDataPointer();
        var color = barGraphLimit.Color.ToColorData();
        return (value, color);
    }

    /// <summary>
    /// Converts a list of bar graph limits; the bar graph delegates call it once for the under
    /// limits and once for the over limits, each time with its own property, so links are resolved
    /// against the right property.
    /// </summary>
    internal static BarGraphLimits ToBarGraphLimits(
        this IEnumerable<BarGraphLimit>? barGraphLimits,
        IHmiGadget gadget,
        PropertyDefinitionBase property,
        EwMkDisplayTemplateExportParameters exportParameters)
    {
        // Null input gives BarGraphLimits from its parameterless constructor; otherwise each limit
        // maps to one entry in enumeration order.
        return barGraphLimits is not null
            ? new BarGraphLimits
            {
                Data = barGraphLimits
                    .Select(barGraphLimit => barGraphLimit.ToDataPointerColorDataTuple(gadget, property, exportParameters))
                    .ToArray()
            }
            : new BarGraphLimits();
    }

    /// <summary>
    /// Maps the editor's button type onto the export enum of the same name. Text and Image map by
    /// name; every other value, Icon included, takes the discard arm and becomes Icon.
    /// </summary>
    internal static RALROVO.HmiData.EmbeddedWizard.MK.ButtonType ToEwMkButtonType(this ButtonType buttonType)
    {
        return buttonType switch
        {
            ButtonType.Text => RALROVO.HmiData.EmbeddedWizard.MK.ButtonType.Text,
            ButtonType.Image => RALROVO.HmiData.EmbeddedWizard.MK.ButtonType.Image,
            _ => RALROVO.HmiData.EmbeddedWizard.MK.ButtonType.Icon
        };
    }

    /// <summary>
    /// Derives the image path stored in the export from a resource item reference. The result is
    /// null when the reference or its Element is null, and otherwise is built from the file name
    /// alone.
    /// </summary>
    internal static string? ToEwMkImagePath(this ItemReference? imageSourceReference)
    {
        string? imagePath = null;
        // The property pattern checks both the null-conditional access and the Element for null in
        // one step and binds a non-null element to imageResourceItem.
        if (imageSourceReference?.Element is { } imageResourceItem)
        {
            // The relative source of the resource item is read through its attached property; the
            // path is taken from OriginalString of that Uri, not from any resolved absolute
            // location.
            var relativeSourceUri = HmiResourceItemProperties.RelativeSourceProperty.Get(imageResourceItem);
            // Percent escapes are removed before the name is split, so a stored value such as
            // Images/My%20Logo.png becomes Images/My Logo.png.
            var imageUri = Uri.UnescapeDataString(relativeSourceUri.OriginalString);
            // Only the file name without the last extension is kept: Images/My Logo.png becomes My
            // Logo, and a.b.png becomes a.b. The folder is dropped, so two images with the same
            // file name in different folders end up with the same path.
            var imageUriWithoutExtension = IO.Path.GetFileNameWithoutExtension(imageUri);
            // The file stem is passed with the "/img/{0}" pattern to SH.Format to give the
            // exported path.
            imagePath = RALROVO.Core.Gettext.SH.Format("/img/{0}", imageUriWithoutExtension);
        }
        return imagePath;
    }

    #region Standard gadgets

    /// <summary>
    /// Each field below carries its own Export attribute, so a MEF container that imports
    /// IHmiGadgetDefinition picks up every definition in this class; a field without the attribute
    /// would not be found that way.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition AutoModeIndicator =
        new(
            name: "Auto Mode Indicator",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/autoModeIndicator_16.png"),
            typeId: "ew_AutoModeIndicator",
            type: typeof(AutoModeIndicatorGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // Like every export delegate here, X and Y are the editor's Left and Top divided
                // by the gadget's grid size and then cast to uint, which drops any fraction: Left
                // 45 with grid size 10 gives X = 4.
                var autoModeIndicatorGadget = new AutoModeIndicator
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()
                };

                return autoModeIndicatorGadget;
            }
        );

    /// <summary>
    /// Link button definition; unlike the other buttons it stores no variable pointer but the
    /// position of a target page among the template's editor pages.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition LinkButton =
        new(
            name: "Link Button",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/linkButton_16.png"),
            typeId: "ew_LinkButton",
            type: typeof(LinkButtonGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // The page id stored on the gadget is later compared with each page's Id to find
                // the target page.
                var pageId = EwMkGadgetProperties.PageIdProperty.Get(gadget);
                // The editor pages are copied into an array so they can be walked by index; the
                // index, not the id, is what gets exported.
                var pages = exportParameters.TargetTemplate.EditorPages.ToArray();
                // Index starts at 0, so when no page matches the stored id the button is exported
                // pointing at the first page.
                uint index = 0;

                // The loop counter is unsigned so the matching position can be stored straight
                // into the uint PageId field without a cast.
                for (var loopIndex = 0U; loopIndex < pages.Length; loopIndex++)
                {
                    // The loop does not stop on a match, so if several pages share the id, the
                    // last one wins; with pages whose Ids are a, b, b and pageId b, index ends up
                    // as 2.
                    if (pages[loopIndex]!.Id == pageId)
                    {
                        index = loopIndex;
                    }
                }

                // Width and Height go through the same grid division as X and Y, so a 95-unit
                // width with grid size 10 becomes 9 cells.
                var linkButton = new LinkButton
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    PageId = index,
                    Width = (uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize()),
                    Height = (uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize()),
                    ButtonTypeAndData = new ButtonTypeButtonData
                    {
                        ButtonType = EwMkGadgetProperties.ButtonTypeProperty.Get(gadget).ToEwMkButtonType(),
                        IconId = EwMkGadgetProperties.IconIdProperty.Get(gadget),
                        Text = new TextData { Text = GadgetProperties.TextProperty.Get(gadget) },
                        ImagePath = new TextData { Text = EwMkGadgetProperties.ImageSourceProperty.Get(gadget).ToEwMkImagePath() }
                    }
                };

                return linkButton;
            }
        );

    /// <summary>
    /// Plain button bound to a variable. It shares the ButtonTypeButtonData block with the link and
    /// push buttons, so each of them exports type, icon, text and image path together even though
    /// only the one matching the type is shown.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition Button =
        new(
            name: "Button",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/button_16.png"),
            typeId: "ew_Button",
            type: typeof(ButtonGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // Value points at the variable the button acts on; an unlinked button exports the
                // default pointer.
                var button = new Button
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    Width = (uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize()),
                    Height = (uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize()),
                    ButtonTypeAndData = new ButtonTypeButtonData
                    {
                        ButtonType = EwMkGadgetProperties.ButtonTypeProperty.Get(gadget).ToEwMkButtonType(),
                        IconId = EwMkGadgetProperties.IconIdProperty.Get(gadget),
                        Text = new TextData { Text = GadgetProperties.TextProperty.Get(gadget) },
                        ImagePath = new TextData { Text = EwMkGadgetProperties.ImageSourceProperty.Get(gadget).ToEwMkImagePath() }
                    }
                };

                return button;
            }
        );

    /// <summary>
    /// Setters and clocks below export only position, visibility and one value pointer; their size
    /// is not written, so it is fixed by the gadget type on the receiving side, not by the editor
    /// width and height.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition BarDigitalSetter =
        new(
            name: "Bar Digital Setter",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/barDigitalSetter_16.png"),
            typeId: "ew_BarDigitalSetter",
            type: typeof(BarDigitalSetterGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                var barDigitalSetterGadget = new BarDigitalSetter
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()
                };

                return barDigitalSetterGadget;
            }
        );

    /// <summary>
    /// Same minimal layout as the bar setter: position, visibility link and value link.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition CircleDigitalSetter =
        new(
            name: "Circle Digital Setter",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/circleDigitalSetter_16.png"),
            typeId: "ew_CircleDigitalSetter",
            type: typeof(CircleDigitalSetterGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                var circleDigitalSetterGadget = new CircleDigitalSetter
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()
                };

                return circleDigitalSetterGadget;
            }
        );

    /// <summary>
    /// Fixed-size clock; the 11x11 size appears only in the display name and is not written to the
    /// record.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition AnalogClock11 =
        new(
            name: "Analog Clock 11x11",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/analogClock11_16.png"),
            typeId: "ew_AnalogClock11",
            type: typeof(AnalogClock11GadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                var analogClock11Gadget = new AnalogClock11
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()
                };

                return analogClock11Gadget;
            }
        );

    /// <summary>
    /// Same record shape as the 11x11 clock, distinguished only by the exported type.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition AnalogClock16 =
        new(
            name: "Analog Clock 16x16",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/analogClock16_16.png"),
            typeId: "ew_AnalogClock16",
            type: typeof(AnalogClock16GadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                var analogClock16Gadget = new AnalogClock16
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()
                };

                return analogClock16Gadget;
            }
        );

    /// <summary>
    /// 12-hour clock; the format is chosen by the record type, not by any property.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition DigitalClock12h =
        new(
            name: "Digital Clock 12h",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/digitalClock12h_16.png"),
            typeId: "ew_DigitalClock12h",
            type: typeof(DigitalClock12hGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                var digitalClock12hGadget = new DigitalClock12h
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()
                };

                return digitalClock12hGadget;
            }
        );

    /// <summary>
    /// 24-hour counterpart of the previous definition with the same fields.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition DigitalClock24h =
        new(
            name: "Digital Clock 24h",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/digitalClock24h_16.png"),
            typeId: "ew_DigitalClock24h",
            type: typeof(DigitalClock24hGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                var digitalClock24hGadget = new DigitalClock24h
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()
                };

                return digitalClock24hGadget;
            }
        );

    /// <summary>
    /// Date display with the same fields as the clocks.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition Date =
        new(
            name: "Date",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/date_16.png"),
            typeId: "ew_Date",
            type: typeof(DateGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                var dateGadget = new Date
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()
                };

                return dateGadget;
            }
        );

    /// <summary>
    /// Analog setter with linked range: Min and Max are variable pointers, not constants, so the
    /// range can change at run time.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition VerticalAnalogSetter =
        new(
            name: "Vertical Analog Setter",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/verticalAnalogSetter_16.png"),
            typeId: "ew_VerticalAnalogSetter",
            type: typeof(VerticalAnalogSetterView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // DisplayIcons turns the boolean property into 1 for true and 0 for false, the
                // same bool encoding used for every flag in this class.
                var verticalAnalogSetterGadget = new VerticalAnalogSetter
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                    Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                    DisplayIcons = (uint)(EwMkGadgetProperties.DisplayIconsProperty.Get(gadget) ? 1U : 0U)
                };

                return verticalAnalogSetterGadget;
            }
        );

    /// <summary>
    /// Horizontal twin of the vertical analog setter, with identical fields.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition HorizontalAnalogSetter =
        new(
            name: "Horizontal Analog Setter",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/horizontalAnalogSetter_16.png"),
            typeId: "ew_HorizontalAnalogSetter",
            type: typeof(HorizontalAnalogSetterView),
            ewMkExport: (gadget, exportParameters) =>
            {
                var horizontalAnalogSetterGadget = new HorizontalAnalogSetter
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                    Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                    DisplayIcons = (uint)(EwMkGadgetProperties.DisplayIconsProperty.Get(gadget) ? 1U : 0U)
                };

                return horizontalAnalogSetterGadget;
            }
        );

    /// <summary>
    /// Digital setters carry only a value pointer, with no Min, Max or display flags.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition VerticalDigitalSetter =
        new(
            name: "Vertical Digital Setter",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/verticalDigitalSetter_16.png"),
            typeId: "ew_VerticalDigitalSetter",
            type: typeof(VerticalDigitalSetterGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                var verticalDigitalSetterGadget = new VerticalDigitalSetter
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()
                };

                return verticalDigitalSetterGadget;
            }
        );

    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition HorizontalDigitalSetter =
        new(
            name: "Horizontal Digital Setter",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/horizontalDigitalSetter_16.png"),
            typeId: "ew_HorizontalDigitalSetter",
            type: typeof(HorizontalDigitalSetterGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                var horizontalDigitalSetterGadget = new HorizontalDigitalSetter
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()
                };

                return horizontalDigitalSetterGadget;
            }
        );

    /// <summary>
    /// Temperature setter with linked Min and Max and a DisplayLimits flag.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition TemperatureSetter =
        new(
            name: "Temperature Setter",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/temperatureSetter_16.png"),
            typeId: "ew_TemperatureSetter",
            type: typeof(TemperatureSetterView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // DisplayLimits is 1 when the property is true and 0 when it is false.
                var temperatureSetterGadget = new TemperatureSetter
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                    Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                    DisplayLimits = (uint)(EwMkGadgetProperties.DisplayLimitsProperty.Get(gadget) ? 1U : 0U)
                };

                return temperatureSetterGadget;
            }
        );

    /// <summary>
    /// Indicator that exports only position, visibility and the value pointer.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition RoomTemperatureIndicator =
        new(
            name: "Room Temperature Indicator",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/roomTemperatureIndicator_16.png"),
            typeId: "ew_RoomTemperatureIndicator",
            type: typeof(RoomTemperatureIndicatorGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                var roomTemperatureIndicatorGadget = new RoomTemperatureIndicator
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                };

                return roomTemperatureIndicatorGadget;
            }
        );

    /// <summary>
    /// Static icon: the icon id is written as a constant and no value variable is read.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition IconStatic =
        new(
            name: "Icon Static",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/iconStatic_16.png"),
            typeId: "ew_IconStatic",
            type: typeof(IconStaticGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // Icon takes the raw IconIdProperty value without conversion.
                var iconGadget = new IconStatic
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Icon = EwMkGadgetProperties.IconIdProperty.Get(gadget)
                };

                return iconGadget;
            }
        );

    /// <summary>
    /// Dynamic icon: the shown icon is picked at run time by matching the variable's value against
    /// a table of (value, icon id) pairs.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition IconDynamic =
        new(
            name: "Icon Dynamic",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/iconDynamic_16.png"),
            typeId: "ew_IconDynamic",
            type: typeof(IconDynamicGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // Stays null unless the gadget has a state mapping collection.
                IconMapData? iconMapData = null;

                // The mappings are read once and reused for the whole table.
                var stateMappings = EwMkGadgetProperties.StateMappingsProperty.Get(gadget);
                if (stateMappings is not null)
                {
                    // Each mapping becomes a pair of its value cast to int and its IconId, kept in
                    // source order; with no mapping collection, IconMapData is exported as null.
                    iconMapData = new IconMapData
                    {
                        Map = stateMappings.Select(m => ((int)m.Value, m.IconId)).ToArray()
                    };
                }

                // The table built above is attached last, after position, visibility and value.
                var iconGadget = new IconDynamic
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    IconMapData = iconMapData!
                };

                return iconGadget;
            }
        );

    /// <summary>
    /// Static text laid out vertically, so its extent is the height and its alignment is the
    /// vertical one.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition VerticalText =
        new(
            name: "Vertical Text",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/verticalText_16.png"),
            typeId: "ew_VerticalText",
            type: typeof(VerticalTextGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // Align comes from the vertical alignment, giving 0 for Top or Stretch, 1 for
                // Center and 2 for Bottom; FontSize is copied without conversion and Bold and
                // Italic become 1 or 0.
                var verticalTextGadget = new VerticalText
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Text = new TextData { Text = GadgetProperties.TextProperty.Get(gadget) },
                    Align = GadgetProperties.VerticalAlignmentProperty.Get(gadget).ToEwMkAlign(),
                    FontSize = EwMkGadgetProperties.FontSizeProperty.Get(gadget),
                    Bold = (uint)(GadgetProperties.BoldTextProperty.Get(gadget) ? 1U : 0U),
                    Italic = (uint)(GadgetProperties.ItalicTextProperty.Get(gadget) ? 1U : 0U),
                    Color = EwMkGadgetProperties.ColorProperty.Get(gadget).ToColorData(),
                    Height = (uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize())
                };

                return verticalTextGadget;
            }
        );

    /// <summary>
    /// Static text laid out horizontally; it uses width and the horizontal alignment.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition HorizontalText =
        new(
            name: "Horizontal Text",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/horizontalText_16.png"),
            typeId: "ew_HorizontalText",
            type: typeof(HorizontalTextGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // Align follows the horizontal alignment codes, and Width is the editor width in
                // grid cells.
                var horizontalTextGadget = new HorizontalText
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Text = new TextData { Text = GadgetProperties.TextProperty.Get(gadget) },
                    Align = GadgetProperties.HorizontalAlignmentProperty.Get(gadget).ToEwMkAlign(),
                    FontSize = EwMkGadgetProperties.FontSizeProperty.Get(gadget),
                    Bold = (uint)(GadgetProperties.BoldTextProperty.Get(gadget) ? 1U : 0U),
                    Italic = (uint)(GadgetProperties.ItalicTextProperty.Get(gadget) ? 1U : 0U),
                    Color = EwMkGadgetProperties.ColorProperty.Get(gadget).ToColorData(),
                    Width = (uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize())
                };

                return horizontalTextGadget;
            }
        );

    /// <summary>
    /// Like the vertical text, but the text comes from a linked variable instead of a constant.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition VerticalTextIndicator =
        new(
            name: "Vertical Text Indicator",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/verticalTextIndicator_16.png"),
            typeId: "ew_VerticalTextIndicator",
            type: typeof(VerticalTextIndicatorGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // Value replaces the static Text field; the text styling fields are the same as
                // for the vertical text.
                var verticalTextIndicatorGadget = new VerticalTextIndicator
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    Align = GadgetProperties.VerticalAlignmentProperty.Get(gadget).ToEwMkAlign(),
                    FontSize = EwMkGadgetProperties.FontSizeProperty.Get(gadget),
                    Bold = (uint)(GadgetProperties.BoldTextProperty.Get(gadget) ? 1U : 0U),
                    Italic = (uint)(GadgetProperties.ItalicTextProperty.Get(gadget) ? 1U : 0U),
                    Color = EwMkGadgetProperties.ColorProperty.Get(gadget).ToColorData(),
                    Height = (uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize())
                };

                return verticalTextIndicatorGadget;
            }
        );

    /// <summary>
    /// Horizontal text bound to a variable, matching the horizontal text styling.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition HorizontalTextIndicator =
        new(
            name: "Horizontal Text Indicator",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/horizontalTextIndicator_16.png"),
            typeId: "ew_HorizontalTextIndicator",
            type: typeof(HorizontalTextIndicatorGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // Width in cells and the horizontal alignment code mirror the horizontal text
                // definition.
                var horizontalTextIndicatorGadget = new HorizontalTextIndicator
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    Align = GadgetProperties.HorizontalAlignmentProperty.Get(gadget).ToEwMkAlign(),
                    FontSize = EwMkGadgetProperties.FontSizeProperty.Get(gadget),
                    Bold = (uint)(GadgetProperties.BoldTextProperty.Get(gadget) ? 1U : 0U),
                    Italic = (uint)(GadgetProperties.ItalicTextProperty.Get(gadget) ? 1U : 0U),
                    Color = EwMkGadgetProperties.ColorProperty.Get(gadget).ToColorData(),
                    Width = (uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize())
                };

                return horizontalTextIndicatorGadget;
            }
        );

    #endregion

    #region Standard value gadgets

    /// <summary>
    /// Timer with a linked maximum and a constant step.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition Timer =
        new(
            name: "Timer",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/timer_16.png"),
            typeId: "ew_Timer",
            type: typeof(TimerGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // IncrementBy is cast to uint straight from the property, with no further range
                // check in this code.
                var timer = new Timer
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                    IncrementBy = (uint)EwMkGadgetProperties.IncrementByProperty.Get(gadget)
                };

                return timer;
            }
        );

    /// <summary>
    /// The four value blocks differ only in the exported type; each writes a value pointer, a
    /// horizontal alignment code and a format string.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition ValueBlock4 =
        new(
            name: "Value Block 4",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/valueBlock4_16.png"),
            typeId: "ew_ValueBlock4",
            type: typeof(ValueBlock4GadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // Format is the property text wrapped in a TextData record.
                var valueBlock4 = new ValueBlock4
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    Align = GadgetProperties.HorizontalAlignmentProperty.Get(gadget).ToEwMkAlign(),
                    Format = new TextData { Text = EwMkGadgetProperties.FormatProperty.Get(gadget) },
                };

                return valueBlock4;
            }
        );

    /// <summary>
    /// Same fields as Value Block 4.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition ValueBlock3 =
        new(
            name: "Value Block 3",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/valueBlock3_16.png"),
            typeId: "ew_ValueBlock3",
            type: typeof(ValueBlock3GadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                var valueBlock3 = new ValueBlock3
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    Align = GadgetProperties.HorizontalAlignmentProperty.Get(gadget).ToEwMkAlign(),
                    Format = new TextData { Text = EwMkGadgetProperties.FormatProperty.Get(gadget) }
                };

                return valueBlock3;
            }
        );

    /// <summary>
    /// Same fields as Value Block 4.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition ValueBlock2 =
        new(
            name: "Value Block 2",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/valueBlock2_16.png"),
            typeId: "ew_ValueBlock2",
            type: typeof(ValueBlock2GadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                var valueBlock2 = new ValueBlock2
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    Align = GadgetProperties.HorizontalAlignmentProperty.Get(gadget).ToEwMkAlign(),
                    Format = new TextData { Text = EwMkGadgetProperties.FormatProperty.Get(gadget) }
                };

                return valueBlock2;
            }
        );

    /// <summary>
    /// Same fields as Value Block 4.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition ValueBlock1 =
        new(
            name: "Value Block 1",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/valueBlock1_16.png"),
            typeId: "ew_ValueBlock1",
            type: typeof(ValueBlock1GadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                var valueBlock1 = new ValueBlock1
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    Align = GadgetProperties.HorizontalAlignmentProperty.Get(gadget).ToEwMkAlign(),
                    Format = new TextData { Text = EwMkGadgetProperties.FormatProperty.Get(gadget) }
                };

                return valueBlock1;
            }
        );

    #endregion

    #region Standard value processing gadgets

    /// <summary>
    /// Graph with two optional series, each a value with its own linked Min and Max, a label and a
    /// colour.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition Graph =
        new(
            name: "Graph",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/graph_16.png"),
            typeId: "ew_Graph",
            type: typeof(GraphGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // Series 0 is built only when its value property is set; the check is on the
                // property itself, not on whether the link resolves, so a set but unresolvable
                // link still produces a series with a default pointer.
                GraphData? graph0 =
                    EwMkGadgetProperties.Data0_ValueVariableProperty.Get(gadget) is not null
                        ? new GraphData
                        {
                            Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.Data0_ValueVariableProperty).ToEwMkDataPointer(),
                            Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.Data0_MinVariableProperty).ToEwMkDataPointer(),
                            Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.Data0_MaxVariableProperty).ToEwMkDataPointer(),
                            Label = new TextData { Text = EwMkGadgetProperties.Data0_LabelProperty.Get(gadget) },
                            Color = EwMkGadgetProperties.Data0_ColorProperty.Get(gadget).ToColorData()
                        }
                        : null;

                // Series 1 follows the same rule as series 0, so either series can be present or
                // missing independently.
                GraphData? graph1 =
                    EwMkGadgetProperties.Data1_ValueVariableProperty.Get(gadget) is not null
                        ? new GraphData
                        {
                            Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.Data1_ValueVariableProperty).ToEwMkDataPointer(),
                            Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.Data1_MinVariableProperty).ToEwMkDataPointer(),
                            Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.Data1_MaxVariableProperty).ToEwMkDataPointer(),
                            Label = new TextData { Text = EwMkGadgetProperties.Data1_LabelProperty.Get(gadget) },
                            Color = EwMkGadgetProperties.Data1_ColorProperty.Get(gadget).ToColorData()
                        }
                        : null;

                // A series that was not built is assigned as null to Data0 or Data1.
                var graph = new Graph
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Width = (uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize()),
                    Height = (uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize()),
                    TimeInterval = (uint)EwMkGadgetProperties.TimeInterval.Get(gadget),
                    Data0 = graph0!,
                    Data1 = graph1!
                };

                return graph;
            }
        );

    /// <summary>
    /// Integer scheduler: its presets pair integer values with colours.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition SchedulerInt =
        new(
            name: "Scheduler Int",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/schedulerInt_16.png"),
            typeId: "ew_SchedulerInt",
            type: typeof(SchedulerIntGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // SchedulerPresets comes from the integer tuple conversion; a null mapping
                // collection leaves the presets with no data supplied from this code.
                var schedulerGadget = new SchedulerInt
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    SchedulerPresets = EwMkGadgetProperties.IntTpgStateMappingsProperty.Get(gadget).ToSchedulerPresets()
                };

                return schedulerGadget;
            }
        );

    /// <summary>
    /// Bool scheduler: it reuses the integer presets, so its states are stored with int-cast
    /// values.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition SchedulerBool =
        new(
            name: "Scheduler Bool",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/schedulerBool_16.png"),
            typeId: "ew_SchedulerBool",
            type: typeof(SchedulerBoolGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // Only the mapping property differs from the integer scheduler.
                var schedulerGadget = new SchedulerBool
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    SchedulerPresets = EwMkGadgetProperties.BoolTpgStateMappingsProperty.Get(gadget).ToSchedulerPresets()
                };

                return schedulerGadget;
            }
        );

    /// <summary>
    /// Real scheduler: adds a linked range and a format string, and its presets use float values.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition SchedulerReal =
        new(
            name: "Scheduler Real",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/schedulerReal_16.png"),
            typeId: "ew_SchedulerReal",
            type: typeof(SchedulerRealGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // RealSchedulerPresets is the float variant, so preset values are not cut to
                // integers.
                var schedulerGadget = new SchedulerReal
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                    Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                    Format = new TextData { Text = EwMkGadgetProperties.FormatProperty.Get(gadget) },
                    RealSchedulerPresets = EwMkGadgetProperties.RealTpgStateMappingsProperty.Get(gadget).ToRealSchedulerPresets()
                };

                return schedulerGadget;
            }
        );

    /// <summary>
    /// Static image sized in grid cells; the picture is referenced by its derived path.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition Image =
        new(
            name: "Image",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/image_16.png"),
            typeId: "ew_Image",
            type: typeof(ImageGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // ImagePath is null inside its TextData when no image resource is referenced.
                var image = new Image
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Width = (uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize()),
                    Height = (uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize()),
                    ImagePath = new TextData { Text = EwMkGadgetProperties.ImageSourceProperty.Get(gadget).ToEwMkImagePath() }
                };

                return image;
            }
        );

    /// <summary>
    /// Gauge whose 18x14 size is named only in the display name; the segments are coloured ranges
    /// between two linked values.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition Gauge18 =
        new(
            name: "Gauge 18x14",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/gauge18_16.png"),
            typeId: "ew_Gauge18",
            type: typeof(Gauge18GadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // Segments passes GaugeSegmentsProperty both as the data source and as the
                // property context, so every From and To link is resolved against that property.
                var gauge = new Gauge18
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                    Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                    Segments = EwMkGadgetProperties.GaugeSegmentsProperty.Get(gadget).ToGaugeSegments(gadget, EwMkGadgetProperties.GaugeSegmentsProperty, exportParameters),
                    BackgroundColor = EwMkGadgetProperties.BackgroundColorProperty.Get(gadget).ToColorData(),
                    DisplayValue = (uint)(EwMkGadgetProperties.DisplayValueProperty.Get(gadget) ? 1U : 0U),
                    DisplayLimits = (uint)(EwMkGadgetProperties.DisplayLimitsProperty.Get(gadget) ? 1U : 0U)
                };

                return gauge;
            }
        );

    /// <summary>
    /// Same record shape as the 18x14 gauge, told apart only by the exported type.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition Gauge12 =
        new(
            name: "Gauge 12x8",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/gauge12_16.png"),
            typeId: "ew_Gauge12",
            type: typeof(Gauge12GadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // Field set identical to Gauge18, including DisplayValue and DisplayLimits as 1 or
                // 0.
                var gauge = new Gauge12
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                    Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                    Segments = EwMkGadgetProperties.GaugeSegmentsProperty.Get(gadget).ToGaugeSegments(gadget, EwMkGadgetProperties.GaugeSegmentsProperty, exportParameters),
                    BackgroundColor = EwMkGadgetProperties.BackgroundColorProperty.Get(gadget).ToColorData(),
                    DisplayValue = (uint)(EwMkGadgetProperties.DisplayValueProperty.Get(gadget) ? 1U : 0U),
                    DisplayLimits = (uint)(EwMkGadgetProperties.DisplayLimitsProperty.Get(gadget) ? 1U : 0U)
                };

                return gauge;
            }
        );

    /// <summary>
    /// Bar graph with linked range and two lists of coloured limits, one below and one above.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition DynamicBarGraph =
        new(
            name: "Dynamic Bar Graph",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/dynamicBarGraph_16.png"),
            typeId: "ew_DynamicBarGraph",
            type: typeof(DynamicBarGraphGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // The under and over limits each pass their own property as context, so the same
                // link name can resolve differently in the two lists.
                var barGraphGadget = new DynamicBarGraph
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                    Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                    UnderLimits = EwMkGadgetProperties.BarGraphUnderLimitsProperty.Get(gadget).ToBarGraphLimits(gadget, EwMkGadgetProperties.BarGraphUnderLimitsProperty, exportParameters),
                    OverLimits = EwMkGadgetProperties.BarGraphOverLimitsProperty.Get(gadget).ToBarGraphLimits(gadget, EwMkGadgetProperties.BarGraphOverLimitsProperty, exportParameters),
                    Color = EwMkGadgetProperties.ColorProperty.Get(gadget).ToColorData(),
                    BackgroundColor = EwMkGadgetProperties.BackgroundColorProperty.Get(gadget).ToColorData(),
                    Label = new TextData { Text = EwMkGadgetProperties.LabelProperty.Get(gadget) }
                };

                return barGraphGadget;
            }
        );

    /// <summary>
    /// Bipolar bar graph: adds a linked Base value between Min and Max; otherwise the same as the
    /// dynamic bar graph.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition BipolarDynamicBarGraph =
        new(
            name: "Bipolar Dynamic Bar Graph",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/bipolarDynamicBarGraph_16.png"),
            typeId: "ew_BipolarDynamicBarGraph",
            type: typeof(BipolarDynamicBarGraphGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // Base is resolved like Value, Min and Max and becomes a default pointer if
                // unlinked.
                var barGraphGadget = new BipolarDynamicBarGraph
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    Base = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.BaseVariableProperty).ToEwMkDataPointer(),
                    Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                    Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                    UnderLimits = EwMkGadgetProperties.BarGraphUnderLimitsProperty.Get(gadget).ToBarGraphLimits(gadget, EwMkGadgetProperties.BarGraphUnderLimitsProperty, exportParameters),
                    OverLimits = EwMkGadgetProperties.BarGraphOverLimitsProperty.Get(gadget).ToBarGraphLimits(gadget, EwMkGadgetProperties.BarGraphOverLimitsProperty, exportParameters),
                    Color = EwMkGadgetProperties.ColorProperty.Get(gadget).ToColorData(),
                    BackgroundColor = EwMkGadgetProperties.BackgroundColorProperty.Get(gadget).ToColorData(),
                    Label = new TextData { Text = EwMkGadgetProperties.LabelProperty.Get(gadget) }
                };

                return barGraphGadget;
            }
        );

    /// <summary>
    /// Switch button: each state value maps to its own complete button appearance.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition SwitchButton =
        new(
            name: "Switch Button",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/switchButton_16.png"),
            typeId: "ew_SwitchButton",
            type: typeof(SwitchButtonGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // Stays null unless the gadget has button state mappings.
                SwitchButtonMapData? switchButtonMapData = null;

                // Each mapping carries its own button type, icon, text and image.
                var stateMapping = EwMkGadgetProperties.ButtonStateMappingsProperty.Get(gadget);
                if (stateMapping is not null)
                {
                    // Entries are (int value, ButtonTypeButtonData) pairs in source order, and
                    // each image path is derived through ToEwMkImagePath.
                    switchButtonMapData = new SwitchButtonMapData
                    {
                        Map = stateMapping.Select(m => ((int)m.Value, new ButtonTypeButtonData
                        {
                            ButtonType = m.ButtonType.ToEwMkButtonType(),
                            IconId = m.IconId,
                            Text = new TextData { Text = m.Text },
                            ImagePath = new TextData() { Text = m.ImageSource.ToEwMkImagePath() }
                        })).ToArray()
                    };
                }

                // A gadget with no mapping collection exports SwitchButtonMapData as null.
                var switchButton = new SwitchButton
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Width = (uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize()),
                    Height = (uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize()),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    SwitchButtonMapData = switchButtonMapData!
                };

                return switchButton;
            }
        );

    /// <summary>
    /// Dynamic image: an image path is picked at run time by matching the value.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition ImageDynamic =
        new(
            name: "Image Dynamic",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/imageDynamic_16.png"),
            typeId: "ew_ImageDynamic",
            type: typeof(ImageDynamicGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // Stays null unless image mappings exist.
                ImageMapData? imageMapData = null;

                var stateMapping = EwMkGadgetProperties.ImageStateMappingsProperty.Get(gadget);
                if (stateMapping is not null)
                {
                    // Each entry pairs the value cast to int with the path from its image
                    // resource, and a mapping without an image gives a null path.
                    imageMapData = new ImageMapData
                    {
                        Map = stateMapping.Select(m => ((int)m.Value, new TextData { Text = m.ImageSource.ToEwMkImagePath() })).ToArray()
                    };
                }

                // With no mapping collection, ImageMapData is exported as null.
                var imageDynamic = new ImageDynamic
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Width = (uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize()),
                    Height = (uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize()),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    ImageMapData = imageMapData!
                };

                return imageDynamic;
            }
        );

    /// <summary>
    /// Push button with the same fields as Button, and it uses the same palette icon file.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition PushButton =
        new(
            name: "Push Button",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/button_16.png"),
            typeId: "ew_PushButton",
            type: typeof(PushButtonGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // Only the exported type differs from the Button record; the field values are the
                // same.
                var pushButton = new PushButton
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                    Width = (uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize()),
                    Height = (uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize()),
                    ButtonTypeAndData = new ButtonTypeButtonData
                    {
                        ButtonType = EwMkGadgetProperties.ButtonTypeProperty.Get(gadget).ToEwMkButtonType(),
                        IconId = EwMkGadgetProperties.IconIdProperty.Get(gadget),
                        Text = new TextData { Text = GadgetProperties.TextProperty.Get(gadget) },
                        ImagePath = new TextData { Text = EwMkGadgetProperties.ImageSourceProperty.Get(gadget).ToEwMkImagePath() }
                    }
                };

                return pushButton;
            }
        );

    /// <summary>
    /// Info graph showing one series with unit, colours, an icon and text; it shares its palette
    /// icon with Graph.
    /// </summary>
    [Export(typeof(IHmiGadgetDefinition))]
    public static EwMkGraphicGadgetDefinition InfoGraph =
        new(
            name: "Info Graph",
            category: "Embedded Graphic Gadgets/Standard",
            icon: new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/graph_16.png"),
            typeId: "ew_InfoGraph",
            type: typeof(InfoGraphGadgetView),
            ewMkExport: (gadget, exportParameters) =>
            {
                // The data block is built only when the value property is set; its text is read
                // from EwMkGadgetProperties.TextProperty, not from the GadgetProperties one used
                // by the text gadgets.
                InfoGraphData? infoGraphData =
                    EwMkGadgetProperties.VariableProperty.Get(gadget) is not null
                        ? new InfoGraphData
                        {
                            Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                            Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                            Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                            Unit = new TextData { Text = EwMkGadgetProperties.UnitProperty.Get(gadget) },
                            GraphColor = EwMkGadgetProperties.GraphColorProperty.Get(gadget).ToColorData(),
                            TextColor = EwMkGadgetProperties.TextColorProperty.Get(gadget).ToColorData(),
                            Icon = EwMkGadgetProperties.IconIdProperty.Get(gadget),
                            Text = new TextData { Text = EwMkGadgetProperties.TextProperty.Get(gadget) }
                        }
                        : null;

                // Data is null when no value property is set, and TimeInterval is cast to uint as
                // in the graph.
                var infoGraph = new InfoGraph
                {
                    X = (uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize()),
                    Y = (uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize()),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Width = (uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize()),
                    Height = (uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize()),
                    TimeInterval = (uint)EwMkGadgetProperties.TimeInterval.Get(gadget),
                    Data = infoGraphData!
                };

                return infoGraph;
            }
        );

    #endregion
}
