/*
 * Declares the property definitions that the HMI graphic editor attaches to the ew_ widget types.
 * Each definition is a static readonly field. Its Definition attributes list the widget type names
 * that carry it. Most fields build their own string key from nameof segments. Several reuse a
 * definition from GadgetProperties, so those widgets share that key. TpgValueLink is built from a
 * delegate that derives a link from the gadget's VariableProperty. The range and graph-series
 * links are also exported through MEF under one shared contract name. No instance state or call
 * order is involved, since everything is set up by static field initializers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Media;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.HmiData.EmbeddedWizard.MK;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    /// <summary>
    /// Every member is a static readonly field, so each definition object is created once by the
    /// static initializers, and every read of a field returns that same object.
    /// </summary>
    public class EwMkGadgetProperties
    {
        /// <summary>
        /// Each property key is built from nameof segments, and nameof yields only the last
        /// identifier of each name. The result here is
        /// "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.EwMkGadgetProperties.PageId".
        /// Renaming the namespace segments or this class changes every key in the file, but moving
        /// the file does not. The Definition strings must match the widget type names exactly. Each
        /// "_Oceanic" variant is a separate name that has to be listed on its own to get the
        /// property.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_LinkButton")]  
        [Definition("ew_LinkButton_Oceanic")]  
        public static readonly SimplePropertyDefinition<Guid> PageIdProperty = new SimplePropertyDefinition<Guid>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.PageId");

        /// <summary>
        /// Holds an unsigned icon number for buttons, push buttons, ew_IconStatic and ew_InfoGraph.
        /// ew_IconDynamic is not listed here. It is listed under StateMappingsProperty, whose
        /// mappings are of IconIdStateMapping.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_LinkButton")]  
        [Definition("ew_Button")]  
        [Definition("ew_IconStatic")]  
        [Definition("ew_PushButton")]  
        [Definition("ew_InfoGraph")]  
        [Definition("ew_LinkButton_Oceanic")]  
        [Definition("ew_PrimaryButton_Oceanic")]  
        [Definition("ew_SecondaryButton_Oceanic")]  
        [Definition("ew_PrimaryPushButton_Oceanic")]
        [Definition("ew_SecondaryPushButton_Oceanic")] 
        public static readonly SimplePropertyDefinition<uint> IconIdProperty = new SimplePropertyDefinition<uint>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.IconId");

        /// <summary>
        /// Takes its definition from GadgetProperties instead of building an EwMkGadgetProperties
        /// key, so the stored key is whatever GadgetProperties uses. Widgets listed here therefore
        /// share that key with any other widget family that uses the same GadgetProperties field.
        /// TpgValueLinkProperty reads this property to derive its link, and all three scheduler
        /// types appear in this list.
        /// </summary>
        [ItemDefinition]   
        [Definition("ew_AutoModeIndicator")] 
        [Definition("ew_Button")] 
        [Definition("ew_BarDigitalSetter")] 
        [Definition("ew_CircleDigitalSetter")] 
        [Definition("ew_AnalogClock11")] 
        [Definition("ew_AnalogClock16")] 
        [Definition("ew_DigitalClock12h")] 
        [Definition("ew_DigitalClock24h")] 
        [Definition("ew_Date")] 
        [Definition("ew_VerticalAnalogSetter")] 
        [Definition("ew_HorizontalAnalogSetter")] 
        [Definition("ew_VerticalDigitalSetter")] 
        [Definition("ew_HorizontalDigitalSetter")] 
        [Definition("ew_TemperatureSetter")] 
        [Definition("ew_RoomTemperatureIndicator")] 
        [Definition("ew_IconDynamic")] 
        [Definition("ew_VerticalTextIndicator")] 
        [Definition("ew_HorizontalTextIndicator")] 
        [Definition("ew_Timer")] 
        [Definition("ew_ValueBlock4")] 
        [Definition("ew_ValueBlock3")] 
        [Definition("ew_ValueBlock2")] 
        [Definition("ew_ValueBlock1")] 
        [Definition("ew_SchedulerInt")] 
        [Definition("ew_SchedulerBool")] 
        [Definition("ew_SchedulerReal")] 
        [Definition("ew_Gauge18")] 
        [Definition("ew_Gauge12")] 
        [Definition("ew_DynamicBarGraph")] 
        [Definition("ew_BipolarDynamicBarGraph")] 
        [Definition("ew_SwitchButton")] 
        [Definition("ew_ImageDynamic")] 
        [Definition("ew_PushButton")] 
        [Definition("ew_InfoGraph")] 
        [Definition("ew_AutoModeIndicator_Oceanic")] 
        [Definition("ew_BarDigitalSetter_Oceanic")] 
        [Definition("ew_CircleDigitalSetter_Oceanic")] 
        [Definition("ew_AnalogClock11_Oceanic")] 
        [Definition("ew_AnalogClock16_Oceanic")] 
        [Definition("ew_DigitalClock12h_Oceanic")] 
        [Definition("ew_DigitalClock24h_Oceanic")] 
        [Definition("ew_Date_Oceanic")] 
        [Definition("ew_TemperatureSetter8_Oceanic")] 
        [Definition("ew_TemperatureSetter10_Oceanic")] 
        [Definition("ew_TemperatureSetter14_Oceanic")] 
        [Definition("ew_RoomTemperatureIndicator_Oceanic")] 
        [Definition("ew_VerticalTextIndicator_Oceanic")] 
        [Definition("ew_HorizontalTextIndicator_Oceanic")] 
        [Definition("ew_Gauge14_Oceanic")] 
        [Definition("ew_Gauge8_Oceanic")] 
        [Definition("ew_DynamicBarGraph_Oceanic")] 
        [Definition("ew_BipolarDynamicBarGraph_Oceanic")] 
        [Definition("ew_PrimaryButton_Oceanic")] 
        [Definition("ew_SecondaryButton_Oceanic")] 
        [Definition("ew_ValueBlock4_Oceanic")] 
        [Definition("ew_ValueBlock3_Oceanic")] 
        [Definition("ew_ValueBlock2_Oceanic")] 
        [Definition("ew_ValueBlock1_Oceanic")] 
        [Definition("ew_VerticalAnalogSetter_Oceanic")] 
        [Definition("ew_HorizontalAnalogSetter_Oceanic")] 
        [Definition("ew_VerticalDigitalSetter_Oceanic")] 
        [Definition("ew_HorizontalDigitalSetter_Oceanic")] 
        [Definition("ew_Timer_Oceanic")] 
        [Definition("ew_Gauge10_Oceanic")] 
        [Definition("ew_PrimarySwitchButton_Oceanic")] 
        [Definition("ew_SecondarySwitchButton_Oceanic")] 
        [Definition("ew_PrimaryPushButton_Oceanic")] 
        [Definition("ew_SecondaryPushButton_Oceanic")]
        public static readonly SimplePropertyDefinition<HmiLinkBase> VariableProperty = GadgetProperties.VariableProperty;

        /// <summary>
        /// Has the broadest list in the class. Every widget listed for VariableProperty is also
        /// listed here, and so are the static widgets that have no data link at all: ew_LinkButton,
        /// ew_IconStatic, ew_VerticalText, ew_HorizontalText, ew_Graph, ew_Image, and the Oceanic
        /// link button and text widgets. A widget added to VariableProperty's list without being
        /// added here would lose this link.
        /// </summary>
        [ItemDefinition]   
        [Definition("ew_AutoModeIndicator")] 
        [Definition("ew_LinkButton")] 
        [Definition("ew_Button")] 
        [Definition("ew_BarDigitalSetter")] 
        [Definition("ew_CircleDigitalSetter")] 
        [Definition("ew_AnalogClock11")] 
        [Definition("ew_AnalogClock16")] 
        [Definition("ew_DigitalClock12h")] 
        [Definition("ew_DigitalClock24h")] 
        [Definition("ew_Date")] 
        [Definition("ew_VerticalAnalogSetter")] 
        [Definition("ew_HorizontalAnalogSetter")] 
        [Definition("ew_VerticalDigitalSetter")] 
        [Definition("ew_HorizontalDigitalSetter")] 
        [Definition("ew_TemperatureSetter")] 
        [Definition("ew_RoomTemperatureIndicator")] 
        [Definition("ew_IconStatic")] 
        [Definition("ew_IconDynamic")] 
        [Definition("ew_VerticalText")] 
        [Definition("ew_HorizontalText")] 
        [Definition("ew_VerticalTextIndicator")] 
        [Definition("ew_HorizontalTextIndicator")] 
        [Definition("ew_Timer")] 
        [Definition("ew_ValueBlock4")] 
        [Definition("ew_ValueBlock3")] 
        [Definition("ew_ValueBlock2")] 
        [Definition("ew_ValueBlock1")] 
        [Definition("ew_Graph")] 
        [Definition("ew_SchedulerInt")] 
        [Definition("ew_SchedulerBool")] 
        [Definition("ew_SchedulerReal")] 
        [Definition("ew_Image")] 
        [Definition("ew_Gauge18")] 
        [Definition("ew_Gauge12")] 
        [Definition("ew_DynamicBarGraph")] 
        [Definition("ew_BipolarDynamicBarGraph")] 
        [Definition("ew_SwitchButton")] 
        [Definition("ew_ImageDynamic")] 
        [Definition("ew_PushButton")] 
        [Definition("ew_InfoGraph")] 
        [Definition("ew_AutoModeIndicator_Oceanic")] 
        [Definition("ew_LinkButton_Oceanic")] 
        [Definition("ew_PrimaryButton_Oceanic")] 
        [Definition("ew_SecondaryButton_Oceanic")] 
        [Definition("ew_BarDigitalSetter_Oceanic")] 
        [Definition("ew_CircleDigitalSetter_Oceanic")] 
        [Definition("ew_AnalogClock11_Oceanic")] 
        [Definition("ew_AnalogClock16_Oceanic")] 
        [Definition("ew_DigitalClock12h_Oceanic")] 
        [Definition("ew_DigitalClock24h_Oceanic")] 
        [Definition("ew_Date_Oceanic")] 
        [Definition("ew_VerticalAnalogSetter_Oceanic")] 
        [Definition("ew_HorizontalAnalogSetter_Oceanic")] 
        [Definition("ew_VerticalDigitalSetter_Oceanic")] 
        [Definition("ew_HorizontalDigitalSetter_Oceanic")] 
        [Definition("ew_TemperatureSetter8_Oceanic")] 
        [Definition("ew_TemperatureSetter10_Oceanic")] 
        [Definition("ew_TemperatureSetter14_Oceanic")] 
        [Definition("ew_RoomTemperatureIndicator_Oceanic")] 
        [Definition("ew_VerticalText_Oceanic")] 
        [Definition("ew_HorizontalText_Oceanic")] 
        [Definition("ew_VerticalTextIndicator_Oceanic")] 
        [Definition("ew_HorizontalTextIndicator_Oceanic")] 
        [Definition("ew_Timer_Oceanic")] 
        [Definition("ew_ValueBlock4_Oceanic")] 
        [Definition("ew_ValueBlock3_Oceanic")] 
        [Definition("ew_ValueBlock2_Oceanic")] 
        [Definition("ew_ValueBlock1_Oceanic")] 
        [Definition("ew_Gauge14_Oceanic")] 
        [Definition("ew_Gauge8_Oceanic")] 
        [Definition("ew_DynamicBarGraph_Oceanic")] 
        [Definition("ew_BipolarDynamicBarGraph_Oceanic")] 
        [Definition("ew_Gauge10_Oceanic")] 
        [Definition("ew_PrimarySwitchButton_Oceanic")] 
        [Definition("ew_SecondarySwitchButton_Oceanic")] 
        [Definition("ew_PrimaryPushButton_Oceanic")] 
        [Definition("ew_SecondaryPushButton_Oceanic")]
        public static readonly SimplePropertyDefinition<HmiLinkBase> VisibilityVariableProperty = new SimplePropertyDefinition<HmiLinkBase>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.VisibilityVariable");

        /// <summary>
        /// The last key segment is nameof(ButtonType), which is the name of the ButtonType type, so
        /// renaming that type changes the stored key. Switch buttons are not listed here; their
        /// states go through ButtonStateMappingsProperty instead.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_LinkButton")] 
        [Definition("ew_Button")] 
        [Definition("ew_PushButton")]  
        [Definition("ew_LinkButton_Oceanic")]
        [Definition("ew_PrimaryButton_Oceanic")]
        [Definition("ew_SecondaryButton_Oceanic")] 
        [Definition("ew_PrimaryPushButton_Oceanic")]
        [Definition("ew_SecondaryPushButton_Oceanic")]
        public static readonly SimplePropertyDefinition<ButtonType> ButtonTypeProperty = new SimplePropertyDefinition<ButtonType>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.{nameof(ButtonType)}");

        /// <summary>
        /// The key ends in "StateMappings" with no prefix, while the image and button mapping sets
        /// below use "ImageStateMappings" and "ButtonStateMappings". So the three mapping sets
        /// never share a key, even though they all use the generic StateMappings type. Only the
        /// non-Oceanic ew_IconDynamic is listed.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_IconDynamic")]
        public static readonly SimplePropertyDefinition<StateMappings<IconIdStateMapping>> StateMappingsProperty = new SimplePropertyDefinition<StateMappings<IconIdStateMapping>>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.StateMappings");

        /// <summary>
        /// Maps states to ImageStateMapping entries for ew_ImageDynamic only. ew_Image takes a
        /// single ItemReference through ImageSourceProperty instead.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_ImageDynamic")]
        public static readonly SimplePropertyDefinition<StateMappings<ImageStateMapping>> ImageStateMappingsProperty = new SimplePropertyDefinition<StateMappings<ImageStateMapping>>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.ImageStateMappings");

        /// <summary>
        /// Listed for the plain switch button and both Oceanic switch buttons. These are the
        /// widgets left out of ButtonTypeProperty.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_SwitchButton")] 
        [Definition("ew_PrimarySwitchButton_Oceanic")] 
        [Definition("ew_SecondarySwitchButton_Oceanic")]
        public static readonly SimplePropertyDefinition<StateMappings<ButtonStateMapping>> ButtonStateMappingsProperty = new SimplePropertyDefinition<StateMappings<ButtonStateMapping>>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.ButtonStateMappings");

        /// <summary>
        /// Reuses the shared GadgetProperties text definition, so its key is the GadgetProperties
        /// one. It covers the button widgets, the static text widgets and ew_InfoGraph, but not the
        /// text indicators, whose text presumably comes from their variable link.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_LinkButton")]  
        [Definition("ew_Button")]  
        [Definition("ew_VerticalText")]  
        [Definition("ew_HorizontalText")]  
        [Definition("ew_PushButton")] 
        [Definition("ew_InfoGraph")]      
        [Definition("ew_LinkButton_Oceanic")]  
        [Definition("ew_VerticalText_Oceanic")]   
        [Definition("ew_HorizontalText_Oceanic")] 
        [Definition("ew_PrimaryButton_Oceanic")]  
        [Definition("ew_SecondaryButton_Oceanic")]  
        [Definition("ew_PrimaryPushButton_Oceanic")]
        [Definition("ew_SecondaryPushButton_Oceanic")] 
        public static readonly SimplePropertyDefinition<string> TextProperty = GadgetProperties.TextProperty;

        /// <summary>
        /// The last segment comes from nameof(FontSize), so renaming the FontSize type changes the
        /// key. This list, BoldTextProperty's and ItalicTextProperty's name the same eight text
        /// widgets, so any new text widget has to be added to all three together.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_VerticalText")]  
        [Definition("ew_HorizontalText")]  
        [Definition("ew_VerticalTextIndicator")]  
        [Definition("ew_HorizontalTextIndicator")]  
        [Definition("ew_VerticalText_Oceanic")]  
        [Definition("ew_HorizontalText_Oceanic")]  
        [Definition("ew_VerticalTextIndicator_Oceanic")] 
        [Definition("ew_HorizontalTextIndicator_Oceanic")] 
        public static readonly SimplePropertyDefinition<FontSize> FontSizeProperty = new SimplePropertyDefinition<FontSize>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.{nameof(FontSize)}");

        /// <summary>
        /// Reuses the GadgetProperties bold flag for the same eight text widgets as
        /// FontSizeProperty.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_VerticalText")]  
        [Definition("ew_HorizontalText")]  
        [Definition("ew_VerticalTextIndicator")]  
        [Definition("ew_HorizontalTextIndicator")]  
        [Definition("ew_VerticalText_Oceanic")]  
        [Definition("ew_HorizontalText_Oceanic")]  
        [Definition("ew_VerticalTextIndicator_Oceanic")] 
        [Definition("ew_HorizontalTextIndicator_Oceanic")]    
        public static readonly SimplePropertyDefinition<bool> BoldTextProperty = GadgetProperties.BoldTextProperty;

        /// <summary>
        /// Reuses the GadgetProperties italic flag for the same eight text widgets as
        /// FontSizeProperty.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_VerticalText")]  
        [Definition("ew_HorizontalText")]  
        [Definition("ew_VerticalTextIndicator")]  
        [Definition("ew_HorizontalTextIndicator")]  
        [Definition("ew_VerticalText_Oceanic")]  
        [Definition("ew_HorizontalText_Oceanic")]  
        [Definition("ew_VerticalTextIndicator_Oceanic")] 
        [Definition("ew_HorizontalTextIndicator_Oceanic")]    
        public static readonly SimplePropertyDefinition<bool> ItalicTextProperty = GadgetProperties.ItalicTextProperty;

        /// <summary>
        /// Uses the WPF VerticalAlignment enum from GadgetProperties, and lists only the vertical
        /// text widgets. The horizontal ones get HorizontalAlignmentProperty instead, so no widget
        /// carries both.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_VerticalText")]  
        [Definition("ew_VerticalTextIndicator")]  
        [Definition("ew_VerticalText_Oceanic")] 
        [Definition("ew_VerticalTextIndicator_Oceanic")]  
        public static readonly SimplePropertyDefinition<System.Windows.VerticalAlignment> VerticalAlignmentProperty = GadgetProperties.VerticalAlignmentProperty;

        /// <summary>
        /// Listed for the horizontal text widgets and also for all four value blocks in both
        /// styles. This makes it the only alignment setting those value blocks receive.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_HorizontalText")]  
        [Definition("ew_HorizontalTextIndicator")]  
        [Definition("ew_ValueBlock4")]  
        [Definition("ew_ValueBlock3")]  
        [Definition("ew_ValueBlock2")]  
        [Definition("ew_ValueBlock1")]  
        [Definition("ew_HorizontalText_Oceanic")]  
        [Definition("ew_HorizontalTextIndicator_Oceanic")]  
        [Definition("ew_ValueBlock4_Oceanic")]  
        [Definition("ew_ValueBlock3_Oceanic")]  
        [Definition("ew_ValueBlock2_Oceanic")]  
        [Definition("ew_ValueBlock1_Oceanic")]  
        public static readonly SimplePropertyDefinition<System.Windows.HorizontalAlignment> HorizontalAlignmentProperty = GadgetProperties.HorizontalAlignmentProperty;

        /// <summary>
        /// Holds a format string for the value blocks and ew_SchedulerReal. ew_SchedulerInt and
        /// ew_SchedulerBool are not listed, so only the real-valued scheduler has a format.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_ValueBlock4")] 
        [Definition("ew_ValueBlock3")] 
        [Definition("ew_ValueBlock2")] 
        [Definition("ew_ValueBlock1")] 
        [Definition("ew_SchedulerReal")] 
        [Definition("ew_ValueBlock4_Oceanic")] 
        [Definition("ew_ValueBlock3_Oceanic")] 
        [Definition("ew_ValueBlock2_Oceanic")] 
        [Definition("ew_ValueBlock1_Oceanic")] 
        public static readonly SimplePropertyDefinition<string> FormatProperty = new SimplePropertyDefinition<string>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.Format");

        /// <summary>
        /// Only the bipolar bar graphs carry a base link, alongside their min and max links. The
        /// Export attribute makes MEF publish this field's value under the shared
        /// TemplateGadgetCombinableLinkProperties contract as a PropertyDefinitionBase. That
        /// contract name is a plain literal, so it does not follow a namespace rename the way the
        /// nameof keys do.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_BipolarDynamicBarGraph")] 
        [Definition("ew_BipolarDynamicBarGraph_Oceanic")] 
        [Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.TemplateGadgetCombinableLinkProperties", typeof(PropertyDefinitionBase))]
        public static readonly SimplePropertyDefinition<HmiLinkBase> BaseVariableProperty = new SimplePropertyDefinition<HmiLinkBase>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.BaseVariable");

        /// <summary>
        /// Lower-bound link for the setters, gauges, bar graphs, ew_SchedulerReal and ew_InfoGraph.
        /// Like the other link definitions with the same Export, it is published under the
        /// TemplateGadgetCombinableLinkProperties contract.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_VerticalAnalogSetter")] 
        [Definition("ew_HorizontalAnalogSetter")] 
        [Definition("ew_TemperatureSetter")] 
        [Definition("ew_SchedulerReal")] 
        [Definition("ew_Gauge18")] 
        [Definition("ew_Gauge12")] 
        [Definition("ew_DynamicBarGraph")] 
        [Definition("ew_BipolarDynamicBarGraph")] 
        [Definition("ew_InfoGraph")] 
        [Definition("ew_TemperatureSetter8_Oceanic")] 
        [Definition("ew_TemperatureSetter10_Oceanic")] 
        [Definition("ew_TemperatureSetter14_Oceanic")] 
        [Definition("ew_Gauge14_Oceanic")] 
        [Definition("ew_Gauge8_Oceanic")] 
        [Definition("ew_DynamicBarGraph_Oceanic")] 
        [Definition("ew_BipolarDynamicBarGraph_Oceanic")] 
        [Definition("ew_VerticalAnalogSetter_Oceanic")] 
        [Definition("ew_HorizontalAnalogSetter_Oceanic")] 
        [Definition("ew_Gauge10_Oceanic")] 
        [Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.TemplateGadgetCombinableLinkProperties", typeof(PropertyDefinitionBase))]
        public static readonly SimplePropertyDefinition<HmiLinkBase> MinVariableProperty = new SimplePropertyDefinition<HmiLinkBase>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.MinVariable");

        /// <summary>
        /// Its list matches MinVariableProperty's list, plus ew_Timer and ew_Timer_Oceanic. A timer
        /// therefore has an upper-bound link but no lower-bound link. It is exported under the same
        /// contract as the other range links.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_VerticalAnalogSetter")] 
        [Definition("ew_HorizontalAnalogSetter")] 
        [Definition("ew_TemperatureSetter")] 
        [Definition("ew_Timer")] 
        [Definition("ew_SchedulerReal")] 
        [Definition("ew_Gauge18")] 
        [Definition("ew_Gauge12")] 
        [Definition("ew_DynamicBarGraph")] 
        [Definition("ew_BipolarDynamicBarGraph")] 
        [Definition("ew_InfoGraph")] 
        [Definition("ew_TemperatureSetter8_Oceanic")] 
        [Definition("ew_TemperatureSetter10_Oceanic")] 
        [Definition("ew_TemperatureSetter14_Oceanic")] 
        [Definition("ew_Gauge14_Oceanic")] 
        [Definition("ew_Gauge8_Oceanic")] 
        [Definition("ew_DynamicBarGraph_Oceanic")] 
        [Definition("ew_BipolarDynamicBarGraph_Oceanic")] 
        [Definition("ew_VerticalAnalogSetter_Oceanic")] 
        [Definition("ew_HorizontalAnalogSetter_Oceanic")] 
        [Definition("ew_Timer_Oceanic")] 
        [Definition("ew_Gauge10_Oceanic")] 
        [Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.TemplateGadgetCombinableLinkProperties", typeof(PropertyDefinitionBase))]
        public static readonly SimplePropertyDefinition<HmiLinkBase> MaxVariableProperty = new SimplePropertyDefinition<HmiLinkBase>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.MaxVariable");

        /// <summary>
        /// Integer step for the two timer widgets. No range is enforced here, so zero or negative
        /// values are not rejected by this definition.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_Timer")]
        [Definition("ew_Timer_Oceanic")] 
        public static readonly SimplePropertyDefinition<int> IncrementByProperty = new SimplePropertyDefinition<int>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.IncrementBy");

        /// <summary>
        /// nameof(ImageSource) names a type in scope rather than this field, so the key ends in
        /// "ImageSource" while the stored value is an ItemReference. Renaming that type would
        /// change the key. ew_Image is listed together with the button widgets.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_LinkButton")]  
        [Definition("ew_Button")]  
        [Definition("ew_Image")]  
        [Definition("ew_PushButton")] 
        [Definition("ew_LinkButton_Oceanic")]  
        [Definition("ew_PrimaryButton_Oceanic")]  
        [Definition("ew_SecondaryButton_Oceanic")]  
        [Definition("ew_PrimaryPushButton_Oceanic")]
        [Definition("ew_SecondaryPushButton_Oceanic")] 
        public static readonly SimplePropertyDefinition<ItemReference> ImageSourceProperty = new SimplePropertyDefinition<ItemReference>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.{nameof(ImageSource)}");

        /// <summary>
        /// Unlike the other fields, this one is built from a delegate that derives its link from
        /// the gadget instead of storing a value under its key. The delegate reads VariableProperty
        /// when it runs, not when this field is initialized, so the order of the static fields does
        /// not matter here.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_SchedulerInt")]
        [Definition("ew_SchedulerBool")]
        [Definition("ew_SchedulerReal")]
        public static readonly GetPropertyDefinition<HmiLinkBase> TpgValueLinkProperty =
            new GetPropertyDefinition<HmiLinkBase>(
                $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.TpgValueLink",
                gadget =>
                {
                    // Declared ahead of the call only so it can receive the out value. It is read
                    // only when the Try call succeeds.
                    HmiLinkBase relativeLink;
                    // Asks LinkHelpers for a link relative to the gadget's main variable, using
                    // the single path segment "tpgvalue". If the call returns true, that relative
                    // link is returned. If it returns false, for example when no relative link can
                    // be made from the variable, the result is null instead of an exception.
                    return LinkHelpers.TryCreateRelativeVariableLink(VariableProperty.Get(gadget),
                        new string[] {"tpgvalue"}, out relativeLink)
                        ? relativeLink
                        : null;
                });

        /// <summary>
        /// Each scheduler type gets its own mapping key. Int, Bool and Real are separate fields
        /// with separate keys, each listing exactly one scheduler type, so mappings entered for one
        /// scheduler kind are not seen by another.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_SchedulerInt")]  
        public static readonly SimplePropertyDefinition<HmiGraphicStateMappings>
            IntTpgStateMappingsProperty =
                new SimplePropertyDefinition<HmiGraphicStateMappings>(
                    $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.IntTpgStateMappings");

        /// <summary>
        /// Holds the state mappings for ew_SchedulerBool alone, under a key that ends in
        /// "BoolTpgStateMappings".
        /// </summary>
        [ItemDefinition]
        [Definition("ew_SchedulerBool")]  
        public static readonly SimplePropertyDefinition<HmiGraphicStateMappings>
            BoolTpgStateMappingsProperty =
                new SimplePropertyDefinition<HmiGraphicStateMappings>(
                    $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.BoolTpgStateMappings");

        /// <summary>
        /// Holds the state mappings for ew_SchedulerReal alone, which is also the only scheduler
        /// type that carries Format, Min and Max.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_SchedulerReal")]   
        public static readonly SimplePropertyDefinition<HmiGraphicStateMappings>
            RealTpgStateMappingsProperty =
                new SimplePropertyDefinition<HmiGraphicStateMappings>(
                    $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.RealTpgStateMappings");


        /// <summary>
        /// This field has no Property suffix, and its key uses nameof(TimeInterval), which here
        /// names the field itself. Renaming this field therefore changes the stored key, while
        /// renaming any other field leaves its key alone. It is shared by ew_Graph and
        /// ew_InfoGraph.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_Graph")]
        [Definition("ew_InfoGraph")]  
        public static readonly SimplePropertyDefinition<int> TimeInterval = new SimplePropertyDefinition<int>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.{nameof(TimeInterval)}");

        /// <summary>
        /// ew_Graph describes two data series, Data0 and Data1. Each has a value link, a min link,
        /// a max link, a label and a color. The three links of each series are exported under the
        /// combinable-link contract, but the label and color are not.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_Graph")]  
        [Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.TemplateGadgetCombinableLinkProperties", typeof(PropertyDefinitionBase))]
        public static readonly SimplePropertyDefinition<HmiLinkBase> Data0_ValueVariableProperty = new SimplePropertyDefinition<HmiLinkBase>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.Data0_ValueVariable");

        /// <summary>
        /// Lower bound of series 0 on ew_Graph, kept apart from the widget-level
        /// MinVariableProperty, which ew_Graph does not list.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_Graph")]  
        [Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.TemplateGadgetCombinableLinkProperties", typeof(PropertyDefinitionBase))]
        public static readonly SimplePropertyDefinition<HmiLinkBase> Data0_MinVariableProperty = new SimplePropertyDefinition<HmiLinkBase>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.Data0_MinVariable");

        /// <summary>
        /// Upper bound of series 0. It is kept apart from MaxVariableProperty, so each series can
        /// have its own range.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_Graph")]  
        [Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.TemplateGadgetCombinableLinkProperties", typeof(PropertyDefinitionBase))]
        public static readonly SimplePropertyDefinition<HmiLinkBase> Data0_MaxVariableProperty = new SimplePropertyDefinition<HmiLinkBase>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.Data0_MaxVariable");

        /// <summary>
        /// Text label of series 0. Its key ends in "Data0_Label", so it never collides with
        /// LabelProperty's plain "Label" key.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_Graph")]  
        public static readonly SimplePropertyDefinition<string> Data0_LabelProperty = new SimplePropertyDefinition<string>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.Data0_Label");

        /// <summary>
        /// Uses System.Windows.Media.Color for the drawing color of series 0.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_Graph")]  
        public static readonly SimplePropertyDefinition<Color> Data0_ColorProperty = new SimplePropertyDefinition<Color>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.Data0_Color");

        /// <summary>
        /// Value link of the second series. Its key differs from series 0 only in the "Data1"
        /// prefix, so adding a third series would mean another full set of five fields with a
        /// "Data2" prefix.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_Graph")]  
        [Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.TemplateGadgetCombinableLinkProperties", typeof(PropertyDefinitionBase))]
        public static readonly SimplePropertyDefinition<HmiLinkBase> Data1_ValueVariableProperty = new SimplePropertyDefinition<HmiLinkBase>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.Data1_ValueVariable");

        /// <summary>
        /// Lower bound of series 1, exported under the same contract as the other series links.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_Graph")]  
        [Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.TemplateGadgetCombinableLinkProperties", typeof(PropertyDefinitionBase))]
        public static readonly SimplePropertyDefinition<HmiLinkBase> Data1_MinVariableProperty = new SimplePropertyDefinition<HmiLinkBase>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.Data1_MinVariable");

        /// <summary>
        /// Upper bound of series 1, exported under the same contract as the other series links.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_Graph")]  
        [Export("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.TemplateGadgetCombinableLinkProperties", typeof(PropertyDefinitionBase))]
        public static readonly SimplePropertyDefinition<HmiLinkBase> Data1_MaxVariableProperty = new SimplePropertyDefinition<HmiLinkBase>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.Data1_MaxVariable");

        /// <summary>
        /// Text label of series 1. Like the Data0 label, it is not exported.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_Graph")]  
        public static readonly SimplePropertyDefinition<string> Data1_LabelProperty = new SimplePropertyDefinition<string>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.Data1_Label");

        /// <summary>
        /// Drawing color of series 1, stored as a WPF media Color.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_Graph")]  
        public static readonly SimplePropertyDefinition<Color> Data1_ColorProperty = new SimplePropertyDefinition<Color>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.Data1_Color");

        /// <summary>
        /// The key's last segment is nameof(Color), so it resolves to "Color". This general color
        /// covers the bar graphs and all text widgets in both styles, while ew_Graph and
        /// ew_InfoGraph have their own color fields.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_DynamicBarGraph")]
        [Definition("ew_BipolarDynamicBarGraph")]
        [Definition("ew_HorizontalText")]  
        [Definition("ew_VerticalText")]  
        [Definition("ew_HorizontalTextIndicator")]  
        [Definition("ew_VerticalTextIndicator")]  
        [Definition("ew_DynamicBarGraph_Oceanic")] 
        [Definition("ew_BipolarDynamicBarGraph_Oceanic")] 
        [Definition("ew_HorizontalText_Oceanic")]  
        [Definition("ew_VerticalText_Oceanic")]   
        [Definition("ew_HorizontalTextIndicator_Oceanic")]  
        [Definition("ew_VerticalTextIndicator_Oceanic")] 
        public static readonly SimplePropertyDefinition<Color> ColorProperty = new SimplePropertyDefinition<Color>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.{nameof(Color)}");

        /// <summary>
        /// Lists only the non-Oceanic gauges and bar graphs. The Oceanic variants of these widgets
        /// do not get a background color from this definition.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_Gauge18")] 
        [Definition("ew_Gauge12")] 
        [Definition("ew_DynamicBarGraph")] 
        [Definition("ew_BipolarDynamicBarGraph")] 
        public static readonly SimplePropertyDefinition<Color> BackgroundColorProperty = new SimplePropertyDefinition<Color>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.BackgroundColor");

        /// <summary>
        /// Holds a sequence of GaugeSegment values for every gauge type. The definition itself puts
        /// no limit on how many segments there are, and sets no order among them.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_Gauge18")] 
        [Definition("ew_Gauge12")] 
        [Definition("ew_Gauge14_Oceanic")] 
        [Definition("ew_Gauge8_Oceanic")] 
        [Definition("ew_Gauge10_Oceanic")] 
        public static readonly SimplePropertyDefinition<IEnumerable<GaugeSegment>> GaugeSegmentsProperty = new SimplePropertyDefinition<IEnumerable<GaugeSegment>>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.GaugeSegments");

        /// <summary>
        /// Flag for showing the current value, listed for exactly the same five gauge types as
        /// GaugeSegmentsProperty.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_Gauge18")] 
        [Definition("ew_Gauge12")] 
        [Definition("ew_Gauge14_Oceanic")] 
        [Definition("ew_Gauge8_Oceanic")] 
        [Definition("ew_Gauge10_Oceanic")] 
        public static readonly SimplePropertyDefinition<bool> DisplayValueProperty = new SimplePropertyDefinition<bool>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.DisplayValue");

        /// <summary>
        /// Covers the five gauge types plus the temperature setters in both styles. So the setters
        /// can show limits even though they do not carry GaugeSegmentsProperty.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_Gauge18")] 
        [Definition("ew_Gauge12")] 
        [Definition("ew_TemperatureSetter")]
        [Definition("ew_Gauge14_Oceanic")] 
        [Definition("ew_Gauge8_Oceanic")] 
        [Definition("ew_Gauge10_Oceanic")] 
        [Definition("ew_TemperatureSetter8_Oceanic")]
        [Definition("ew_TemperatureSetter10_Oceanic")]
        [Definition("ew_TemperatureSetter14_Oceanic")]
        public static readonly SimplePropertyDefinition<bool> DisplayLimitsProperty = new SimplePropertyDefinition<bool>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.DisplayLimits");

        /// <summary>
        /// Listed only for the vertical and horizontal analog setters, in both styles.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_HorizontalAnalogSetter")]  
        [Definition("ew_VerticalAnalogSetter")]  
        [Definition("ew_HorizontalAnalogSetter_Oceanic")]  
        [Definition("ew_VerticalAnalogSetter_Oceanic")] 
        public static readonly SimplePropertyDefinition<bool> DisplayIconsProperty = new SimplePropertyDefinition<bool>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.DisplayIcons");

        /// <summary>
        /// Under-limits and over-limits are kept as two separate sequences of BarGraphLimit, each
        /// with its own key, for the plain and bipolar bar graphs in both styles.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_DynamicBarGraph")] 
        [Definition("ew_BipolarDynamicBarGraph")]  
        [Definition("ew_DynamicBarGraph_Oceanic")]  
        [Definition("ew_BipolarDynamicBarGraph_Oceanic")] 
        public static readonly SimplePropertyDefinition<IEnumerable<BarGraphLimit>> BarGraphUnderLimitsProperty =
            new SimplePropertyDefinition<IEnumerable<BarGraphLimit>>(
                $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.BarGraphUnderLimits"
            );

        /// <summary>
        /// Holds the over-limits sequence, with the same widget list as
        /// BarGraphUnderLimitsProperty.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_DynamicBarGraph")] 
        [Definition("ew_BipolarDynamicBarGraph")]
        [Definition("ew_DynamicBarGraph_Oceanic")]  
        [Definition("ew_BipolarDynamicBarGraph_Oceanic")]
        public static readonly SimplePropertyDefinition<IEnumerable<BarGraphLimit>> BarGraphOverLimitsProperty =
            new SimplePropertyDefinition<IEnumerable<BarGraphLimit>>(
                $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.BarGraphOverLimits"
            );

        /// <summary>
        /// Its key is the plain "Label", so it is separate from the Data0 and Data1 labels. It
        /// lists only the non-Oceanic bar graphs.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_DynamicBarGraph")] 
        [Definition("ew_BipolarDynamicBarGraph")] 
        public static readonly SimplePropertyDefinition<string> LabelProperty = new SimplePropertyDefinition<string>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.Label");

        /// <summary>
        /// Reuses the GadgetProperties unit string, so the InfoGraph unit is stored under the
        /// shared GadgetProperties key.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_InfoGraph")]  
        public static readonly SimplePropertyDefinition<string> UnitProperty = GadgetProperties.UnitProperty;

        /// <summary>
        /// One of two InfoGraph-only colors. This one is for the graph, while TextColorProperty
        /// below is for the text, and neither shares a key with the general ColorProperty.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_InfoGraph")]  
        public static readonly SimplePropertyDefinition<Color> GraphColorProperty = new SimplePropertyDefinition<Color>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.GraphColor");

        /// <summary>
        /// Holds the InfoGraph text color, stored under its own "TextColor" key.
        /// </summary>
        [ItemDefinition]
        [Definition("ew_InfoGraph")]  
        public static readonly SimplePropertyDefinition<Color> TextColorProperty = new SimplePropertyDefinition<Color>(
            $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(HmiGraphicEditor)}.{nameof(MK)}.{nameof(EwMkGadgetProperties)}.TextColor");
    }
}
