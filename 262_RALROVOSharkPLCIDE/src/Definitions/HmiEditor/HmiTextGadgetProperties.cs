/*
 * Declares the editor properties of HMI text gadgets as static definition objects, each created
 * once when the class is initialized. Most fields are built by PropertyDefinitions.DefineSimple
 * from a dotted key, a default value and a set of flags. The ItemDefinition and Definition
 * attributes on each field name the gadget types or interfaces that carry that property. One
 * property can serve several gadget types, and one gadget type can collect properties from many
 * fields. The inheritance-info property is reused from HmiGadgetBaseProperties, and the last four
 * definitions use a separate "Temporary." key prefix.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;



using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor {
	public static class HmiTextGadgetProperties
	{
		/// <summary>
		/// Attached to the IHmiTextGadget interface rather than to concrete gadgets, so it applies
		/// to whatever implements it. Unlike nearly every other property here, its flags leave out
		/// Overridable.
		/// </summary>
		[ItemDefinition, Definition(typeof(IHmiTextGadget))]
		public static readonly PropertyDefinitionBase<bool> IsLocked =
			PropertyDefinitions.DefineSimple("HmiEditor.IsLocked", false, flags: PropertyFlags.Serializable | PropertyFlags.Browsable);


		/// <summary>
		/// Shared by LinkedGadgetBase, StaticTextGadget and LoginGadget, so editing its key,
		/// default or flags changes all three at once. A null default means no text is set until
		/// one is assigned.
		/// </summary>
		[ItemDefinition
		// LinkedGadgetBase ---
			, Definition(typeof(LinkedGadgetBase))
			, Definition(typeof(StaticTextGadget))
		// LoginGadget ---
			, Definition(typeof(LoginGadget))
		]
		public static readonly PropertyDefinitionBase<string> DisplayNameLcd =
			PropertyDefinitions.DefineSimple<string>("HmiEditor.DisplayNameLcd",
			defaultValue: null,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);
	

		/// <summary>
		/// The field name and the key differ: code that refers to this property by its key must use
		/// "HmiEditor.LinkedObject", not "Link". Renaming the field leaves the key unchanged.
		/// </summary>
		[ItemDefinition
		// LinkedGadgetBase ---
			,Definition(typeof(LinkedGadgetBase))
		// HmiTemplateGadget ---	
		    ,Definition(typeof(HmiTemplateGadget))
		]
		public static readonly PropertyDefinitionBase<HmiLinkBase> Link =
			PropertyDefinitions.DefineSimple<HmiLinkBase>("HmiEditor.LinkedObject", 
			defaultValue: null,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);

		/// <summary>
		/// Same value type and flags as Link, but under its own key, so the two date-time gadgets
		/// keep a connection separate from any other link.
		/// </summary>
		[ItemDefinition
		// SystemDateTimeIndicatorGadget ---
			, Definition(typeof(SystemDateTimeIndicatorGadget))
		// SystemDateTimeSetterGadget ---
			, Definition(typeof(SystemDateTimeSetterGadget))
		]
		public static readonly PropertyDefinitionBase<HmiLinkBase> SystemDateTimeConnection = PropertyDefinitions.DefineSimple<HmiLinkBase>("HmiEditor.SystemDateTimeConnection"
			, defaultValue: null
			, flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);

		/// <summary>
		/// Only HmiTemplateGadget declares this property, and that gadget also carries Link, so it
		/// holds both a template and a link.
		/// </summary>
		[ItemDefinition
			, Definition(typeof(HmiTemplateGadget))
		]
		public static readonly PropertyDefinitionBase<TemplateLink> Template =
			PropertyDefinitions.DefineSimple<TemplateLink>("HmiEditor.Template",
			defaultValue: null, 
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);

		/// <summary>
		/// The comma after the last Definition is a legal trailing comma in a C# attribute list and
		/// adds no further type.
		/// </summary>
		[ItemDefinition
		// AnalogIndicatorGadget ---	
			,Definition(typeof(AnalogIndicatorGadget))
		// AnalogSetterGadget ---
			, Definition(typeof(AnalogSetterGadget)),
			]
		public static readonly PropertyDefinitionBase<string> Unit = 
			PropertyDefinitions.DefineSimple<string>("HmiEditor.Unit", 
			defaultValue: null,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);


		/// <summary>
		/// Declared for one more gadget type than Unit, since RealTPGGadget is included here.
		/// </summary>
		[ItemDefinition
		// AnalogIndicatorGadget ---	
			,Definition(typeof(AnalogIndicatorGadget))
		// AnalogSetterGadget ---
			, Definition(typeof(AnalogSetterGadget))
		// RealTPGGadget --- 
			, Definition(typeof(RealTPGGadget))]
		public static readonly PropertyDefinitionBase<string> FormattingString =
			PropertyDefinitions.DefineSimple<string>("HmiEditor.FormattingString",
			defaultValue: null,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);

		/// <summary>
		/// Nullable, so a null default can stand for no step set, which is distinct from a step of
		/// 0.
		/// </summary>
		[ItemDefinition
		// AnalogSetterGadget ---
			, Definition(typeof(AnalogSetterGadget))
		// RealTPGGadget --- 
			, Definition(typeof(RealTPGGadget))]
		public static readonly PropertyDefinitionBase<double?> Step =
			PropertyDefinitions.DefineSimple<double?>("HmiEditor.Step",
			defaultValue: null,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);

		/// <summary>
		/// Declared for the same two gadget types as Step and Max. Null means no lower bound value
		/// is set.
		/// </summary>
		[ItemDefinition
		// AnalogSetterGadget ---
			, Definition(typeof(AnalogSetterGadget))
		// RealTPGGadget --- 
			, Definition(typeof(RealTPGGadget))]
		public static readonly PropertyDefinitionBase<double?> Min =
			PropertyDefinitions.DefineSimple<double?>("HmiEditor.Min",
			defaultValue: null,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);

		/// <summary>
		/// Paired with Min. Nothing in these definitions checks that Min does not exceed Max.
		/// </summary>
		[ItemDefinition
		// AnalogSetterGadget ---
			, Definition(typeof(AnalogSetterGadget))
		// RealTPGGadget --- 
			, Definition(typeof(RealTPGGadget))]
		public static readonly PropertyDefinitionBase<double?> Max =
			PropertyDefinitions.DefineSimple<double?>("HmiEditor.Max",
			defaultValue: null,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);


		/// <summary>
		/// The only property with a non-null reference default, StateMappings.Default, instead of
		/// null. It is shared by both digital gadgets, IntTPGGadget and AlarmPointGadget.
		/// </summary>
		[ItemDefinition
		// DigitalIndicatorGadget ---
			, Definition(typeof(DigitalIndicatorGadget))
		// DigitalSetterGadget ---
			, Definition(typeof(DigitalSetterGadget))
		// IntTPGGadget --- 
			, Definition(typeof(IntTPGGadget))
		// AlarmPointGadget ---
			,Definition(typeof(AlarmPointGadget))]
		public static readonly PropertyDefinitionBase<StateMappings> StatesMapping =
			PropertyDefinitions.DefineSimple<StateMappings>("HmiEditor.StatesMapping",
			defaultValue: StateMappings.Default,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);

	
		
		/// <summary>
		/// Declared together with ActionAlarmMemoryReset for the same two alarm gadget types. Each
		/// holds a string that defaults to null.
		/// </summary>
		[ItemDefinition
		// AlarmStatusGadget ---
			, Definition(typeof(AlarmStatusGadget))
		// AlarmPointGadget ---
			,Definition(typeof(AlarmPointGadget))]
		public static readonly PropertyDefinitionBase<string> ActionAlarmAcknowledge =
			PropertyDefinitions.DefineSimple<string>("HmiEditor.ActionAlarmAcknowledge",
			defaultValue: null,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);


		/// <summary>
		/// Pairs with ActionAlarmAcknowledge and is declared for exactly the same gadget types.
		/// </summary>
		[ItemDefinition
		// AlarmStatusGadget ---
			, Definition(typeof(AlarmStatusGadget))
		// AlarmPointGadget ---
			,Definition(typeof(AlarmPointGadget))]
		public static readonly PropertyDefinitionBase<string> ActionAlarmMemoryReset =
			PropertyDefinitions.DefineSimple<string>("HmiEditor.ActionAlarmMemoryReset",
			defaultValue: null,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);


		/// <summary>
		/// This and the next two link properties are declared only for AlarmStatusGadget, each
		/// under its own key, so the gadget can hold three separate links.
		/// </summary>
		[ItemDefinition
		// AlarmStatusGadget ---
			,Definition(typeof(AlarmStatusGadget))]
		public static readonly PropertyDefinitionBase<HmiLinkBase> AlarmStatusVariable =
			PropertyDefinitions.DefineSimple<HmiLinkBase>("HmiEditor.AlarmStatusVariable",
			defaultValue: null,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);

		/// <summary>
		/// The second of the three AlarmStatusGadget links.
		/// </summary>
		[ItemDefinition
		// AlarmStatusGadget ---
			,Definition(typeof(AlarmStatusGadget))]
		public static readonly PropertyDefinitionBase<HmiLinkBase> AcknowledgeVariable =
			PropertyDefinitions.DefineSimple<HmiLinkBase>("HmiEditor.AcknowledgeVariable",
			defaultValue: null,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);

		/// <summary>
		/// The third of the three AlarmStatusGadget links.
		/// </summary>
		[ItemDefinition
		// AlarmStatusGadget ---
			,Definition(typeof(AlarmStatusGadget))]
		public static readonly PropertyDefinitionBase<HmiLinkBase> ResetVariable =
			PropertyDefinitions.DefineSimple<HmiLinkBase>("HmiEditor.ResetVariable",
			defaultValue: null,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);

		/// <summary>
		/// The single state link for AlarmPointGadget. That gadget also gets StatesMapping and both
		/// alarm action strings from the definitions above.
		/// </summary>
		[ItemDefinition
		// AlarmPointGadget ---
			,Definition(typeof(AlarmPointGadget))]
		public static readonly PropertyDefinitionBase<HmiLinkBase> AlarmPointStateVariable =
			PropertyDefinitions.DefineSimple<HmiLinkBase>("HmiEditor.AlarmPointStateVariable",
			defaultValue: null,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);


		/// <summary>
		/// A plain string with no constraint in its definition, so any length or content, or null
		/// by default, passes through this declaration.
		/// </summary>
		[ItemDefinition
		// LoginGadget ---
			, Definition(typeof(LoginGadget))]
		public static readonly PropertyDefinitionBase<string> Pin =
			PropertyDefinitions.DefineSimple<string>("HmiEditor.Pin",
			defaultValue: null,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);

		/// <summary>
		/// new TimeSpan() is TimeSpan.Zero, so an unset timeout reads as a zero duration rather
		/// than null.
		/// </summary>
		[ItemDefinition
		// LoginGadget ---
			,Definition(typeof(LoginGadget))]
		public static readonly PropertyDefinitionBase<TimeSpan> Timeout =
			PropertyDefinitions.DefineSimple<TimeSpan>("HmiEditor.Timeout",
			defaultValue: new TimeSpan(),
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);


		/// <summary>
		/// Boolean companion to Min for RealTPGGadget only. It defaults to false, so a Min value
		/// alone leaves this flag off.
		/// </summary>
		[ItemDefinition
		// RealTPGGadget --- 
			, Definition(typeof(RealTPGGadget))]
		public static readonly PropertyDefinitionBase<bool> ApplyMin =
			PropertyDefinitions.DefineSimple<bool>("HmiEditor.ApplyMin",
			defaultValue: false,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);

		/// <summary>
		/// Boolean companion to Max, declared and defaulted the same way as ApplyMin.
		/// </summary>
		[ItemDefinition
		// RealTPGGadget --- 
			, Definition(typeof(RealTPGGadget))]
		public static readonly PropertyDefinitionBase<bool> ApplyMax =
			PropertyDefinitions.DefineSimple<bool>("HmiEditor.ApplyMax",
			defaultValue: false,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);

		/// <summary>
		/// Not a new definition: it returns the very object held by
		/// HmiGadgetBaseProperties.PropertyInheritanceInfo. Both names therefore refer to one key
		/// and one default, and it is additionally attached to IHmiTextGadget.
		/// </summary>
		[ItemDefinition
			// IHmiTextGadget ---
			, Definition(typeof(IHmiTextGadget))]
		public static readonly PropertyDefinitionBase<HmiPropertyInheritanceInfo> PropertyInheritanceInfo =
			HmiGadgetBaseProperties.PropertyInheritanceInfo;

		/// <summary>
		/// Declared together with FalseText for BoolTPGGadget only. Both default to null.
		/// </summary>
		[ItemDefinition
		// BoolTPGGadget ---		
			, Definition(typeof(BoolTPGGadget))]
		public static readonly PropertyDefinitionBase<string> TrueText =
			PropertyDefinitions.DefineSimple<string>("HmiEditor.TrueText",
			defaultValue: null,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);

		/// <summary>
		/// The counterpart of TrueText, with the same type, default and flags.
		/// </summary>
		[ItemDefinition
		// BoolTPGGadget ---		
			, Definition(typeof(BoolTPGGadget))]
		public static readonly PropertyDefinitionBase<string> FalseText =
			PropertyDefinitions.DefineSimple<string>("HmiEditor.FalseText",
			defaultValue: null,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);
		
		/// <summary>
		/// Attached to an interface, and the only boolean here that defaults to true, so a gadget
		/// type implementing IAutomatedSpacesGadget starts with it on.
		/// </summary>
		[ItemDefinition
		// IAutomatedSpacesGadget ---
			, Definition(typeof(IAutomatedSpacesGadget))]
		public static readonly PropertyDefinitionBase<bool> AutomatedSpaces =
			PropertyDefinitions.DefineSimple<bool>("HmiEditor.AutomatedSpaces",
			defaultValue: true,
			flags: PropertyFlags.Browsable | PropertyFlags.Serializable | PropertyFlags.Overridable);

		/// <summary>
		/// Keys under which the TPG exporters register the links they derive from a scheduler's
		/// variable link (its value, output, exceptions and default value parts); nothing is stored
		/// under them, as with the data-point table's keys of the same names (156).
		/// </summary>
		public static readonly TemporaryPropertyDefinition<HmiLinkBase, object> TpgValueLinkProperty = new TemporaryPropertyDefinition<HmiLinkBase, object>("Temporary.HmiEditor.TpgValueLink", getter: target => throw new NotImplementedException(), setter: (target, value) => throw new NotImplementedException());

		/// <summary>
		/// Like the value-link key above, it is built with the TemporaryPropertyDefinition
		/// constructor and lambdas instead of DefineSimple, and takes no flags or default.
		/// </summary>
		public static readonly TemporaryPropertyDefinition<HmiLinkBase, object> TpgOutputLinkProperty = new TemporaryPropertyDefinition<HmiLinkBase, object>("Temporary.HmiEditor.TpgOutputLink", getter: target => throw new NotImplementedException(), setter: (target, value) => throw new NotImplementedException());

		/// <summary>
		/// Keyed "Temporary.HmiEditor.TpgExceptionsLink". The "Temporary." prefix keeps it apart
		/// from the "HmiEditor." keys of the properties above.
		/// </summary>
		public static readonly TemporaryPropertyDefinition<HmiLinkBase, object> TpgExceptionsLinkProperty = new TemporaryPropertyDefinition<HmiLinkBase, object>("Temporary.HmiEditor.TpgExceptionsLink", getter: target => throw new NotImplementedException(), setter: (target, value) => throw new NotImplementedException());

		/// <summary>
		/// The last of the four temporary keys. It has the same shape as the other three, differing
		/// only in its name.
		/// </summary>
		public static readonly TemporaryPropertyDefinition<HmiLinkBase, object> TpgDefaultValueLinkProperty = new TemporaryPropertyDefinition<HmiLinkBase, object>("Temporary.HmiEditor.TpgDefaultValueLink", getter: target => throw new NotImplementedException(), setter: (target, value) => throw new NotImplementedException());
	}


}
