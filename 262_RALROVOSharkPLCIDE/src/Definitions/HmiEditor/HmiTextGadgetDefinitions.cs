/*
 * Central registry of text gadget definitions, where each public static field is one definition.
 * Each is exported through MEF as IHmiGadgetDefinition so a composition container can collect the
 * palette, and the gadget classes return these same fields from GadgetDefinition. A separate
 * export supplies category metadata that pairs the translated category name with its menu icon.
 * Most entries use the generic definition with a name, icon, gadget type and key, while the
 * template gadget has its own definition class.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	using System;
	using System.ComponentModel.Composition;
	using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

	public static class HmiTextGadgetDefinitions
	{
		/// <summary>
		/// Prefix for the keys below: nameSpace + ".AlarmStatusGadgetDefinition" gives
		/// "RALROVO.SharkPLC.IDE.Definitions.HmiEditor.AlarmStatusGadgetDefinition".
		/// </summary>
		private const string nameSpace = "RALROVO.SharkPLC.IDE.Definitions.HmiEditor";

		/// <summary>
		/// Exported under its own type, apart from the gadget definitions, tying the category name
		/// used by every entry here to the category's icon.
		/// </summary>
		[Export]
		public static readonly HmiGadgetCategoryMetadata TextGadgetsCategoryMetadata
			= new HmiGadgetCategoryMetadata(HmiTextGadgetCategoryNames.MainCategory,
				new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmiLcdMenuTemplate_16_enabled.png"));

		#region HmiTextGadgetBaseDefinitions and Inheritors

		/// <summary>
		/// Both alarm entries pass no canHostChildren argument, so they report false and build
		/// their empty instance through the generic fallback factory.
		/// </summary>
		[Export(typeof(IHmiGadgetDefinition))]
		public static readonly HmiTextGadgetBaseDefinition AlarmStatusGadget
			= new HmiTextGadgetDefinitionGeneric("Alarm",
			HmiTextGadgetCategoryNames.MainCategory,
			new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/Gadgets/alarm_16.png"), typeof(AlarmStatusGadget), nameSpace + ".AlarmStatusGadgetDefinition");

		[Export(typeof(IHmiGadgetDefinition))]
		public static readonly HmiTextGadgetBaseDefinition AlarmPointGadget
					= new HmiTextGadgetDefinitionGeneric("Alarm Point",
			HmiTextGadgetCategoryNames.MainCategory,
			new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/Gadgets/alarmPoint_16.png"), typeof(AlarmPointGadget), nameSpace + ".AlarmPointGadgetDefinition");

		/// <summary>
		/// The analog and digital indicator and setter entries each carry a
		/// HmiGadgetTypeSwitchExport for the other three, so adding a member to this group means
		/// editing each of the four entries. Only the two indicators pass true for canHostChildren.
		/// </summary>
		[Export(typeof(IHmiGadgetDefinition))]
		[HmiGadgetTypeSwitchExport(typeof (AnalogSetterGadget), true)]
		[HmiGadgetTypeSwitchExport(typeof (DigitalIndicatorGadget), true)]
		[HmiGadgetTypeSwitchExport(typeof (DigitalSetterGadget), true)]
		public static readonly HmiTextGadgetBaseDefinition AnalogIndicatorGadget
			= new HmiTextGadgetDefinitionGeneric("Analog Indicator",
			HmiTextGadgetCategoryNames.MainCategory,
			new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/Gadgets/analogIndicator_16.png"),
			typeof(AnalogIndicatorGadget), nameSpace + ".AnalogIndicatorGadgetDefinition", true);

		[Export(typeof(IHmiGadgetDefinition))]
		[HmiGadgetTypeSwitchExport(typeof (AnalogIndicatorGadget), true)]
		[HmiGadgetTypeSwitchExport(typeof (DigitalIndicatorGadget), true)]
		[HmiGadgetTypeSwitchExport(typeof (DigitalSetterGadget), true)]
		public static readonly HmiTextGadgetBaseDefinition AnalogSetterGadget
			= new HmiTextGadgetDefinitionGeneric("Analog Setter",
			HmiTextGadgetCategoryNames.MainCategory,
			new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/Gadgets/analogSetter_16.png"),
			typeof(AnalogSetterGadget), nameSpace + ".AnalogSetterGadgetDefinition");

		[Export(typeof(IHmiGadgetDefinition))]
		[HmiGadgetTypeSwitchExport(typeof (AnalogIndicatorGadget), true)]
		[HmiGadgetTypeSwitchExport(typeof (AnalogSetterGadget), true)]
		[HmiGadgetTypeSwitchExport(typeof (DigitalSetterGadget), true)]
		public static readonly HmiTextGadgetBaseDefinition DigitalIndicatorGadget
			= new HmiTextGadgetDefinitionGeneric("Digital Indicator",
			HmiTextGadgetCategoryNames.MainCategory,
			new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/Gadgets/digitalIndicator_16.png"),
			typeof(DigitalIndicatorGadget), nameSpace + ".DigitalIndicatorGadgetDefinition", true);

		[Export(typeof(IHmiGadgetDefinition))]
		[HmiGadgetTypeSwitchExport(typeof (AnalogIndicatorGadget), true)]
		[HmiGadgetTypeSwitchExport(typeof (AnalogSetterGadget), true)]
		[HmiGadgetTypeSwitchExport(typeof (DigitalIndicatorGadget), true)]
		public static readonly HmiTextGadgetBaseDefinition DigitalSetterGadget
			= new HmiTextGadgetDefinitionGeneric("Digital Setter",
			HmiTextGadgetCategoryNames.MainCategory,
			new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/Gadgets/digitalSetter_16.png"),
			typeof(DigitalSetterGadget), nameSpace + ".DigitalSetterGadgetDefinition");

		/// <summary>
		/// The only entry with its own definition class, which fixes its key and shares one static
		/// empty instance.
		/// </summary>
		[Export(typeof(IHmiGadgetDefinition))]
		public static readonly HmiTemplateGadgetDefinition HmiTemplateGadget
			= new HmiTemplateGadgetDefinition();

		/// <summary>
		/// Login and Static Text name each other as switch targets, and both pass true for
		/// canHostChildren.
		/// </summary>
		[Export(typeof(IHmiGadgetDefinition))]
		[HmiGadgetTypeSwitchExport(typeof (StaticTextGadget), true)]
		public static readonly HmiTextGadgetBaseDefinition LoginGadget
			= new HmiTextGadgetDefinitionGeneric("Login",
			HmiTextGadgetCategoryNames.MainCategory,
			new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/Gadgets/login_16.png"),
			typeof(LoginGadget), nameSpace + ".LoginGadgetDefinition", true);

		[Export(typeof(IHmiGadgetDefinition))]
		[HmiGadgetTypeSwitchExport(typeof(LoginGadget), true)]
		public static readonly HmiTextGadgetBaseDefinition StaticTextGadget
			= new HmiTextGadgetDefinitionGeneric("Static Text",
			HmiTextGadgetCategoryNames.MainCategory,
			new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/Gadgets/text_16.png"),
			typeof(StaticTextGadget), nameSpace + ".StaticTextGadgetDefinition", true);

		/// <summary>
		/// The two system date-time entries name each other as switch targets, and neither can host
		/// children.
		/// </summary>
		[Export(typeof(IHmiGadgetDefinition))]
		[HmiGadgetTypeSwitchExport(typeof (SystemDateTimeSetterGadget), true)]
		public static readonly HmiTextGadgetBaseDefinition SystemDateTimeIndicatorGadget
			= new HmiTextGadgetDefinitionGeneric("System DateTime Indicator",
			HmiTextGadgetCategoryNames.MainCategory,
			new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/Gadgets/systemDateTimeIndicator_16.png"),
			typeof(SystemDateTimeIndicatorGadget), nameSpace + ".SystemDateTimeSetterGadgetDefinition");

		[Export(typeof(IHmiGadgetDefinition))]
		[HmiGadgetTypeSwitchExport(typeof (SystemDateTimeIndicatorGadget), true)]
		public static readonly HmiTextGadgetBaseDefinition SystemDateTimeSetterGadget
			= new HmiTextGadgetDefinitionGeneric("System DateTime Setter",
			HmiTextGadgetCategoryNames.MainCategory,
			new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/Gadgets/systemDateTimeSetter_16.png"),
			typeof(SystemDateTimeSetterGadget), nameSpace + ".SystemDateTimeGadgetIndicatorDefinition");

		/// <summary>
		/// The three TPG entries have no switch exports and use the generic definition with its
		/// defaults, so they cannot host children.
		/// </summary>
		[Export(typeof(IHmiGadgetDefinition))]
		public static readonly HmiTextGadgetBaseDefinition BoolTPGGadget
			= new HmiTextGadgetDefinitionGeneric("TPG Bool",
			HmiTextGadgetCategoryNames.MainCategory,
			new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/Gadgets/tpgBool_16.png"),
			typeof(BoolTPGGadget), nameSpace + ".BoolTPGGadgetDefinition");

		[Export(typeof(IHmiGadgetDefinition))]
		public static readonly HmiTextGadgetBaseDefinition IntTPGGadget
			= new HmiTextGadgetDefinitionGeneric("TPG Int",
			HmiTextGadgetCategoryNames.MainCategory,
			new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/Gadgets/tpgInt_16.png"),
			typeof(IntTPGGadget), nameSpace + ".IntTPGGadgetDefinition");

		[Export(typeof(IHmiGadgetDefinition))]
		public static readonly HmiTextGadgetBaseDefinition RealTPGGadget
			= new HmiTextGadgetDefinitionGeneric("TPG Real",
			HmiTextGadgetCategoryNames.MainCategory,
			new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/Gadgets/tpgReal_16.png"),
			typeof(RealTPGGadget), nameSpace + ".RealTPGGadgetDefinition");

		#endregion
	}
}
