/*
 * Supplies the starting property values for each kind of HMI gadget: a display name, a grid width
 * and height, and extras for some gadgets such as button type, icon id, text style, colours, graph
 * interval, number format and, for schedulers, a state-mapping table. Each value is a public
 * static readonly generator field with two attributes. HmiPropertyDefaultValueGeneratorExport
 * names the gadget key and order 10, and the MEF Export attribute offers the field under the
 * IHmiGadgetPropertyDefaultValueGenerator contract, so a composition container can gather them
 * all. Most generators are constants or grid sizes built once at type initialisation. The three
 * scheduler entries instead go through LinkedVariableGeneratorFactory.CreateCustom with a callback
 * that asks StateMappingsHelpersHmi for a table and falls back to a cloned built-in default when
 * that yields null.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.HmiData.EmbeddedWizard.MK;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiEditor.MK;
using System;
using System.ComponentModel.Composition;
using System.Windows.Media;
using static RALROVO.Core.Gettext.GT;
using static RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetProperties;
using static RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.EwMkGadgetProperties;
using ButtonType = RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.ButtonType;
using stateMapping = RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.HmiGraphicStateMapping;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGadgetModel
{
    /// <summary>
    /// Every member is static, so the class itself carries no instance data. The exported fields
    /// are initialised in textual order when the type is first touched, and the _("...") calls run
    /// at that moment only. Any name string is therefore translated once, with whatever catalogue
    /// is active then, and is not looked up again for each new gadget. Entries for one gadget share
    /// a key string such as "ew_Button"; that key, not the field name, is what the export attribute
    /// carries.
    /// </summary>
    public class DefaultPropertyValueGenerators
    {

        /// <summary>
        /// Callback for the bool scheduler's state table. It returns a pair whose first item is the
        /// table and whose second item is true on both paths. The target argument is the gadget
        /// object handed in by the linked-variable factory, and it is forwarded unchanged to the
        /// helper that builds the table.
        /// </summary>
        private static Tuple<HmiGraphicStateMappings, bool> GetDefaultBoolTpgStateMappings(object target, object variable)
        {
            // Asks StateMappingsHelpersHmi to build a table for this gadget. The lambda tells the
            // helper how to wrap the raw mapping list it collects: it becomes an
            // HmiGraphicStateMappings of kind StateMappingType.Value. The two converters both come
            // from HmiGraphicStateMapping, the same type given as the second generic argument; it
            // is reached here through the stateMapping alias.
            HmiGraphicStateMappings stateMappings =
                StateMappingsHelpersHmi.CreateTPGStateMappingsForGadget<HmiGraphicStateMappings, HmiGraphicStateMapping>(
                    target,
                    (mappings) => new HmiGraphicStateMappings(StateMappingType.Value, mappings),
                    stateMapping.DefaultGraphicStateDescriptionConverter,
                    stateMapping.DefaultGraphicPersistentStateDescriptionConverter);

            // A null result means the helper produced no table for this target. The code then
            // needs a fallback, so the generator never hands the property a null table from this
            // branch.
            if (stateMappings == null)
            {
                // The fallback is the bool default table without images, taken through Clone()
                // rather than as the shared static instance itself. The "as" cast yields null if
                // the clone is not an HmiGraphicStateMappings, and that null would then be what
                // this branch returns.
                stateMappings = HmiGraphicBoolTPGStateMappings.DefaultWithoutImages.Clone() as HmiGraphicStateMappings;
                // The second tuple item is set to true here, exactly as in the other branch, so
                // callers cannot use it to tell a fallback table from a built one.
                return Tuple.Create(stateMappings, true);
            }
            else
            {
                // The table built from the gadget is returned as is, paired with the same true
                // flag as the fallback path.
                return Tuple.Create(stateMappings, true);
            }
        }

        /// <summary>
        /// Callback for the int scheduler. It has the same flow as the bool version: build the
        /// table from the target, or fall back to a cloned default. Only the fallback source
        /// differs, here the int default table.
        /// </summary>
        private static Tuple<HmiGraphicStateMappings, bool> GetDefaultIntTpgStateMappings(object target, object variable)
        {
            // Same helper call and wrapping lambda as the bool callback. The table kind is
            // StateMappingType.Value, and the same pair of default description converters is used
            // for normal and persistent state descriptions.
            HmiGraphicStateMappings stateMappings =
                StateMappingsHelpersHmi.CreateTPGStateMappingsForGadget<HmiGraphicStateMappings, HmiGraphicStateMapping>(
                    target,
                    (mappings) => new HmiGraphicStateMappings(StateMappingType.Value, mappings),
                    stateMapping.DefaultGraphicStateDescriptionConverter,
                    stateMapping.DefaultGraphicPersistentStateDescriptionConverter);

            // No table from the helper, so the int fallback below is used instead.
            if (stateMappings == null)
            {
                // Clones HmiGraphicIntTPGStateMappings.DefaultWithoutImages so each gadget gets
                // its own object rather than the static default. A failed "as" cast would give
                // null here.
                stateMappings = HmiGraphicIntTPGStateMappings.DefaultWithoutImages.Clone() as HmiGraphicStateMappings;
                // The fallback path also returns true as the flag.
                return Tuple.Create(stateMappings, true);
            }
            else
            {
                // The normal path returns the helper's table with the flag true.
                return Tuple.Create(stateMappings, true);
            }
        }
        /// <summary>
        /// Callback for the real scheduler, wired to RealTpgStateMappingsProperty below. It builds
        /// the table from the target through the same helper and lambda as the other two callbacks.
        /// </summary>
        private static Tuple<HmiGraphicStateMappings, bool> GetDefaultRealTpgStateMappings(object target, object variable)
        {
            // The helper call is identical to the bool and int callbacks, including the Value
            // mapping kind and both converters. Any difference between the three scheduler tables
            // therefore comes only from the target, or from the fallback chosen below.
            HmiGraphicStateMappings stateMappings =
                StateMappingsHelpersHmi.CreateTPGStateMappingsForGadget<HmiGraphicStateMappings, HmiGraphicStateMapping>(
                    target,
                    (mappings) => new HmiGraphicStateMappings(StateMappingType.Value, mappings),
                    stateMapping.DefaultGraphicStateDescriptionConverter,
                    stateMapping.DefaultGraphicPersistentStateDescriptionConverter);

            // Reached when the helper returns null for this target.
            if (stateMappings == null)
            {
                // The fallback here is cloned from
                // HmiGraphicIntTPGStateMappings.DefaultWithoutImages, the same source the int
                // callback uses. A real scheduler with no built table therefore starts from that
                // int default table.
                stateMappings = HmiGraphicIntTPGStateMappings.DefaultWithoutImages.Clone() as HmiGraphicStateMappings;
                // Fallback returned with the flag true, matching every other path in these three
                // callbacks.
                return Tuple.Create(stateMappings, true);
            }
            else
            {
                // Built table returned with the flag true.
                return Tuple.Create(stateMappings, true);
            }
        }


        //11x11
        [HmiPropertyDefaultValueGeneratorExport("ew_AnalogClock11", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AnalogClock11_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Analog Clock 11x11"));

        /// <summary>
        /// Width argument 11 for the 11x11 analog clock. With the height entry below it gives the
        /// square footprint that the display name states.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_AnalogClock11", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AnalogClock11_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 11);

        /// <summary>
        /// Height argument 11. Changing it without the width and the name string would make the
        /// "11x11" label describe a different size.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_AnalogClock11", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AnalogClock11_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 11);

        //16x16
        [HmiPropertyDefaultValueGeneratorExport("ew_AnalogClock16", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AnalogClock16_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Analog Clock 16x16"));

        /// <summary>
        /// Width 16 for the larger analog clock, matching the first number in "Analog Clock 16x16".
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_AnalogClock16", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AnalogClock16_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 16);

        /// <summary>
        /// Height 16, completing the 16 by 16 square. It is the largest square footprint in this
        /// file after the 18 by 14 gauge's width.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_AnalogClock16", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AnalogClock16_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 16);

        //AutoModeIndicator
        [HmiPropertyDefaultValueGeneratorExport("ew_AutoModeIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AutoModeIndicator_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Auto Mode Indicator"));

        /// <summary>
        /// Width 5 for the auto mode indicator. The 5 by 5 footprint is shared with the button
        /// family, the dynamic icon and image, and the timer.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_AutoModeIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AutoModeIndicator_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 5);

        /// <summary>
        /// Height 5, making this indicator a 5 by 5 square.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_AutoModeIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AutoModeIndicator_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 5);

        //BarDigitalSetter
        [HmiPropertyDefaultValueGeneratorExport("ew_BarDigitalSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator BarDigitalSetter_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Bar Digital Setter"));

        /// <summary>
        /// Width 11 for the bar digital setter. Together with height 2 below, it uses the same 11
        /// by 2 strip as the horizontal analog setter.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_BarDigitalSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator BarDigitalSetter_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 11);

        /// <summary>
        /// Height 2, so the setter is a wide, short strip: 11 across by 2 down.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_BarDigitalSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator BarDigitalSetter_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 2);

        // BipolarDynamicBarGraph
        [HmiPropertyDefaultValueGeneratorExport("ew_BipolarDynamicBarGraph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator BipolarDynamicBarGraph_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Bipolar Dynamic Bar Graph"));

        /// <summary>
        /// Width 5 for the bipolar bar graph, the same as the plain dynamic bar graph further down.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_BipolarDynamicBarGraph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator BipolarDynamicBarGraph_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 5);

        /// <summary>
        /// Height 14 gives a tall 5 by 14 column. The plain DynamicBarGraph entries use the same
        /// two numbers.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_BipolarDynamicBarGraph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator BipolarDynamicBarGraph_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 14);


         //Button
        [HmiPropertyDefaultValueGeneratorExport("ew_Button", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Button_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Button"));

        /// <summary>
        /// Width 5 for the plain button. Button, LinkButton, PushButton and SwitchButton all start
        /// at 5 by 5.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Button", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Button_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 5);

        /// <summary>
        /// Height 5, completing the 5 by 5 button.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Button", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Button_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 5);

        /// <summary>
        /// Starts the button as the Icon type through the ButtonType alias that points into
        /// HmiGraphicEditor.MK. LinkButton and PushButton use the same value; SwitchButton has no
        /// button type entry here.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Button", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Button_ButtonTypeDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<ButtonType>(EwMkGadgetProperties.ButtonTypeProperty, ButtonType.Icon);

        /// <summary>
        /// Icon id 50 as a uint constant. The generic argument must stay uint so the value matches
        /// the type the property expects; a plain literal with another type argument would build a
        /// different generator type.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Button", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Button_IconIdDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<uint>(EwMkGadgetProperties.IconIdProperty, 50);

        //CircleDigitalSetter

        [HmiPropertyDefaultValueGeneratorExport("ew_CircleDigitalSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator CircleDigitalSetter_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Circle Digital Setter"));

        /// <summary>
        /// Width 11 for the circle setter, the same square size as the 11x11 analog clock.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_CircleDigitalSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator CircleDigitalSetter_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 11);

        /// <summary>
        /// Height 11, so the circle setter starts as an 11 by 11 square.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_CircleDigitalSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator CircleDigitalSetter_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 11);

        //Date
        [HmiPropertyDefaultValueGeneratorExport("ew_Date", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Date_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Date"));

        /// <summary>
        /// Width 8 for the date gadget, equal to the 24-hour clock's width.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Date", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Date_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 8);

        /// <summary>
        /// Height 2, giving an 8 by 2 date field, one unit shorter than the clocks.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Date", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Date_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 2);


        //DigitalClock12h
        [HmiPropertyDefaultValueGeneratorExport("ew_DigitalClock12h", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DigitalClock12h_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Digital Clock 12h"));

        /// <summary>
        /// Width 11 for the 12-hour clock, three units wider than the 24-hour clock's 8.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_DigitalClock12h", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DigitalClock12h_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 11);

        /// <summary>
        /// Height 3, giving 11 by 3. Both digital clocks share this height, so they differ only in
        /// width.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_DigitalClock12h", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DigitalClock12h_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 3);

        //DigitalClock24h
        [HmiPropertyDefaultValueGeneratorExport("ew_DigitalClock24h", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DigitalClock24h_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Digital Clock 24h"));

        /// <summary>
        /// Width 8 for the 24-hour clock: 11 minus 3 compared with the 12-hour variant.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_DigitalClock24h", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DigitalClock24h_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 8);

        /// <summary>
        /// Height 3, giving 8 by 3.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_DigitalClock24h", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DigitalClock24h_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 3);

        // DynamicBarGraph
        [HmiPropertyDefaultValueGeneratorExport("ew_DynamicBarGraph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DynamicBarGraph_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Dynamic Bar Graph"));

        /// <summary>
        /// Width 5 for the dynamic bar graph, identical to the bipolar variant.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_DynamicBarGraph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DynamicBarGraph_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 5);

        /// <summary>
        /// Height 14, making the same 5 by 14 column as BipolarDynamicBarGraph.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_DynamicBarGraph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DynamicBarGraph_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 14);

        //Gauge12
        [HmiPropertyDefaultValueGeneratorExport("ew_Gauge12", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Gauge12_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Gauge 12x8"));

        /// <summary>
        /// Width 12, the first number in the "Gauge 12x8" name above.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Gauge12", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Gauge12_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 12);

        /// <summary>
        /// Height 8, the second number in "Gauge 12x8". Name and size are kept in step only by
        /// hand.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Gauge12", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Gauge12_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 8);

        //Gauge18
        [HmiPropertyDefaultValueGeneratorExport("ew_Gauge18", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Gauge18_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Gauge 18x14"));

        /// <summary>
        /// Width 18, matching the "18x14" in the larger gauge's display name.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Gauge18", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Gauge18_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 18);

        /// <summary>
        /// Height 14, completing 18 by 14, the widest non-text footprint here.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Gauge18", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Gauge18_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 14);


        //Graph
        [HmiPropertyDefaultValueGeneratorExport("ew_Graph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Graph_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Graph"));

        /// <summary>
        /// Width 10 for the graph. InfoGraph uses the same 10 by 5 size.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Graph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Graph_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 10);

        /// <summary>
        /// Height 5, giving the graph a 10 by 5 area.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Graph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Graph_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 5);

        /// <summary>
        /// Time interval 10 as an int, on the property EwMkGadgetProperties.TimeInterval, which has
        /// no "Property" suffix unlike its neighbours. InfoGraph uses the same property and value.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Graph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Graph_TimeIntervalDefaultGenerator =
           new ConstantDefaultPropertyValueGenerator<int>(EwMkGadgetProperties.TimeInterval, 10);

        /// <summary>
        /// Label for the first data series, passed through _ so it is translated once at type
        /// initialisation, like the names. The matching colour entry follows.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Graph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Graph_Data0_LabelDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(EwMkGadgetProperties.Data0_LabelProperty, _("Data 0"));

        /// <summary>
        /// Red for the first series, from System.Windows.Media.Colors. The field is declared as the
        /// concrete generic generator rather than the interface. The Export attribute still names
        /// the interface contract, so it is offered to importers under the same contract as the
        /// other fields.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Graph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]

        public static readonly ConstantDefaultPropertyValueGenerator<Color> Graph_Data0_ColorDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<Color>(EwMkGadgetProperties.Data0_ColorProperty, Colors.Red);


        /// <summary>
        /// Label for the second series, written as its own field alongside the Data 0 label rather
        /// than built in a loop.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Graph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Graph_Data1_LabelDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(EwMkGadgetProperties.Data1_LabelProperty, _("Data 1"));

        /// <summary>
        /// Blue for the second series, again from the WPF Colors class. The text gadgets below use
        /// ColorsMK.Blue instead, which is a separate source.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Graph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]

        public static readonly ConstantDefaultPropertyValueGenerator<Color> Graph_Data1_ColorDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<Color>(EwMkGadgetProperties.Data1_ColorProperty, Colors.Blue);


        //HorizontalAnalogSetter
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalAnalogSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalAnalogSetter_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Horizontal Analog Setter"));

        /// <summary>
        /// Width 11 for the horizontal analog setter. The vertical analog setter swaps this to 2
        /// across and 11 down.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalAnalogSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalAnalogSetter_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 11);

        /// <summary>
        /// Height 2, giving 11 by 2, the transpose of the vertical analog setter's 2 by 11.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalAnalogSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalAnalogSetter_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 2);

        //HorizontalDigitalSetter
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalDigitalSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalDigitalSetter_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Horizontal Digital Setter"));

        /// <summary>
        /// Width 5 for the horizontal digital setter. The vertical variant is 2 by 5, the
        /// transpose.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalDigitalSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalDigitalSetter_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 5);

        /// <summary>
        /// Height 2, so this setter is 5 by 2.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalDigitalSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalDigitalSetter_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 2);

        //HorizontalText
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalText", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalText_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Horizontal Text"));

        /// <summary>
        /// Width 32 for horizontal text, the widest entry here, shared with the text indicator and
        /// the three schedulers.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalText", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalText_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 32);

        /// <summary>
        /// Height 1, a single row. With width 32 it forms a 32 by 1 band.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalText", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalText_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 1);

        /// <summary>
        /// Default text content, separate from the gadget name even though both show "Horizontal
        /// Text". Editing one string leaves the other unchanged.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalText", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalText_TextDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(GadgetProperties.TextProperty, _("Horizontal Text"));

        /// <summary>
        /// Font size Caption, written with the full namespace so the FontSize value resolves to the
        /// HmiData.EmbeddedWizard.MK enum. All four text gadgets share it.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalText", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly ConstantDefaultPropertyValueGenerator<FontSize> HorizontalText_FontSizeDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<FontSize>(EwMkGadgetProperties.FontSizeProperty, RALROVO.HmiData.EmbeddedWizard.MK.FontSize.Caption);

        /// <summary>
        /// Bold off by default. This is an explicit false constant rather than relying on an unset
        /// property.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalText", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalText_BoldTextDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(GadgetProperties.BoldTextProperty, false);

        /// <summary>
        /// Italic off, matching the bold setting.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalText", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalText_ItalicTextDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(GadgetProperties.ItalicTextProperty, false);

        /// <summary>
        /// Text colour from ColorsMK.Blue, the palette used by all four text gadgets here.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalText", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly ConstantDefaultPropertyValueGenerator<Color> HorizontalText_ColorDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<Color>(EwMkGadgetProperties.ColorProperty, ColorsMK.Blue);

        //HorizontalTextIndicator
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalTextIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalTextIndicator_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Horizontal Text Indicator"));

        /// <summary>
        /// Width 32 for the horizontal text indicator, the same band as horizontal text.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalTextIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalTextIndicator_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 32);

        /// <summary>
        /// Height 1, a single row.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalTextIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalTextIndicator_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 1);

        /// <summary>
        /// Caption font size, the same as horizontal text. This gadget has no default text entry,
        /// so its content starts without a value from this file.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalTextIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly ConstantDefaultPropertyValueGenerator<FontSize> HorizontalTextIndicator_FontSizeDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<FontSize>(EwMkGadgetProperties.FontSizeProperty, RALROVO.HmiData.EmbeddedWizard.MK.FontSize.Caption);

        /// <summary>
        /// Bold off.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalTextIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalTextIndicator_BoldTextDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(GadgetProperties.BoldTextProperty, false);

        /// <summary>
        /// Italic off.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalTextIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalTextIndicator_ItalicTextDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(GadgetProperties.ItalicTextProperty, false);

        /// <summary>
        /// ColorsMK.Blue, the same as horizontal text.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_HorizontalTextIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly ConstantDefaultPropertyValueGenerator<Color> HorizontalTextIndicator_ColorDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<Color>(EwMkGadgetProperties.ColorProperty, ColorsMK.Blue);

        //IconDynamic
        [HmiPropertyDefaultValueGeneratorExport("ew_IconDynamic", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator IconDynamic_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Icon Dynamic"));

        /// <summary>
        /// Width 5 for the dynamic icon. The static icon is smaller at 2 by 2.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_IconDynamic", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator IconDynamic_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 5);

        /// <summary>
        /// Height 5, giving the dynamic icon a 5 by 5 size.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_IconDynamic", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator IconDynamic_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 5);

        //IconStatic
        [HmiPropertyDefaultValueGeneratorExport("ew_IconStatic", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator IconStatic_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Icon Static"));

        /// <summary>
        /// Width 2 for the static icon, the same small square as the plain image.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_IconStatic", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator IconStatic_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 2);

        /// <summary>
        /// Height 2, so the static icon is 2 by 2.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_IconStatic", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator IconStatic_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 2);

         /// <summary>
         /// Icon id 50, the same as the buttons. The static icon sets no button type, only the id.
         /// </summary>
         [HmiPropertyDefaultValueGeneratorExport("ew_IconStatic", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator IconStatic_IconIdDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<uint>(EwMkGadgetProperties.IconIdProperty, 50);

        //Image
        [HmiPropertyDefaultValueGeneratorExport("ew_Image", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Image_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Image"));

        /// <summary>
        /// Width 2 for the plain image. ImageDynamic is larger at 5 by 5.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Image", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Image_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 2);

        /// <summary>
        /// Height 2, completing the 2 by 2 image.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Image", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Image_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 2);

         //ImageDynamic
        [HmiPropertyDefaultValueGeneratorExport("ew_ImageDynamic", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ImageDynamic_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Image Dynamic"));

        /// <summary>
        /// Width 5 for the dynamic image.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_ImageDynamic", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ImageDynamic_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 5);

        /// <summary>
        /// Height 5, so the dynamic image is 5 by 5, like the dynamic icon.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_ImageDynamic", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ImageDynamic_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 5);

        //InfoGraph
        [HmiPropertyDefaultValueGeneratorExport("ew_InfoGraph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator InfoGraph_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Info Graph"));

        /// <summary>
        /// Width 10 for the info graph, the same as the graph gadget.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_InfoGraph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator InfoGraph_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 10);

        /// <summary>
        /// Height 5, giving 10 by 5.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_InfoGraph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator InfoGraph_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 5);

        /// <summary>
        /// Time interval 10, the same property and value as Graph.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_InfoGraph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator InfoGraph_TimeIntervalDefaultGenerator =
           new ConstantDefaultPropertyValueGenerator<int>(EwMkGadgetProperties.TimeInterval, 10);

        /// <summary>
        /// Graph colour White from the WPF Colors class. The field is typed as the concrete
        /// generator but exported under the interface contract.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_InfoGraph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly ConstantDefaultPropertyValueGenerator<Color> InfoGraph_GraphColorDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<Color>(EwMkGadgetProperties.GraphColorProperty, Colors.White);

        /// <summary>
        /// Text colour is also White, the same value as the graph colour above.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_InfoGraph", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly ConstantDefaultPropertyValueGenerator<Color> InfoGraph_TextColorDefaultGenerator=
            new ConstantDefaultPropertyValueGenerator<Color>(EwMkGadgetProperties.TextColorProperty, Colors.White);

        //LinkButton
        [HmiPropertyDefaultValueGeneratorExport("ew_LinkButton", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator LinkButton_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Link Button"));

        /// <summary>
        /// Width 5 for the link button, within the shared 5 by 5 button size.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_LinkButton", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator LinkButton_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 5);

        /// <summary>
        /// Height 5.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_LinkButton", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator LinkButton_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 5);

        /// <summary>
        /// Icon button type, the same as Button and PushButton.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_LinkButton", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator LinkButton_ButtonTypeDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<ButtonType>(EwMkGadgetProperties.ButtonTypeProperty, ButtonType.Icon);

        /// <summary>
        /// Icon id 50 as uint, the same as the other icon-bearing gadgets.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_LinkButton", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator LinkButton_IconIdDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<uint>(EwMkGadgetProperties.IconIdProperty, 50);

        //PushButton
        [HmiPropertyDefaultValueGeneratorExport("ew_PushButton", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator PushButton_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Push Button"));

        /// <summary>
        /// Width 5 for the push button.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_PushButton", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator PushButton_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 5);

        /// <summary>
        /// Height 5.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_PushButton", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator PushButton_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 5);

        /// <summary>
        /// Icon button type.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_PushButton", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator PushButton_ButtonTypeDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<ButtonType>(EwMkGadgetProperties.ButtonTypeProperty, ButtonType.Icon);

        /// <summary>
        /// Icon id 50. Button, LinkButton and PushButton differ only in key and name here, not in
        /// these defaults.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_PushButton", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator PushButton_IconIdDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<uint>(EwMkGadgetProperties.IconIdProperty, 50);

        //RoomTemperatureIndicator
        [HmiPropertyDefaultValueGeneratorExport("ew_RoomTemperatureIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator RoomTemperatureIndicator_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Room Temperature Indicator"));

        /// <summary>
        /// Width 8 for the room temperature indicator.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_RoomTemperatureIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator RoomTemperatureIndicator_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 8);

        /// <summary>
        /// Height 8, making an 8 by 8 square, smaller than the 14 by 14 temperature setter.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_RoomTemperatureIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator RoomTemperatureIndicator_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 8);

        //SchedulerBool
        [HmiPropertyDefaultValueGeneratorExport("ew_SchedulerBool", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SchedulerBool_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Scheduler Bool"));

        /// <summary>
        /// Width 32 for the bool scheduler, the same as the other two schedulers.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_SchedulerBool", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SchedulerBool_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 32);

        /// <summary>
        /// Height 14, giving a 32 by 14 area, the largest footprint in this file by cell count: 32
        /// × 14 = 448.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_SchedulerBool", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SchedulerBool_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 14);

        /// <summary>
        /// Unlike the constant entries, this value is produced by a callback from the gadget and
        /// its linked variable. CreateCustom is told which property holds the variable link and
        /// which property receives the resulting state table. Each scheduler kind writes to its own
        /// target property: bool, int or real. HmiInheritance.InheritedValue is passed to the factory along
        /// with them.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_SchedulerBool", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SchedulerBool_BoolTpgStateMappingsDefaultGenerator =
            LinkedVariableGeneratorFactory.CreateCustom<HmiGraphicStateMappings, HmiLinkBase>(linkProperty: EwMkGadgetProperties.VariableProperty,
																								 targetProperty: EwMkGadgetProperties.BoolTpgStateMappingsProperty,
																								(target, variable) => GetDefaultBoolTpgStateMappings(target, variable), HmiInheritance.InheritedValue);


        //SchedulerInt
        [HmiPropertyDefaultValueGeneratorExport("ew_SchedulerInt", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SchedulerInt_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Scheduler Int"));

        /// <summary>
        /// Width 32 for the int scheduler.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_SchedulerInt", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SchedulerInt_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 32);

        /// <summary>
        /// Height 14, the same as the bool and real schedulers.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_SchedulerInt", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SchedulerInt_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 14);

         /// <summary>
         /// The int scheduler's state table is built by the int callback and written to
         /// IntTpgStateMappingsProperty. The link is still read from the shared VariableProperty,
         /// and InheritedValue is passed exactly as for the bool scheduler.
         /// </summary>
         [HmiPropertyDefaultValueGeneratorExport("ew_SchedulerInt", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SchedulerInt_IntTpgStateMappingsDefaultGenerator =
            LinkedVariableGeneratorFactory.CreateCustom<HmiGraphicStateMappings, HmiLinkBase>(linkProperty: EwMkGadgetProperties.VariableProperty,
																								 targetProperty: EwMkGadgetProperties.IntTpgStateMappingsProperty,
																								 (target, variable) => GetDefaultIntTpgStateMappings(target, variable), HmiInheritance.InheritedValue);


        //SchedulerReal
        [HmiPropertyDefaultValueGeneratorExport("ew_SchedulerReal", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SchedulerReal_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Scheduler Real"));

        /// <summary>
        /// Width 32 for the real scheduler.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_SchedulerReal", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SchedulerReal_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 32);

        /// <summary>
        /// Height 14, completing the shared 32 by 14 scheduler size.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_SchedulerReal", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SchedulerReal_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 14);

         /// <summary>
         /// Writes to RealTpgStateMappingsProperty through the real callback, whose fallback is the
         /// cloned int default table. The link property and inheritance argument match the other
         /// two schedulers.
         /// </summary>
         [HmiPropertyDefaultValueGeneratorExport("ew_SchedulerReal", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SchedulerReal_RealTpgStateMappingsDefaultGenerator =
            LinkedVariableGeneratorFactory.CreateCustom<HmiGraphicStateMappings, HmiLinkBase>(linkProperty: EwMkGadgetProperties.VariableProperty,
																								 targetProperty: EwMkGadgetProperties.RealTpgStateMappingsProperty,
																								 (target, variable) => GetDefaultRealTpgStateMappings(target, variable), HmiInheritance.InheritedValue);



        //SwitchButton
        [HmiPropertyDefaultValueGeneratorExport("ew_SwitchButton", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SwitchButton_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Switch Button"));

        /// <summary>
        /// Width 5 for the switch button. Unlike the other buttons it has no button type or icon id
        /// entries here.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_SwitchButton", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SwitchButton_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 5);

        /// <summary>
        /// Height 5.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_SwitchButton", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SwitchButton_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 5);

        //TemperatureSetter
        [HmiPropertyDefaultValueGeneratorExport("ew_TemperatureSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator TemperatureSetter_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Temperature Setter"));

        /// <summary>
        /// Width 14 for the temperature setter.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_TemperatureSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator TemperatureSetter_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 14);

        /// <summary>
        /// Height 14, so the setter is a 14 by 14 square, the largest square here.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_TemperatureSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator TemperatureSetter_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 14);

        //Timer
        [HmiPropertyDefaultValueGeneratorExport("ew_Timer", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Timer_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Timer"));

        /// <summary>
        /// Width 5 for the timer.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Timer", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Timer_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 5);

        /// <summary>
        /// Height 5, giving 5 by 5.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_Timer", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator Timer_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 5);

        //ValueBlock1
        [HmiPropertyDefaultValueGeneratorExport("ew_ValueBlock1", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock1_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Value Block 1"));

        /// <summary>
        /// Width 3 for the one-digit value block. Across ValueBlock1 to ValueBlock4 the width is
        /// twice the digit count plus one: 3, 5, 7, 9.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_ValueBlock1", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock1_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 3);

        /// <summary>
        /// Height 2, shared by all four value blocks.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_ValueBlock1", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock1_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 2);

        /// <summary>
        /// Format "#" has one hash, the same count as the block number. This entry is a literal,
        /// not passed through _, so it is not translated.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_ValueBlock1", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock1_FormatDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(EwMkGadgetProperties.FormatProperty, "#");

        //ValueBlock2
        [HmiPropertyDefaultValueGeneratorExport("ew_ValueBlock2", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock2_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Value Block 2"));

        /// <summary>
        /// Width 5 for two digits: 2 × 2 + 1 = 5.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_ValueBlock2", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock2_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 5);

        /// <summary>
        /// Height 2.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_ValueBlock2", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock2_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 2);

        /// <summary>
        /// Format "##", two hashes for the two-digit block.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_ValueBlock2", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock2_FormatDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(EwMkGadgetProperties.FormatProperty, "##");

        //ValueBlock3
        [HmiPropertyDefaultValueGeneratorExport("ew_ValueBlock3", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock3_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Value Block 3"));

        /// <summary>
        /// Width 7 for three digits: 2 × 3 + 1 = 7.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_ValueBlock3", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock3_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 7);

        /// <summary>
        /// Height 2.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_ValueBlock3", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock3_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 2);

        /// <summary>
        /// Format "###". Adding a fifth block in this pattern would mean width 11 and "#####".
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_ValueBlock3", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock3_FormatDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(EwMkGadgetProperties.FormatProperty, "###");

        //ValueBlock4
        [HmiPropertyDefaultValueGeneratorExport("ew_ValueBlock4", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock4_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Value Block 4"));

        /// <summary>
        /// Width 9 for four digits: 2 × 4 + 1 = 9, the widest value block.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_ValueBlock4", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock4_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 9);

        /// <summary>
        /// Height 2.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_ValueBlock4", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock4_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 2);

        /// <summary>
        /// Format "####", four hashes.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_ValueBlock4", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock4_FormatDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(EwMkGadgetProperties.FormatProperty, "####");

        //VerticalAnalogSetter
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalAnalogSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalAnalogSetter_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Vertical Analog Setter"));

        /// <summary>
        /// Width 2 for the vertical analog setter, the transpose of the horizontal analog setter's
        /// 11 by 2.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalAnalogSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalAnalogSetter_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 2);

        /// <summary>
        /// Height 11, so this setter is 2 by 11.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalAnalogSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalAnalogSetter_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 11);

        //VerticalDigitalSetter
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalDigitalSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalDigitalSetter_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Vertical Digital Setter"));

        /// <summary>
        /// Width 2 for the vertical digital setter.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalDigitalSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalDigitalSetter_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 2);

        /// <summary>
        /// Height 5, giving 2 by 5, the transpose of the horizontal digital setter's 5 by 2.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalDigitalSetter", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalDigitalSetter_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 5);

        //VerticalText
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalText", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalText_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Vertical Text"));

        /// <summary>
        /// Width 1 for vertical text, a single column.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalText", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalText_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 1);

        /// <summary>
        /// Height 18. This is not the transpose of horizontal text's 32 by 1; the long side is 18
        /// here, not 32.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalText", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalText_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 18);

        /// <summary>
        /// Default text content, a separate translated string from the display name even though
        /// both read "Vertical Text".
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalText", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalText_TextDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(GadgetProperties.TextProperty, _("Vertical Text"));

        /// <summary>
        /// Caption font size from the MK FontSize enum, as for the other text gadgets.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalText", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly ConstantDefaultPropertyValueGenerator<FontSize> VerticalText_FontSizeDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<FontSize>(EwMkGadgetProperties.FontSizeProperty, RALROVO.HmiData.EmbeddedWizard.MK.FontSize.Caption);

        /// <summary>
        /// Bold off.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalText", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalText_BoldTextDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(GadgetProperties.BoldTextProperty, false);

        /// <summary>
        /// Italic off.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalText", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalText_ItalicTextDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(GadgetProperties.ItalicTextProperty, false);

        /// <summary>
        /// ColorsMK.Blue text colour, the same as the horizontal text gadgets.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalText", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly ConstantDefaultPropertyValueGenerator<Color> VerticalText_ColorDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<Color>(EwMkGadgetProperties.ColorProperty, ColorsMK.Blue);

        //VerticalTextIndicator
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalTextIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalTextIndicator_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(NameProperty, _("Vertical Text Indicator"));

        /// <summary>
        /// Width 1, a single column for the vertical indicator.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalTextIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalTextIndicator_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(WidthProperty, 1);

        /// <summary>
        /// Height 18, giving 1 by 18, the same as vertical text.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalTextIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalTextIndicator_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(HeightProperty, 18);

        /// <summary>
        /// Caption font size. Like the horizontal indicator, this gadget has no default text entry.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalTextIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly ConstantDefaultPropertyValueGenerator<FontSize> VerticalTextIndicator_FontSizeDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<FontSize>(EwMkGadgetProperties.FontSizeProperty, RALROVO.HmiData.EmbeddedWizard.MK.FontSize.Caption);

        /// <summary>
        /// Bold off.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalTextIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalTextIndicator_BoldTextDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(GadgetProperties.BoldTextProperty, false);

        /// <summary>
        /// Italic off.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalTextIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalTextIndicator_ItalicTextDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(GadgetProperties.ItalicTextProperty, false);

        /// <summary>
        /// ColorsMK.Blue, the last of the four text colour entries. All four must be changed
        /// together to keep the text gadgets uniform.
        /// </summary>
        [HmiPropertyDefaultValueGeneratorExport("ew_VerticalTextIndicator", order: 10)]
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        public static readonly ConstantDefaultPropertyValueGenerator<Color> VerticalTextIndicator_ColorDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<Color>(EwMkGadgetProperties.ColorProperty, ColorsMK.Blue);

    }
}
