using System;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf.Converters;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Container for all graphic gadgets definitions
    /// </summary>
    public static class HmiGraphicGadgetDefinitions
    {
        /// <summary>
        /// Alarm
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition AlarmGadget = new HmiGraphicGadgetDefinition(
            "Alarm",
            HmiGraphicGadgetGroupKeys.Setters,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/alarm_16.png"),
            "alarm",
            typeof(AlarmGadgetView));

        /// <summary>
        /// Alarm Point
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition AlarmPointGadget = new HmiGraphicGadgetDefinition(
            "Alarm Point",
            HmiGraphicGadgetGroupKeys.Setters,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/alarmPoint_16.png"),
            "alarmpoint",
            typeof(AlarmPointGadgetView));

        /// <summary>
        /// Analog Setter
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition AnalogSetterGadget = new HmiGraphicGadgetDefinition(
            "Analog Setter",
            HmiGraphicGadgetGroupKeys.Setters,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/analogSetter_16.png"),
            "analogsetter",
            typeof(AnalogSetterGadgetView));

        /// <summary>
        /// Chart
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition ChartGadget = new HmiGraphicGadgetDefinition(
            "Chart",
            HmiGraphicGadgetGroupKeys.Indicators,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/chart_16.png"),
            "chart",
            typeof(ChartGadgetView));

        /// <summary>
        /// DateTime Indicator
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition DateTimeIndicatorGadget = new HmiGraphicGadgetDefinition(
            "DateTime Indicator",
            HmiGraphicGadgetGroupKeys.Indicators,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/dateTimeIndicator_16.png"),
            "dateTimeIndicator",
            typeof(DateTimeIndicatorGadgetView));

        /// <summary>
        /// DateTime Setter
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition DateTimeSetterGadget = new HmiGraphicGadgetDefinition(
            "DateTime Setter",
            HmiGraphicGadgetGroupKeys.Setters,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/dateTimeSetter_16.png"),
            "dateTimeSetter",
            typeof(DateTimeSetterGadgetView));

        /// <summary>
        /// Digital Indicator
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition DigitalIndicatorGadget = new HmiGraphicGadgetDefinition(
            "Digital Indicator",
            HmiGraphicGadgetGroupKeys.Indicators,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/digitalIndicator_16.png"),
            "digitalindicator",
            typeof(DigitalIndicatorGadgetView));
        
        /// <summary>
        /// Digital Setter
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition DigitalSetterGadget = new HmiGraphicGadgetDefinition(
            "Digital Setter",
            HmiGraphicGadgetGroupKeys.Setters,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/digitalSetter_16.png"),
            "digitalsetter",
            typeof(DigitalSetterGadgetView));

        /// <summary>
        /// Digital Setter Buttons
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition DigitalSetterButtonsGadget = new HmiGraphicGadgetDefinition(
            "Digital Setter Buttons",
            HmiGraphicGadgetGroupKeys.Setters,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/digitalSetterButtons_16.png"),
            "digitalsetterbuttons",
            typeof(DigitalSetterButtonsView));

        /// <summary>
        /// Digital Setter ComboBox
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition DigitalSetterComboGadget = new HmiGraphicGadgetDefinition(
            "Digital Setter ComboBox",
            HmiGraphicGadgetGroupKeys.Setters,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/digitalSetterComboBox_16.png"),
            "digitalsettercombobox",
            typeof(DigitalSetterComboGadgetView));

        /// <summary>
        /// Image
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition ImageGadget = new HmiGraphicGadgetDefinition(
            "Image",
            HmiGraphicGadgetGroupKeys.Static,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/image_16.png"),
            "image",
            typeof(ImageGadgetView));

        /// <summary>
        /// Link
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition LinkGadget = new HmiGraphicGadgetDefinition(
            "Link",
            HmiGraphicGadgetGroupKeys.Static,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/link_16.png"),
            "button",
            typeof(LinkGadgetView));

        /// <summary>
        /// Pop-up
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition PopupGadget = new HmiGraphicGadgetDefinition(
            "Pop-up",
            HmiGraphicGadgetGroupKeys.Static,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/popUp_16.png"),
            "popup",
            typeof(PopupGadgetView));

        /// <summary>
        /// Progress Bar
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition ProgressBarGadget = new HmiGraphicGadgetDefinition(
            "Progress Bar",
            HmiGraphicGadgetGroupKeys.Indicators,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/progressBar_16.png"),
            "progressBar",
            typeof(ProgressBarGadgetView));

        /// <summary>
        /// Rectangle
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition RectangleGadget = new HmiGraphicGadgetDefinition(
            "Rectangle",
            HmiGraphicGadgetGroupKeys.Static,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/rectangle_16.png"),
            "rectangle",
            typeof(RectangleGadgetView));

        /// <summary>
        /// Slider
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition SliderGadget = new HmiGraphicGadgetDefinition(
            "Slider",
            HmiGraphicGadgetGroupKeys.Setters,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/slider_16.png"),
            "slider",
            typeof(SliderGadgetView));

        /// <summary>
        /// Template
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition TemplateGadget = new HmiGraphicGadgetDefinition(
            "Template",
            HmiGraphicGadgetGroupKeys.Static,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/graphicTemplate_16.png"),
            "gadgetTemplate",
            typeof(GadgetTemplateView));

        /// <summary>
        /// Text
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition TextGadget = new HmiGraphicGadgetDefinition(
            "Text",
            HmiGraphicGadgetGroupKeys.Static,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/text_16.png"),
            "text",
            typeof(TextGadgetView));

        /// <summary>
        /// Text Setter
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition TextSetterGadget = new HmiGraphicGadgetDefinition(
            "Text Setter",
            HmiGraphicGadgetGroupKeys.Setters,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/textSetter_16.png"),
            "textSetter",
            typeof(TextSetterGadgetView));

        /// <summary>
        /// TPG Bool
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition TpgBoolGadget = new HmiGraphicGadgetDefinition(
            "TPG Bool",
            HmiGraphicGadgetGroupKeys.Setters,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/tpgBool_16.png"),
            "tpgbool",
            typeof(BoolTpgGadgetView));

        /// <summary>
        /// TPG Int
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition TpgIntGadget = new HmiGraphicGadgetDefinition(
            "TPG Int",
            HmiGraphicGadgetGroupKeys.Setters,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/tpgInt_16.png"),
            "tpgint",
            typeof(IntTpgGadgetView));

        /// <summary>
        /// TPG Real
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition TpgRealGadget = new HmiGraphicGadgetDefinition(
            "TPG Real",
            HmiGraphicGadgetGroupKeys.Setters,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/tpgReal_16.png"),
            "tpgreal",
            typeof(RealTpgGadgetView));

        /// <summary>
        /// Value Indicator
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetDefinition AnalogIndicatorGadget = new HmiGraphicGadgetDefinition(
            "Value Indicator",
            HmiGraphicGadgetGroupKeys.Indicators,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/analogIndicator_16.png"),
            "valueindicator",
            typeof(ValueIndicatorGadgetView));

        /// <summary>
        /// Gadget grouping
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(Hmi.Base.IHmiGadgetDefinition))]
        public static HmiGraphicGadgetBaseDefinition GadgetGroupingGadget = new HmiGraphicGadgetBaseDefinition(
            "Gadget Grouping",
            HmiGraphicGadgetGroupKeys.Static,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/group_16.png"),
            "gadgetGrouping",
            typeof(GadgetGroupingView));
    }
}
