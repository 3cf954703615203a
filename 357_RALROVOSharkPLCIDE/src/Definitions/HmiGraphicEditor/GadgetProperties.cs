/*
 * Defines the property definitions that HMI graphic editor gadgets carry, as static fields of one
 * class. Most fields pair a key, built from this class's full name plus a suffix, with a default
 * value and the flags Persistable, Instance and LocalRootCoercion. Attributes on each field supply
 * the metadata: ItemDefinition, Definition entries naming gadget kinds or a gadget type,
 * StyleableProperty with optional preview parts, value transforms and style change actions given
 * as full method-name strings, and MEF exports for the link properties. A few fields reuse
 * definitions owned by ItemProperties and HmiGadgetBaseProperties. Only UseTargetDeviceRTCProperty
 * has logic: a computed flag that reads and rewrites VariableProperty.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HistoryEngine;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using Color = System.Windows.Media.Color;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Holds only static fields. Most keys start with typeof(GadgetProperties).FullName, so
    /// renaming the class or moving its namespace changes every such key at once. Static
    /// initializers run in textual order. The lambdas in UseTargetDeviceRTCProperty read
    /// VariableProperty and UseTargetDeviceRTCProperty only when they are called, so reordering the
    /// fields does not break them.
    /// </summary>
    public class GadgetProperties
    {
        #region Grouping properties

        /// <summary>
        /// Not a new definition: the field holds the same object as ItemProperties.NameProperty, so
        /// its key and default come from there. Here it gains the StyleableProperty mark and a
        /// Definition for GadgetBase. Id and ParentGroupId do not get the StyleableProperty mark.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        public static readonly PropertyDefinitionBase<string> NameProperty = ItemProperties.NameProperty;

        /// <summary>
        /// The key resolves to
        /// "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetProperties.ParentGroupId",
        /// built from the namespace, the class name and the suffix. A gadget whose value was never
        /// set reports Guid.Empty. It is built with the PropertyDefinitions.DefineSimple factory,
        /// which takes one fewer group of arguments than the SimplePropertyDefinition constructor
        /// used below, and it is typed as the base PropertyDefinitionBase&lt;Guid&gt;.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        public static readonly PropertyDefinitionBase<Guid> ParentGroupIdProperty =
            PropertyDefinitions.DefineSimple<Guid>(
                $"{typeof(GadgetProperties).FullName}.ParentGroupId",
                Guid.Empty,
                null,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Reuses ItemProperties.IdProperty, like NameProperty. Its Definition entries are the
        /// strings "gadgetGrouping" and "gadgetTemplate", not typeof(GadgetBase), so the two kinds
        /// of attachment sit side by side on one field.
        /// </summary>
        [ItemDefinition]
        [Definition("gadgetGrouping")]
        [Definition("gadgetTemplate")]
        public static readonly PropertyDefinitionBase<Guid> IdProperty = ItemProperties.IdProperty;

        /// <summary>
        /// Defaults to true. It is not marked StyleableProperty, so it is kept per instance only,
        /// and it is attached to every GadgetBase through the type-based Definition.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        public static readonly SimplePropertyDefinition<bool> CanBeSelectedProperty =
            new SimplePropertyDefinition<bool>(
                $"{typeof(GadgetProperties).FullName}.CanBeSelected",
                true,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);


        /// <summary>
        /// Defaults to 0, although MinHeightProperty defaults to 20. The definitions do not relate
        /// the two values, so any code that compares them reads two independent properties. Height
        /// and Width are styleable, but Top, Left and ZIndex are not.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        public static readonly SimplePropertyDefinition<int> HeightProperty =
            new SimplePropertyDefinition<int>(
                $"{typeof(GadgetProperties).FullName}.Height",
                0,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Mirrors HeightProperty: int, default 0, styleable, attached to every GadgetBase. With
        /// the defaults, Width 0 sits below MinWidth 20.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        public static readonly SimplePropertyDefinition<int> WidthProperty =
            new SimplePropertyDefinition<int>(
                $"{typeof(GadgetProperties).FullName}.Width",
                0,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to 20 and has no StyleableProperty mark, so position stays per instance while
        /// size can come from a style.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        public static readonly SimplePropertyDefinition<int> TopProperty =
            new SimplePropertyDefinition<int>(
                $"{typeof(GadgetProperties).FullName}.Top",
                20,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to 20 like TopProperty, so with both defaults the pair reads (20, 20). Like
        /// Top, it is not styleable.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        public static readonly SimplePropertyDefinition<int> LeftProperty =
            new SimplePropertyDefinition<int>(
                $"{typeof(GadgetProperties).FullName}.Left",
                20,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to -1, the only negative default among the int properties in this class. Code
        /// reading it should expect -1 on any gadget where it was never set.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        public static readonly SimplePropertyDefinition<int> ZIndexProperty =
            new SimplePropertyDefinition<int>(
                $"{typeof(GadgetProperties).FullName}.ZIndex",
                -1,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to 20, the same as MinHeightProperty. Both are styleable and attached to every
        /// GadgetBase.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        public static readonly SimplePropertyDefinition<int> MinWidthProperty =
            new SimplePropertyDefinition<int>(
                $"{typeof(GadgetProperties).FullName}.MinWidth",
                20,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to 20. This is the only link to HeightProperty by name; the definition itself
        /// enforces no bound on Height.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        public static readonly SimplePropertyDefinition<int> MinHeightProperty =
            new SimplePropertyDefinition<int>(
                $"{typeof(GadgetProperties).FullName}.MinHeight",
                20,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Has the widest Definition list in the class: twenty-four gadget kinds, including image,
        /// rectangle, gadgetTemplate and chart. The default is null, so readers must cope with a
        /// gadget that has no tooltip text at all.
        /// </summary>
        [StyleableProperty]
        [Definition("text")]
        [Definition("button")]
        [Definition("valueindicator")]
        [Definition("analogsetter")]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsettercombobox")]
        [Definition("digitalsetterbuttons")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("tpgreal")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("chart")]
        [Definition("textSetter")]
        [Definition("slider")]
        [Definition("progressBar")]
        [Definition("analogMeter")]
        [Definition("image")]
        [Definition("rectangle")]
        [Definition("gadgetTemplate")]
        [Definition("popup")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<string> TooltipProperty =
            new SimplePropertyDefinition<string>(
                $"{typeof(GadgetProperties).FullName}.Tooltip",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);



        /// <summary>
        /// Its Definition list is TooltipProperty's list without image and gadgetTemplate. The
        /// default is Colors.Transparent. Its preview attribute pairs BackgroundPreviewPart with
        /// 200, the same pair that CornerRadiusProperty also carries.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyPreview(typeof(BackgroundPreviewPart), 200)]
        [Definition("text")]
        [Definition("button")]
        [Definition("rectangle")]
        [Definition("valueindicator")]
        [Definition("analogsetter")]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsettercombobox")]
        [Definition("digitalsetterbuttons")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("tpgreal")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("chart")]
        [Definition("textSetter")]
        [Definition("slider")]
        [Definition("progressBar")]
        [Definition("popup")]
        [Definition("analogMeter")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<Color> BackgroundProperty =
            new SimplePropertyDefinition<Color>(
                $"{typeof(GadgetProperties).FullName}.Background",
                Colors.Transparent,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Attached only to "digitalsettercombobox". It is a second Color alongside
        /// BackgroundProperty with the same Transparent default, kept under its own key so the two
        /// can differ.
        /// </summary>
        [StyleableProperty]
        [Definition("digitalsettercombobox")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<Color> OptionsBackgroundColorProperty =
            new SimplePropertyDefinition<Color>(
                $"{typeof(GadgetProperties).FullName}.OptionsBackgroundColor",
                Colors.Transparent,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Its Definition list is BackgroundProperty's without "rectangle", so a rectangle gadget
        /// has a background but no border colour. The default is Transparent, and
        /// BorderThicknessProperty defaults to 1, so a default border has width but no visible
        /// colour.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyPreview(typeof(BorderPreviewPart), 100)]
        [Definition("text")]
        [Definition("button")]
        [Definition("valueindicator")]
        [Definition("analogsetter")]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsettercombobox")]
        [Definition("digitalsetterbuttons")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("tpgreal")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("chart")]
        [Definition("textSetter")]
        [Definition("slider")]
        [Definition("progressBar")]
        [Definition("popup")]
        [Definition("analogMeter")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<Color> BorderColorProperty =
            new SimplePropertyDefinition<Color>(
                $"{typeof(GadgetProperties).FullName}.BorderColor",
                Colors.Transparent,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Has the same Definition list and the same BorderPreviewPart/100 preview pair as
        /// BorderColorProperty. It defaults to 1, unlike most other int sizes here, which default
        /// to 0 or 20.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyPreview(typeof(BorderPreviewPart), 100)]
        [Definition("text")]
        [Definition("button")]
        [Definition("valueindicator")]
        [Definition("analogsetter")]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsettercombobox")]
        [Definition("digitalsetterbuttons")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("tpgreal")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("chart")]
        [Definition("textSetter")]
        [Definition("slider")]
        [Definition("progressBar")]
        [Definition("popup")]
        [Definition("analogMeter")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<int> BorderThicknessProperty =
            new SimplePropertyDefinition<int>(
                $"{typeof(GadgetProperties).FullName}.BorderThickness",
                1,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        // Set by the gadget sets whose views draw a frame of their own (159); false leaves the frame off
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        public static readonly SimplePropertyDefinition<bool> ShowGadgetBorderProperty =
            new SimplePropertyDefinition<bool>(
                $"{typeof(GadgetProperties).FullName}.ShowGadgetBorder",
                false,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// The only property with two preview attributes, BorderPreviewPart/100 and
        /// BackgroundPreviewPart/200. Its Definition list matches BackgroundProperty's, including
        /// rectangle. It defaults to 6.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyPreview(typeof(BorderPreviewPart), 100)]
        [StyleablePropertyPreview(typeof(BackgroundPreviewPart), 200)]
        [Definition("text")]
        [Definition("button")]
        [Definition("rectangle")]
        [Definition("valueindicator")]
        [Definition("analogsetter")]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsettercombobox")]
        [Definition("digitalsetterbuttons")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("tpgreal")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("chart")]
        [Definition("textSetter")]
        [Definition("slider")]
        [Definition("progressBar")]
        [Definition("popup")]
        [Definition("analogMeter")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<int> CornerRadiusProperty =
            new SimplePropertyDefinition<int>(
                $"{typeof(GadgetProperties).FullName}.CornerRadius",
                6,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// The first of five text-style properties (FontSize, FontFamily, BoldText, ItalicText,
        /// Foreground) that carry the ResetStatesMappingsAction change action. The action is named
        /// by a full string, so the compiler does not track it; renaming the target class or member
        /// leaves this string stale. The eighteen-kind list leaves out chart, slider, analogMeter,
        /// rectangle and image.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyStyleValueChangedAction("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetStyleValueChangedActions.ResetStatesMappingsAction")]
        [Definition("text")]
        [Definition("button")]
        [Definition("valueindicator")]
        [Definition("analogsetter")]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsettercombobox")]
        [Definition("digitalsetterbuttons")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("tpgreal")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("textSetter")]
        [Definition("progressBar")]
        [Definition("popup")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<int> FontSizeProperty =
            new SimplePropertyDefinition<int>(
                $"{typeof(GadgetProperties).FullName}.FontSize",
                12,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// The default is the string "Open Sans". It has the same Definition list and the same
        /// string-named ResetStatesMappingsAction as FontSizeProperty.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyStyleValueChangedAction("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetStyleValueChangedActions.ResetStatesMappingsAction")]
        [Definition("text")]
        [Definition("button")]
        [Definition("valueindicator")]
        [Definition("analogsetter")]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsettercombobox")]
        [Definition("digitalsetterbuttons")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("tpgreal")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("textSetter")]
        [Definition("progressBar")]
        [Definition("popup")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<string> FontFamilyProperty =
            new SimplePropertyDefinition<string>(
                $"{typeof(GadgetProperties).FullName}.FontFamily",
                "Open Sans",
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to false. It has the same kinds and the same change action as the other four
        /// text-style properties.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyStyleValueChangedAction("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetStyleValueChangedActions.ResetStatesMappingsAction")]
        [Definition("text")]
        [Definition("button")]
        [Definition("valueindicator")]
        [Definition("analogsetter")]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsettercombobox")]
        [Definition("digitalsetterbuttons")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("tpgreal")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("textSetter")]
        [Definition("progressBar")]
        [Definition("popup")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<bool> BoldTextProperty =
            new SimplePropertyDefinition<bool>(
                $"{typeof(GadgetProperties).FullName}.BoldText",
                false,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to false and repeats BoldTextProperty's attributes exactly, under its own key.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyStyleValueChangedAction("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetStyleValueChangedActions.ResetStatesMappingsAction")]
        [Definition("text")]
        [Definition("button")]
        [Definition("valueindicator")]
        [Definition("analogsetter")]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsettercombobox")]
        [Definition("digitalsetterbuttons")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("tpgreal")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("textSetter")]
        [Definition("progressBar")]
        [Definition("popup")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<bool> ItalicTextProperty =
            new SimplePropertyDefinition<bool>(
                $"{typeof(GadgetProperties).FullName}.ItalicText",
                false,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to Colors.Transparent, the same default as BackgroundProperty. It is the last
        /// of the five properties that carry ResetStatesMappingsAction.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyStyleValueChangedAction("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetStyleValueChangedActions.ResetStatesMappingsAction")]
        [Definition("text")]
        [Definition("button")]
        [Definition("valueindicator")]
        [Definition("analogsetter")]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsettercombobox")]
        [Definition("digitalsetterbuttons")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("tpgreal")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("textSetter")]
        [Definition("progressBar")]
        [Definition("popup")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<Color> ForegroundProperty =
            new SimplePropertyDefinition<Color>(
                $"{typeof(GadgetProperties).FullName}.Foreground",
                Colors.Transparent,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        #endregion

        /// <summary>
        /// Defaults to null. Its styleable value passes through GadgetStyle.GetTextIfPresent, which
        /// is named by string, the same transform used by ConfirmAlarmReset and
        /// ConfirmAlarmAcknowledge. It is attached to only ten kinds; the digital, tpgbool, tpgint
        /// and alarm kinds are not among them.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyValueTransform("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetStyle.GetTextIfPresent")]
        [Definition("text")]
        [Definition("button")]
        [Definition("valueindicator")]
        [Definition("analogsetter")]
        [Definition("tpgreal")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("textSetter")]
        [Definition("progressBar")]
        [Definition("popup")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<string> TextProperty =
            new SimplePropertyDefinition<string>(
                $"{typeof(GadgetProperties).FullName}.Text",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// The type is System.Windows.VerticalAlignment, through the alias at the top of the file,
        /// which keeps it from clashing with other alignment types in the imported namespaces. The
        /// default is Center. The Definition list matches the text-style properties.
        /// </summary>
        [StyleableProperty]
        [Definition("text")]
        [Definition("button")]
        [Definition("valueindicator")]
        [Definition("analogsetter")]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsettercombobox")]
        [Definition("digitalsetterbuttons")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("tpgreal")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("textSetter")]
        [Definition("progressBar")]
        [Definition("popup")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<VerticalAlignment> VerticalAlignmentProperty =
            new SimplePropertyDefinition<VerticalAlignment>(
                $"{typeof(GadgetProperties).FullName}.VerticalAlignment",
                VerticalAlignment.Center,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// The horizontal counterpart of VerticalAlignmentProperty: WPF HorizontalAlignment through
        /// the alias, default Center, same eighteen kinds.
        /// </summary>
        [StyleableProperty]
        [Definition("text")]
        [Definition("button")]
        [Definition("valueindicator")]
        [Definition("analogsetter")]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsettercombobox")]
        [Definition("digitalsetterbuttons")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("tpgreal")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("textSetter")]
        [Definition("progressBar")]
        [Definition("popup")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<HorizontalAlignment> HorizontalAlignmentProperty =
            new SimplePropertyDefinition<HorizontalAlignment>(
                $"{typeof(GadgetProperties).FullName}.HorizontalAlignment",
                HorizontalAlignment.Center,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Its list differs from the text alignment list. It adds "image" and drops analogsetter,
        /// digitalsetterbuttons and progressBar, so those three have text alignment but no image
        /// alignment. The default is Center.
        /// </summary>
        [StyleableProperty]
        [Definition("text")]
        [Definition("image")]
        [Definition("button")]
        [Definition("valueindicator")]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsettercombobox")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("tpgreal")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("textSetter")]
        [Definition("popup")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<VerticalAlignment> ImageVerticalAlignmentProperty =
            new SimplePropertyDefinition<VerticalAlignment>(
                $"{typeof(GadgetProperties).FullName}.ImageVerticalAlignment",
                VerticalAlignment.Center,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Has the same kinds and the same Center default as ImageVerticalAlignmentProperty, on the
        /// horizontal axis.
        /// </summary>
        [StyleableProperty]
        [Definition("text")]
        [Definition("image")]
        [Definition("button")]
        [Definition("valueindicator")]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsettercombobox")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("tpgreal")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("textSetter")]
        [Definition("popup")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<HorizontalAlignment> ImageHorizontalAlignmentProperty =
            new SimplePropertyDefinition<HorizontalAlignment>(
                $"{typeof(GadgetProperties).FullName}.ImageHorizontalAlignment",
                HorizontalAlignment.Center,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// An ItemReference that defaults to null. Its styleable value passes through
        /// GadgetStyle.TransformDefaultImage, named by string, and it previews through
        /// BackgroundImagePreviewPart with 300. Its list is the image alignment list without
        /// "text".
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyValueTransform("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetStyle.TransformDefaultImage")]
        [StyleablePropertyPreview(typeof(BackgroundImagePreviewPart), 300)]
        [Definition("image")]
        [Definition("button")]
        [Definition("valueindicator")]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsettercombobox")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("tpgreal")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("textSetter")]
        [Definition("popup")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<ItemReference> SourceProperty =
            new SimplePropertyDefinition<ItemReference>(
                $"{typeof(GadgetProperties).FullName}.Source",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Attached only to "image". It defaults to ImageRotation.Degrees0, so an unset rotation
        /// reads as the enum's Degrees0 member and not as a missing value.
        /// </summary>
        [StyleableProperty]
        [Definition("image")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<ImageRotation> SourceRotationProperty =
            new SimplePropertyDefinition<ImageRotation>(
                $"{typeof(GadgetProperties).FullName}.SourceRotation",
                ImageRotation.Degrees0,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Attached only to "image". It defaults to ImageMirror.None; together with
        /// SourceRotationProperty it forms the image-only transform pair.
        /// </summary>
        [StyleableProperty]
        [Definition("image")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<ImageMirror> SourceMirrorProperty =
            new SimplePropertyDefinition<ImageMirror>(
                $"{typeof(GadgetProperties).FullName}.SourceMirror",
                ImageMirror.None,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);



        /// <summary>
        /// Its list is SourceProperty's plus "digitalsetterbuttons", so that kind carries a stretch
        /// mode without a Source. The default is GadgetImageStretch.Stretch, while the decrease and
        /// increase button stretches default to None.
        /// </summary>
        [StyleableProperty]
        [Definition("image")]
        [Definition("button")]
        [Definition("valueindicator")]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsetterbuttons")]
        [Definition("digitalsettercombobox")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("tpgreal")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("textSetter")]
        [Definition("popup")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<GadgetImageStretch> StretchProperty =
            new SimplePropertyDefinition<GadgetImageStretch>(
                $"{typeof(GadgetProperties).FullName}.Stretch",
                GadgetImageStretch.Stretch,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        #region Link properties

        /// <summary>
        /// One of six fields exported through MEF under the contract name
        /// "…TemplateGadgetCombinableLinkProperties" with contract type PropertyDefinitionBase. An
        /// import of that contract receives all six together. The default is null.
        /// UseTargetDeviceRTCProperty below reads and overwrites this value.
        /// </summary>
        [Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.TemplateGadgetCombinableLinkProperties", typeof(PropertyDefinitionBase))]
        [Definition("valueindicator")]
        [Definition("analogsetter")]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsettercombobox")]
        [Definition("digitalsetterbuttons")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("tpgreal")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("gadgetTemplate")]
        [Definition("textSetter")]
        [Definition("slider")]
        [Definition("progressBar")]
        [Definition("popup")]
        [Definition("analogMeter")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<HmiLinkBase> VariableProperty =
            new SimplePropertyDefinition<HmiLinkBase>(
                $"{typeof(GadgetProperties).FullName}.Variable",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// A string, not an HmiLinkBase, yet it is exported under the same link contract. This
        /// works because the contract type is the non-generic PropertyDefinitionBase. It is
        /// attached only to the two dateTime kinds and defaults to null.
        /// </summary>
        [Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.TemplateGadgetCombinableLinkProperties", typeof(PropertyDefinitionBase))]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<string> TimeZoneProperty =
            new SimplePropertyDefinition<string>(
                $"{typeof(GadgetProperties).FullName}.TimeZone",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// An exported link that is attached only to "alarm" and defaults to null. It is kept
        /// separate from the general VariableProperty, which alarm gadgets also carry.
        /// </summary>
        [Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.TemplateGadgetCombinableLinkProperties", typeof(PropertyDefinitionBase))]
        [Definition("alarm")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<HmiLinkBase> AlarmStatusVariableProperty =
            new SimplePropertyDefinition<HmiLinkBase>(
                $"{typeof(GadgetProperties).FullName}.AlarmStatusVariable",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// The alarmpoint counterpart of AlarmStatusVariableProperty: an exported HmiLinkBase
        /// attached only to "alarmpoint", default null.
        /// </summary>
        [Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.TemplateGadgetCombinableLinkProperties", typeof(PropertyDefinitionBase))]
        [Definition("alarmpoint")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<HmiLinkBase> AlarmPointStateVariableProperty =
            new SimplePropertyDefinition<HmiLinkBase>(
                $"{typeof(GadgetProperties).FullName}.AlarmPointStateVariable",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// An exported link for "alarm" only. Unlike VariableProperty, it has no "alarmpoint"
        /// entry.
        /// </summary>
        [Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.TemplateGadgetCombinableLinkProperties", typeof(PropertyDefinitionBase))]
        [Definition("alarm")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<HmiLinkBase> ResetVariableProperty =
            new SimplePropertyDefinition<HmiLinkBase>(
                $"{typeof(GadgetProperties).FullName}.ResetVariable",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// The last of the six exported link definitions; "alarm" only, default null.
        /// </summary>
        [Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.TemplateGadgetCombinableLinkProperties", typeof(PropertyDefinitionBase))]
        [Definition("alarm")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<HmiLinkBase> AcknowledgeVariableProperty =
            new SimplePropertyDefinition<HmiLinkBase>(
                $"{typeof(GadgetProperties).FullName}.AcknowledgeVariable",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// A string for alarm and alarmpoint that passes through GetTextIfPresent like
        /// TextProperty. It is styleable and not exported, so it does not reach importers of the
        /// link contract.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyValueTransform("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetStyle.GetTextIfPresent")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<string> ConfirmAlarmResetProperty =
            new SimplePropertyDefinition<string>(
                $"{typeof(GadgetProperties).FullName}.ConfirmAlarmReset",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Same shape as ConfirmAlarmResetProperty under its own key: string, default null, the
        /// same transform, the same two kinds.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyValueTransform("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetStyle.GetTextIfPresent")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<string> ConfirmAlarmAcknowledgeProperty =
            new SimplePropertyDefinition<string>(
                $"{typeof(GadgetProperties).FullName}.ConfirmAlarmAcknowledge",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to string.Empty, not null as TextProperty does, so readers get an empty string
        /// where no unit was set. Its StyleablePropertyTarget names only "tpgreal", one of its six
        /// Definition kinds.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyTarget("tpgreal")]
        [Definition("valueindicator")]
        [Definition("analogsetter")]
        [Definition("tpgreal")]
        [Definition("textSetter")]
        [Definition("slider")]
        [Definition("progressBar")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<string> UnitProperty =
            new SimplePropertyDefinition<string>(
                $"{typeof(GadgetProperties).FullName}.Unit",
                string.Empty,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to string.Empty. It has three StyleablePropertyTarget entries, tpgreal and the
        /// two dateTime kinds, out of its eight Definition kinds.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyTarget("tpgreal")]
        [StyleablePropertyTarget("dateTimeIndicator")]
        [StyleablePropertyTarget("dateTimeSetter")]
        [Definition("valueindicator")]
        [Definition("analogsetter")]
        [Definition("tpgreal")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("textSetter")]
        [Definition("slider")]
        [Definition("progressBar")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<string> FormatProperty =
            new SimplePropertyDefinition<string>(
                $"{typeof(GadgetProperties).FullName}.Format",
                string.Empty,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to true. It has the same eight kinds as FormatProperty but no
        /// StyleablePropertyTarget attribute.
        /// </summary>
        [StyleableProperty]
        [Definition("valueindicator")]
        [Definition("analogsetter")]
        [Definition("tpgreal")]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        [Definition("textSetter")]
        [Definition("slider")]
        [Definition("progressBar")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<bool> AutomatedSpacesProperty =
            new SimplePropertyDefinition<bool>(
                $"{typeof(GadgetProperties).FullName}.AutomatedSpaces",
                true,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to true. The kinds include tpgbool and tpgint, which do not carry MinValue or
        /// MaxValue.
        /// </summary>
        [StyleableProperty]
        [Definition("analogsetter")]
        [Definition("tpgreal")]
        [Definition("tpgbool")]
        [Definition("tpgint")]
        [Definition("textSetter")]
        [Definition("slider")]
        [Definition("progressBar")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<bool> ValueVisibleProperty =
            new SimplePropertyDefinition<bool>(
                $"{typeof(GadgetProperties).FullName}.ValueVisible",
                true,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Attached only to "analogsetter" and defaults to false.
        /// </summary>
        [StyleableProperty]
        [Definition("analogsetter")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<bool> InteractiveValueProperty =
            new SimplePropertyDefinition<bool>(
                $"{typeof(GadgetProperties).FullName}.InteractiveValue",
                false,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// An ItemReference, default null, with the same string-named TransformDefaultImage
        /// transform as SourceProperty. It is attached to analogsetter and slider.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyValueTransform("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetStyle.TransformDefaultImage")]
        [Definition("analogsetter")]
        [Definition("slider")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<ItemReference> DecreaseButtonSourceProperty =
            new SimplePropertyDefinition<ItemReference>(
                $"{typeof(GadgetProperties).FullName}.DecreaseButtonSource",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to GadgetImageStretch.None, unlike StretchProperty, which defaults to Stretch.
        /// The kinds are analogsetter and slider.
        /// </summary>
        [StyleableProperty]
        [Definition("analogsetter")]
        [Definition("slider")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<GadgetImageStretch> DecreaseButtonStretchProperty =
            new SimplePropertyDefinition<GadgetImageStretch>(
                $"{typeof(GadgetProperties).FullName}.DecreaseButtonStretch",
                GadgetImageStretch.None,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Mirrors DecreaseButtonSourceProperty: the same transform, the same two kinds, default
        /// null.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyValueTransform("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetStyle.TransformDefaultImage")]
        [Definition("analogsetter")]
        [Definition("slider")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<ItemReference> IncreaseButtonSourceProperty =
            new SimplePropertyDefinition<ItemReference>(
                $"{typeof(GadgetProperties).FullName}.IncreaseButtonSource",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Mirrors DecreaseButtonStretchProperty, with default None.
        /// </summary>
        [StyleableProperty]
        [Definition("analogsetter")]
        [Definition("slider")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<GadgetImageStretch> IncreaseButtonStretchProperty =
            new SimplePropertyDefinition<GadgetImageStretch>(
                $"{typeof(GadgetProperties).FullName}.IncreaseButtonStretch",
                GadgetImageStretch.None,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// A nullable double. The int literal 0 converts implicitly to double?, giving 0.0, and
        /// readers must also handle null. With the MaxValue default, the unset range is 0.0 to
        /// 100.0.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyTarget("tpgreal")]
        [Definition("analogsetter")]
        [Definition("progressBar")]
        [Definition("analogMeter")]
        [Definition("textSetter")]
        [Definition("slider")]
        [Definition("tpgreal")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<double?> MinValueProperty =
            new SimplePropertyDefinition<double?>(
                $"{typeof(GadgetProperties).FullName}.MinValue",
                0,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// The literal 100 becomes 100.0 through the implicit int to double? conversion. It has the
        /// same six kinds and the same tpgreal target as MinValueProperty.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyTarget("tpgreal")]
        [Definition("analogsetter")]
        [Definition("progressBar")]
        [Definition("analogMeter")]
        [Definition("textSetter")]
        [Definition("slider")]
        [Definition("tpgreal")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<double?> MaxValueProperty =
            new SimplePropertyDefinition<double?>(
                $"{typeof(GadgetProperties).FullName}.MaxValue",
                100,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to 1.0 through the same implicit conversion. It has four kinds; progressBar and
        /// analogMeter carry Min and Max but not this step.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyTarget("tpgreal")]
        [Definition("analogsetter")]
        [Definition("tpgreal")]
        [Definition("textSetter")]
        [Definition("slider")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<double?> StepValueProperty =
            new SimplePropertyDefinition<double?>(
                $"{typeof(GadgetProperties).FullName}.StepValue",
                1,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// The key ends in ".ButtonAction", not ".LinkActionType", so lookups by key string must
        /// use ButtonAction. The default is LinkActionType.Page. It is attached to "button" only.
        /// </summary>
        [ItemDefinition]
        [StyleableProperty]
        [Definition("button")]
        public static readonly SimplePropertyDefinition<LinkActionType> LinkActionTypeProperty =
            new SimplePropertyDefinition<LinkActionType>(
                $"{typeof(GadgetProperties).FullName}.ButtonAction",
                LinkActionType.Page,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to Guid.Empty. It is not marked StyleableProperty, while the other button-only
        /// fields here (ButtonAction, Url, UrlTarget) are.
        /// </summary>
        [ItemDefinition]
        [Definition("button")]
        public static readonly SimplePropertyDefinition<Guid> PageIdProperty =
            new SimplePropertyDefinition<Guid>(
                $"{typeof(GadgetProperties).FullName}.PageId",
                Guid.Empty,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// A button-only string that defaults to null and is styleable.
        /// </summary>
        [ItemDefinition]
        [StyleableProperty]
        [Definition("button")]
        public static readonly SimplePropertyDefinition<string> UrlProperty =
            new SimplePropertyDefinition<string>(
                $"{typeof(GadgetProperties).FullName}.Url",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// The key ends in ".OpenUrlTarget", the enum's type name, and not in the field's name. The
        /// default is the enum member OpenUrlTarget._blank.
        /// </summary>
        [ItemDefinition]
        [StyleableProperty]
        [Definition("button")]
        public static readonly SimplePropertyDefinition<OpenUrlTarget> UrlTargetProperty =
            new SimplePropertyDefinition<OpenUrlTarget>(
                $"{typeof(GadgetProperties).FullName}.OpenUrlTarget",
                OpenUrlTarget._blank,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// A mapping object that defaults to null, for the four digital kinds. It has no
        /// StyleableProperty mark, unlike AlarmStatesMappingProperty below.
        /// </summary>
        [ItemDefinition]
        [Definition("digitalindicator")]
        [Definition("digitalsetter")]
        [Definition("digitalsettercombobox")]
        [Definition("digitalsetterbuttons")]
        public static readonly SimplePropertyDefinition<HmiGraphicStateMappings> StatesMappingProperty =
            new SimplePropertyDefinition<HmiGraphicStateMappings>(
                $"{typeof(GadgetProperties).FullName}.StatesMapping",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// The only field that carries two StyleablePropertyValueTransform attributes: one for
        /// default images inside state mappings and one for text inside state mappings. Both are
        /// named by string.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyValueTransform("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetStyle.TransformDefaultImagesInStateMappings")]
        [StyleablePropertyValueTransform("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetStyle.GetTextIfPresentInStateMappings")]
        [Definition("alarm")]
        [Definition("alarmpoint")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<HmiGraphicStateMappings> AlarmStatesMappingProperty =
            new SimplePropertyDefinition<HmiGraphicStateMappings>(
                $"{typeof(GadgetProperties).FullName}.AlarmStatesMapping",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// A mapping of type HmiGraphicIntTPGStateMappings, only for "tpgint". It defaults to null
        /// and is not styleable.
        /// </summary>
        [ItemDefinition]
        [Definition("tpgint")]
        public static readonly SimplePropertyDefinition<HmiGraphicIntTPGStateMappings> IntTpgStatesMappingProperty =
            new SimplePropertyDefinition<HmiGraphicIntTPGStateMappings>(
                $"{typeof(GadgetProperties).FullName}.IntTpgStatesMapping",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// The tpgbool counterpart: HmiGraphicBoolTPGStateMappings, default null, not styleable.
        /// </summary>
        [ItemDefinition]
        [Definition("tpgbool")]
        public static readonly SimplePropertyDefinition<HmiGraphicBoolTPGStateMappings> BoolTpgStatesMappingProperty =
            new SimplePropertyDefinition<HmiGraphicBoolTPGStateMappings>(
                $"{typeof(GadgetProperties).FullName}.BoolTpgStatesMapping",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        #endregion

        /// <summary>
        /// A GraphicTemplateLink that defaults to null. It is shared by gadgetTemplate and popup
        /// and is built with the DefineSimple factory, not the constructor.
        /// </summary>
        [ItemDefinition]
        [Definition("gadgetTemplate")]
        [Definition("popup")]
        public static readonly SimplePropertyDefinition<GraphicTemplateLink> TemplateProperty =
            PropertyDefinitions.DefineSimple<GraphicTemplateLink>(
                $"{typeof(GadgetProperties).FullName}.Template",
                null,
                null,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to false and is attached to gadgetTemplate only.
        /// </summary>
        [ItemDefinition]
        [Definition("gadgetTemplate")]
        public static readonly SimplePropertyDefinition<bool> AutoUpdateSizeProperty =
            PropertyDefinitions.DefineSimple<bool>(
                $"{typeof(GadgetProperties).FullName}.AutoUpdateSize",
                false,
                null,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// The default is read from GadgetStyleManager.DefaultStylesReference while this class's
        /// static fields initialize, so that type's static state is touched at the same moment. The
        /// field is attached to every GadgetBase.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        public static readonly SimplePropertyDefinition<ItemReference> GadgetStylesProperty =
            PropertyDefinitions.DefineSimple<ItemReference>(
                $"{typeof(GadgetProperties).FullName}.GadgetStyles",
                GadgetStyleManager.DefaultStylesReference,
                null,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Attached only to "chart". Its default is the value of ChartMappings.DefaultMappings at
        /// initialization.
        /// </summary>
        [ItemDefinition]
        [Definition("chart")]
        public static readonly SimplePropertyDefinition<ChartMappings> ChartMappingsProperty =
            PropertyDefinitions.DefineSimple<ChartMappings>(
                $"{typeof(GadgetProperties).FullName}.ChartMappings",
                ChartMappings.DefaultMappings,
                null,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// A chart-only enum that defaults to ChartTypes.Line and is styleable.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("chart")]
        public static readonly SimplePropertyDefinition<ChartTypes> ChartTypeProperty =
            PropertyDefinitions.DefineSimple<ChartTypes>(
                $"{typeof(GadgetProperties).FullName}.ChartType",
                ChartTypes.Line,
                null,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to TimeSpan.Zero and is styleable for charts.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("chart")]
        public static readonly SimplePropertyDefinition<TimeSpan> DurationProperty =
            PropertyDefinitions.DefineSimple<TimeSpan>(
                $"{typeof(GadgetProperties).FullName}.Duration",
                TimeSpan.Zero,
                null,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to ChartLegendSettings.Show.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("chart")]
        public static readonly SimplePropertyDefinition<ChartLegendSettings> ChartLegendProperty =
            PropertyDefinitions.DefineSimple<ChartLegendSettings>(
                $"{typeof(GadgetProperties).FullName}.ChartLegend",
                ChartLegendSettings.Show,
                null,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to TimeSpan.Zero, like DurationProperty. The flags are written on one line, but
        /// they are the same three.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("chart")]
        public static readonly SimplePropertyDefinition<TimeSpan> SampleRateProperty =
            PropertyDefinitions.DefineSimple<TimeSpan>(
                $"{typeof(GadgetProperties).FullName}.SampleRate",
                TimeSpan.Zero,
                null,
                PropertyFlags.Persistable | PropertyFlags.Instance | PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Stores nothing of its own: the key carries a "Temporary." prefix, and the getter derives
        /// the flag from VariableProperty. Any link of type DeviceRTCLink reads as true, while null
        /// or any other link reads as false.
        /// </summary>
        [StyleableProperty]
        [StyleablePropertyTarget("dateTimeIndicator")]
        [StyleablePropertyTarget("dateTimeSetter")]
        [ItemDefinition]
        [Definition("dateTimeIndicator")]
        [Definition("dateTimeSetter")]
        public static readonly TemporaryPropertyDefinition<bool, object> UseTargetDeviceRTCProperty =
            new TemporaryPropertyDefinition<bool, object>(
                $"Temporary.{typeof(GadgetProperties).FullName}.UseTargetDeviceRTC",
                target => VariableProperty.Get(target) is DeviceRTCLink,
                (target, value) =>
                {
                    // Targets that are not GadgetBase are ignored silently, so setting the flag on
                    // them changes nothing and throws nothing.
                    if (target is GadgetBase gadget)
                    {
                        // This early exit keeps links intact. Without it, Set(false) on a gadget
                        // bound to an ordinary variable would reach the null assignment below and
                        // drop that link, even though the flag was already false.
                        if (UseTargetDeviceRTCProperty.Get(gadget) == value)
                        {
                            return;
                        }

                        // ParentItem may be null for a gadget with no parent; the next check
                        // handles that.
                        var itemParentItem = gadget.ParentItem;

                        // The null-conditional call yields null for a missing parent, and
                        // comparing with true turns that into false, so parentless gadgets skip
                        // the template check.
                        if (itemParentItem?.IsItem("hmi_graphic_template") == true)
                        {
                            // The as-cast yields null for a document of another type, and null
                            // never equals Popup, so only popup-type templates reach the return.
                            if ((itemParentItem.GetDocument() as HmiGraphicTemplate)?.TemplateType == HmiTemplateType.Popup)
                            {
                                // For gadgets inside a popup template, the request is dropped, and
                                // the getter keeps reporting the old value taken from
                                // VariableProperty.
                                return;
                            }
                        }

                        // Trace: a gadget bound to an ordinary link reads false. Set(true)
                        // replaces that link with DeviceRTCLink.Instance. A later Set(false) sets
                        // the link to null; the earlier link is not restored.
                        if (value)
                        {
                            // Every gadget that turns the flag on receives the same
                            // DeviceRTCLink.Instance object.
                            VariableProperty.Set(gadget, DeviceRTCLink.Instance);
                        }
                        else
                        {
                            // Only reached when the flag is currently true, because of the
                            // equality check above, so this clears an RTC link and never an
                            // ordinary one.
                            VariableProperty.Set(gadget, null);
                        }
                    }
                },
                null);

        /// <summary>
        /// A bool that defaults to false, for "digitalsetterbuttons" only; the field has no further
        /// logic.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("digitalsetterbuttons")]
        public static readonly SimplePropertyDefinition<bool> OrientationProperty =
            PropertyDefinitions.DefineSimple<bool>(
                $"{typeof(GadgetProperties).FullName}.Orientation",
                false,
                null,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to 0 and is attached to digitalsetterbuttons, next to OrientationProperty.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("digitalsetterbuttons")]
        public static readonly SimplePropertyDefinition<int> SeparatorThicknessProperty =
            PropertyDefinitions.DefineSimple<int>(
                $"{typeof(GadgetProperties).FullName}.SeparatorThickness",
                0,
                null,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        #region Progress Bar

        /// <summary>
        /// Shared by slider and progress bar; defaults to left to right.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("slider")]
        [Definition("progressBar")]
        public static readonly SimplePropertyDefinition<Flow> FlowProperty =
            PropertyDefinitions.DefineSimple<Flow>(
                $"{typeof(GadgetProperties).FullName}.Flow",
                Flow.LeftToRight,
                null,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to 1 and is slider only. It sits in the Progress Bar region but has no
        /// progressBar entry.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("slider")]
        public static readonly SimplePropertyDefinition<int> TrackThicknessProperty =
            PropertyDefinitions.DefineSimple<int>(
                $"{typeof(GadgetProperties).FullName}.TrackThickness",
                1,
                null,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// A slider-only Color that defaults to Transparent.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("slider")]
        public static readonly SimplePropertyDefinition<Color> TrackColorProperty =
            new SimplePropertyDefinition<Color>(
                $"{typeof(GadgetProperties).FullName}.TrackColor",
                Colors.Transparent,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// default(bool) makes the default false. It is slider only.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("slider")]
        public static SimplePropertyDefinition<bool> ShowTicksProperty =
            new SimplePropertyDefinition<bool>(
                $"{typeof(GadgetProperties).FullName}.ShowTicks",
                default(bool),
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to false through default(bool), the same as ShowTicksProperty.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("slider")]
        public static SimplePropertyDefinition<bool> SnapToTicksProperty =
            new SimplePropertyDefinition<bool>(
                $"{typeof(GadgetProperties).FullName}.SnapToTicks",
                default(bool),
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// default(int) makes the default 0. It is slider only.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("slider")]
        public static SimplePropertyDefinition<int> ButtonWidthProperty =
            new SimplePropertyDefinition<int>(
                $"{typeof(GadgetProperties).FullName}.ButtonWidth",
                default(int),
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// The only field in this region attached to progressBar alone; it defaults to Transparent.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("progressBar")]
        public static SimplePropertyDefinition<Color> IndicatorColorProperty =
            new SimplePropertyDefinition<Color>(
                $"{typeof(GadgetProperties).FullName}.IndicatorColor",
                Colors.Transparent,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        #endregion

        #region PopupWidth

        /// <summary>
        /// default(int) makes the default 0. It is popup only and separate from WidthProperty.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("popup")]
        public static SimplePropertyDefinition<int> PopupWidthProperty =
            new SimplePropertyDefinition<int>(
                $"{typeof(GadgetProperties).FullName}.PopupWidth",
                default(int),
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        #endregion

        #region PopupHeight

        /// <summary>
        /// Defaults to 0 and pairs with PopupWidthProperty under its own key.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("popup")]
        public static SimplePropertyDefinition<int> PopupHeightProperty =
            new SimplePropertyDefinition<int>(
                $"{typeof(GadgetProperties).FullName}.PopupHeight",
                default(int),
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        #endregion

        /// <summary>
        /// An analogMeter image reference that defaults to null. It has no value transform, unlike
        /// SourceProperty.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("analogMeter")]
        public static readonly SimplePropertyDefinition<ItemReference> StaticImageSourceProperty =
            new SimplePropertyDefinition<ItemReference>(
                $"{typeof(GadgetProperties).FullName}.StaticImageSource",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Built the same way as StaticImageSourceProperty; the two references are independent.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("analogMeter")]
        public static readonly SimplePropertyDefinition<ItemReference> AnimatedImageSourceProperty =
            new SimplePropertyDefinition<ItemReference>(
                $"{typeof(GadgetProperties).FullName}.AnimatedImageSource",
                null,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to 0.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("analogMeter")]
        public static readonly SimplePropertyDefinition<int> MinRotationProperty =
            new SimplePropertyDefinition<int>(
                $"{typeof(GadgetProperties).FullName}.MinRotation",
                0,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Also defaults to 0, so with both defaults the rotation span from MinRotation to
        /// MaxRotation is 0.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("analogMeter")]
        public static readonly SimplePropertyDefinition<int> MaxRotationProperty =
            new SimplePropertyDefinition<int>(
                $"{typeof(GadgetProperties).FullName}.MaxRotation",
                0,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to false and is analogMeter only.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("analogMeter")]
        public static readonly SimplePropertyDefinition<bool> ReversedProperty =
            new SimplePropertyDefinition<bool>(
                $"{typeof(GadgetProperties).FullName}.Reversed",
                false,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to false and is analogMeter only.
        /// </summary>
        [StyleableProperty]
        [ItemDefinition]
        [Definition("analogMeter")]
        public static readonly SimplePropertyDefinition<bool> AnimatedOverStaticProperty =
            new SimplePropertyDefinition<bool>(
                $"{typeof(GadgetProperties).FullName}.AnimatedOverStatic",
                false,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        /// <summary>
        /// Defaults to false. It is the only analogMeter field without StyleableProperty, so it
        /// stays per instance.
        /// </summary>
        [ItemDefinition]
        [Definition("analogMeter")]
        public static readonly SimplePropertyDefinition<bool> AnalogMeterModeProperty =
            new SimplePropertyDefinition<bool>(
                $"{typeof(GadgetProperties).FullName}.AnalogMeterMode",
                false,
                null,
                false,
                false,
                PropertyFlags.Persistable |
                PropertyFlags.Instance |
                PropertyFlags.LocalRootCoercion);

        #region Inherit properties

        /// <summary>
        /// Reuses HmiGadgetBaseProperties.PropertyInheritanceInfo, the same object under that
        /// type's key. The field name has no "Property" suffix.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        public static readonly PropertyDefinitionBase<HmiPropertyInheritanceInfo> PropertyInheritanceInfo = HmiGadgetBaseProperties.PropertyInheritanceInfo;

        #endregion

        #region Error markers

        /// <summary>
        /// Carries only PropertyFlags.ReadOnly, without Persistable, Instance or LocalRootCoercion.
        /// It is also attached to GadgetMirrorPropertyHolder, not just GadgetBase.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        [Definition(typeof(GadgetMirrorPropertyHolder))]
        public static readonly PropertyDefinitionBase<bool> HasErrorProperty =
            PropertyDefinitions.DefineSimple<bool>(
                $"{typeof(GadgetProperties).FullName}.HasError",
                false,
                null,
                PropertyFlags.ReadOnly);

        /// <summary>
        /// Same shape as HasErrorProperty: bool, default false, ReadOnly only, the same two
        /// type-based Definitions.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        [Definition(typeof(GadgetMirrorPropertyHolder))]
        public static readonly PropertyDefinitionBase<bool> HasWarningProperty =
            PropertyDefinitions.DefineSimple<bool>(
                $"{typeof(GadgetProperties).FullName}.HasWarning",
                false,
                null,
                PropertyFlags.ReadOnly);

        /// <summary>
        /// A nullable int that defaults to null, so a gadget with no recorded error reads null
        /// rather than a number.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        [Definition(typeof(GadgetMirrorPropertyHolder))]
        public static readonly PropertyDefinitionBase<int?> ErrorIdProperty =
            PropertyDefinitions.DefineSimple<int?>(
                $"{typeof(GadgetProperties).FullName}.ErrorId",
                null,
                null,
                PropertyFlags.ReadOnly);

        #endregion

        /// <summary>
        /// Keys under which the TPG gadgets register the links they derive from the scheduler's
        /// variable link (its value, output, exceptions and default value parts); nothing is stored
        /// under them, as with the data-point table's keys of the same names (156).
        /// </summary>
        public static readonly TemporaryPropertyDefinition<HmiLinkBase, object> TpgValueLinkProperty = new TemporaryPropertyDefinition<HmiLinkBase, object>("Temporary.HmiGraphicEditor.TpgValueLink", getter: target => throw new NotImplementedException(), setter: (target, value) => throw new NotImplementedException());

        /// <summary>
        /// Follows TpgValueLinkProperty's pattern: an HmiLinkBase-typed key under
        /// "Temporary.HmiGraphicEditor" and not under the class's full name, with no attributes or
        /// flags.
        /// </summary>
        public static readonly TemporaryPropertyDefinition<HmiLinkBase, object> TpgOutputLinkProperty = new TemporaryPropertyDefinition<HmiLinkBase, object>("Temporary.HmiGraphicEditor.TpgOutputLink", getter: target => throw new NotImplementedException(), setter: (target, value) => throw new NotImplementedException());

        /// <summary>
        /// Another key of the same shape, ending in TpgExceptionsLink.
        /// </summary>
        public static readonly TemporaryPropertyDefinition<HmiLinkBase, object> TpgExceptionsLinkProperty = new TemporaryPropertyDefinition<HmiLinkBase, object>("Temporary.HmiGraphicEditor.TpgExceptionsLink", getter: target => throw new NotImplementedException(), setter: (target, value) => throw new NotImplementedException());

        /// <summary>
        /// The last of the four TPG link keys, ending in TpgDefaultValueLink, with the same getter
        /// and setter lambdas as the three above.
        /// </summary>
        public static readonly TemporaryPropertyDefinition<HmiLinkBase, object> TpgDefaultValueLinkProperty = new TemporaryPropertyDefinition<HmiLinkBase, object>("Temporary.HmiGraphicEditor.TpgDefaultValueLink", getter: target => throw new NotImplementedException(), setter: (target, value) => throw new NotImplementedException());
    }
}
