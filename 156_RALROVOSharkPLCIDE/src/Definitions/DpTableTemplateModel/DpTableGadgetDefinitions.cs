/*
 * Declares the fixed set of data point table gadget definitions and their shared category. Each is
 * published through MEF export attributes, so a composition container can collect them as
 * IHmiGadgetDefinition instances. A gadget's stored type id ties it back to one of these entries,
 * and each entry carries a data point type key next to its name and icon. Entries come in input
 * and output pairs per value kind, plus TPG, alarm and connection status entries.
 */
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
    public static class DpTableGadgetDefinitions
    {
        /// <summary>
        /// Must stay above the metadata field: static initialisers run in textual order, so moving
        /// it below would pass null into HmiGadgetCategoryMetadata.
        /// DpTableGadgetDefinition.Category also reads this field.
        /// </summary>
        public static readonly string ScadaGadgetsCategory = GT._("Data Point Table Gadgets");

        /// <summary>
        /// Exported under its own type, unlike the definitions below, so it is picked up separately
        /// from the gadget list.
        /// </summary>
        [Export]
        public static readonly HmiGadgetCategoryMetadata ScadaGadgetsCategoryMetadata = new HmiGadgetCategoryMetadata(
            ScadaGadgetsCategory,
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.ExportImport.Scada;component/Resources/Images/dataPointTable_16_enabled.png"));

        /// <summary>
        /// Type ids are what DpTableGadget persists and what GadgetDefinition matches, so renaming
        /// one leaves saved gadgets without a definition. Most follow "dp_" plus the camel-cased
        /// key; for example, key DigitalInput gives dp_digitalInput.
        /// </summary>
        [Export(typeof(IHmiGadgetDefinition))]
        public static readonly DpTableGadgetDefinition DigitalInput = new DpTableGadgetDefinition(
          name: GT._("Digital Input"),
          typeId: "dp_digitalInput",
          icon: new Uri(@"pack://application:,,,/RALROVO.SharkPLC.IDE.ExportImport.Scada;component/Resources/Images/Gadgets/digitalInput_16.png"),
          dataPointTypeKey: "DigitalInput"
        );

        /// <summary>
        /// Each input entry has an output twin that differs only in direction. Ids must remain
        /// unique because the lookup returns the first match.
        /// </summary>
        [Export(typeof(IHmiGadgetDefinition))]
        public static readonly DpTableGadgetDefinition DigitalOutput = new DpTableGadgetDefinition(
          name: GT._("Digital Output"),
          typeId: "dp_digitalOutput",
          icon: new Uri(@"pack://application:,,,/RALROVO.SharkPLC.IDE.ExportImport.Scada;component/Resources/Images/Gadgets/digitalOutput_16.png"),
          dataPointTypeKey: "DigitalOutput"
        );

        [Export(typeof(IHmiGadgetDefinition))]
        public static readonly DpTableGadgetDefinition AnalogInput = new DpTableGadgetDefinition(
          name: GT._("Analog Input"),
          typeId: "dp_analogInput",
          icon: new Uri(@"pack://application:,,,/RALROVO.SharkPLC.IDE.ExportImport.Scada;component/Resources/Images/Gadgets/analogInput_16.png"),
          dataPointTypeKey: "AnalogInput"
        );

        [Export(typeof(IHmiGadgetDefinition))]
        public static readonly DpTableGadgetDefinition AnalogOutput = new DpTableGadgetDefinition(
          name: GT._("Analog Output"),
          typeId: "dp_analogOutput",
          icon: new Uri(@"pack://application:,,,/RALROVO.SharkPLC.IDE.ExportImport.Scada;component/Resources/Images/Gadgets/analogOutput_16.png"),
          dataPointTypeKey: "AnalogOutput"
        );

        [Export(typeof(IHmiGadgetDefinition))]
        public static readonly DpTableGadgetDefinition StringInput = new DpTableGadgetDefinition(
          name: GT._("String Input"),
          typeId: "dp_stringInput",
          icon: new Uri(@"pack://application:,,,/RALROVO.SharkPLC.IDE.ExportImport.Scada;component/Resources/Images/Gadgets/stringInput_16.png"),
          dataPointTypeKey: "StringInput"
        );

        [Export(typeof(IHmiGadgetDefinition))]
        public static readonly DpTableGadgetDefinition StringOutput = new DpTableGadgetDefinition(
          name: GT._("String Output"),
          typeId: "dp_stringOutput",
          icon: new Uri(@"pack://application:,,,/RALROVO.SharkPLC.IDE.ExportImport.Scada;component/Resources/Images/Gadgets/stringOutput_16.png"),
          dataPointTypeKey: "StringOutput"
        );

        [Export(typeof(IHmiGadgetDefinition))]
        public static readonly DpTableGadgetDefinition DateTimeInput = new DpTableGadgetDefinition(
          name: GT._("DateTime Input"),
          typeId: "dp_dateTimeInput",
          icon: new Uri(@"pack://application:,,,/RALROVO.SharkPLC.IDE.ExportImport.Scada;component/Resources/Images/Gadgets/dateTimeInput_16.png"),
          dataPointTypeKey: "DateTimeInput"
        );

        [Export(typeof(IHmiGadgetDefinition))]
        public static readonly DpTableGadgetDefinition DateTimeOutput = new DpTableGadgetDefinition(
          name: GT._("DateTime Output"),
          typeId: "dp_dateTimeOutput",
          icon: new Uri(@"pack://application:,,,/RALROVO.SharkPLC.IDE.ExportImport.Scada;component/Resources/Images/Gadgets/dateTimeOutput_16.png"),
          dataPointTypeKey: "DateTimeOutput"
        );

        [Export(typeof(IHmiGadgetDefinition))]
        public static readonly DpTableGadgetDefinition TimeSpanInput = new DpTableGadgetDefinition(
          name: GT._("TimeSpan Input"),
          typeId: "dp_timeSpanInput",
          icon: new Uri(@"pack://application:,,,/RALROVO.SharkPLC.IDE.ExportImport.Scada;component/Resources/Images/Gadgets/timeSpanInput_16.png"),
          dataPointTypeKey: "TimeSpanInput"
        );

        [Export(typeof(IHmiGadgetDefinition))]
        public static readonly DpTableGadgetDefinition TimeSpanOutput = new DpTableGadgetDefinition(
          name: GT._("TimeSpan Output"),
          typeId: "dp_timeSpanOutput",
          icon: new Uri(@"pack://application:,,,/RALROVO.SharkPLC.IDE.ExportImport.Scada;component/Resources/Images/Gadgets/timeSpanOutput_16.png"),
          dataPointTypeKey: "TimeSpanOutput"
        );

        /// <summary>
        /// The key TPG is upper case while the type id is dp_tpg, so the camel-case pattern of the
        /// other entries does not hold letter for letter here.
        /// </summary>
        [Export(typeof(IHmiGadgetDefinition))]
        public static readonly DpTableGadgetDefinition Tpg = new DpTableGadgetDefinition(
          name: GT._("TPG"),
          typeId: "dp_tpg",
          icon: new Uri(@"pack://application:,,,/RALROVO.SharkPLC.IDE.ExportImport.Scada;component/Resources/Images/Gadgets/tpgInt_16.png"),
          dataPointTypeKey: "TPG"
        );

        /// <summary>
        /// Kept apart from AlarmStatus below by both type id and key.
        /// </summary>
        [Export(typeof(IHmiGadgetDefinition))]
        public static readonly DpTableGadgetDefinition AlarmPoint = new DpTableGadgetDefinition(
          name: GT._("Alarm Point"),
          typeId: "dp_alarmPoint",
          icon: new Uri(@"pack://application:,,,/RALROVO.SharkPLC.IDE.ExportImport.Scada;component/Resources/Images/Gadgets/alarmPoint_16.png"),
          dataPointTypeKey: "AlarmPoint"
        );

        /// <summary>
        /// Name and key differ here: the display name is the short "Alarm", while the id and key
        /// use AlarmStatus.
        /// </summary>
        [Export(typeof(IHmiGadgetDefinition))]
        public static readonly DpTableGadgetDefinition AlarmStatus = new DpTableGadgetDefinition(
          name: GT._("Alarm"),
          typeId: "dp_alarmStatus",
          icon: new Uri(@"pack://application:,,,/RALROVO.SharkPLC.IDE.ExportImport.Scada;component/Resources/Images/Gadgets/alarm_16.png"),
          dataPointTypeKey: "AlarmStatus"
        );

        /// <summary>
        /// Reuses the digital input icon. Its key, ControllerConnectionError, differs in wording
        /// from its type id, so code matching on the key must use that exact string.
        /// </summary>
        [Export(typeof(IHmiGadgetDefinition))]
        public static readonly DpTableGadgetDefinition ControllerConnectionStatus = new DpTableGadgetDefinition(
            name: GT._("Controller Connection Status"),
            typeId: "dp_controllerConnectionStatus",
            icon: new Uri(@"pack://application:,,,/RALROVO.SharkPLC.IDE.ExportImport.Scada;component/Resources/Images/Gadgets/digitalInput_16.png"),
            dataPointTypeKey: "ControllerConnectionError"
        );
    }
}
