/*
 * Describes how Kbus hardware settings appear in the user interface, using private static fields.
 * Each field carries attributes that mark it for discovery. There are two kinds of entry. Type
 * entries, marked Definition(typeof(Type)), map every listed value of an enum to a display string
 * that goes through gettext. Property entries, marked Definition(typeof(PropertyDefinitionBase)),
 * give one Kbus property its display name, hint, writability, assignability and, for most, a
 * property-grid group. No code in the class reads any field, so outside use has to go through
 * reflection. A property entry and the enum entry beside it are not linked here, so an added enum
 * value gets a label only if it is also added to the matching dictionary.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	/// <summary>
	/// Holds only field initializers and no methods. Because the class is static it cannot be
	/// instantiated. Its fields are built by the type's static initializer in the order they are
	/// written, so any exception thrown by one initializer makes the whole type fail to initialize.
	/// </summary>
	internal static class PropertiesMetadata
	{
		#region Analog Input default type

		/// <summary>
		/// Maps AnalogInputType values, as boxed enum keys in a Dictionary&lt;object, string&gt;,
		/// to labels. Each label gives a sensor, a range in degC and a step after the slash; for
		/// example, Pt100 covers -200 to 850 in 0.1 steps. The collection initializer calls Add for
		/// each pair, so a repeated key throws and fails the class initialization.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusAnalogInputTypeMeta =
			MetadataDefinition.Create(typeof(AnalogInputType),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ AnalogInputType.Pt100_m200_850, _("Pt100 (-200..850 degC / 0.1)") },
					{ AnalogInputType.Ni100_m60_250, _("Ni100 (-60..250 degC / 0.1)") },
					{ AnalogInputType.Pt1000_m200_850, _("Pt1000 (-200..850 degC / 0.1)") },
					{ AnalogInputType.Pt500_m200_850, _("Pt500 (-200..850 degC / 0.1)") },
					{ AnalogInputType.Pt200_m200_850, _("Pt200 (-200..850 degC / 0.1)") },
					{ AnalogInputType.Ni1000_6180_m60_250, _("Ni1000/6180 (-60..250 degC / 0.1)") },
					{ AnalogInputType.Ni120_m80_260, _("Ni120 (-80..260 degC / 0.1)") },
					{ AnalogInputType.Ni1000_5000_m60_250, _("Ni1000/5000 (-60..250 degC / 0.1)") },
					{ AnalogInputType.Ni1000_6180_m50_150, _("Ni1000/6180 (-50..150 degC / 0.01)") },
					{ AnalogInputType.Ni1000_5000_m50_150, _("Ni1000/5000 (-50..150 degC / 0.01)") },
					{ AnalogInputType.Pt1000_m50_150, _("Pt1000 (-50..150 degC / 0.01)") },
					{ AnalogInputType.Resistance1_5k, _("Resistance 1 (0..5 kOhm / 0.2 Ohm)") },
					{ AnalogInputType.Resistance2_1k2, _("Resistance 2 (0..1.2 kOhm / 0.05 Ohm)") }
				});

		/// <summary>
		/// Create takes the property key followed by alternating metadata keys and values. Every
		/// property entry in this class sets IsWritableWhenPrototyped and IsAssignable to true.
		/// Each one also restricts assignment to a new one-element array holding KbusProtocol.Key.
		/// The PropertyPath initializer adds a single segment, so the property sits in a one-level
		/// group.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusAnalogInputTypePropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.AnalogInputType,
				MetadataProperties.DisplayName, _("Analog Input Type"),
				MetadataProperties.Hint, _("Analog Input Type"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// A separate enum, with its own dictionary, for the 750_471 variant. It mixes Disabled,
		/// voltage ranges and current ranges in one list. Several labels are the same source
		/// strings used by CurrentInputRange and OutputVoltageRange, so gettext serves them one
		/// shared translation.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_AnalogInputType750_471Meta =
			MetadataDefinition.Create(typeof(AnalogInputType_750_471),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ AnalogInputType_750_471.Disabled, _("Disabled") },
					{ AnalogInputType_750_471.Voltage_0_p10_V, _("Voltage 0 .. +10 V") },
					{ AnalogInputType_750_471.Voltage_m10_p10_V, _("Voltage -10 .. +10 V") },
					{ AnalogInputType_750_471.Current_00_200_mA, _("Current 0 .. 20 mA") },
					{ AnalogInputType_750_471.Current_40_200_mA, _("Current 4 .. 20 mA") },
					{ AnalogInputType_750_471.Current_36_210_mA, _("Current 3.6 .. 21 mA (Namur)") },
					{ AnalogInputType_750_471.Current_m200_p200_mA, _("Current -20 .. +20 mA") },
					{ AnalogInputType_750_471.Voltage_m02_p02_V, _("Voltage -200 .. +200 mV") }
				});

		/// <summary>
		/// Uses the same display name and hint as the generic analog input type entry above. In the
		/// grid the two can be told apart only by which Kbus property a module actually carries.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusAnalogInputType_750_471PropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.AnalogInputType_750_471,
				MetadataProperties.DisplayName, _("Analog Input Type"),
				MetadataProperties.Hint, _("Analog Input Type"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		#endregion

		#region Analog Input

		/// <summary>
		/// Per-channel enable setting, placed in the shared analog group. Its display name and hint
		/// are the same text, which is the pattern most property entries below follow.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusChannelEnabledPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.ChannelEnabled,
				MetadataProperties.DisplayName, _("Channel Enabled"),
				MetadataProperties.Hint, _("Channel Enabled"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		#endregion

		#region Calibration Data

		/// <summary>
		/// Labels for the two CalibrationData values. The same pair of texts is repeated for the
		/// 750_471 and Inverted enums, because each enum type needs its own dictionary keyed by its
		/// own values.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusCalibrationDataTypeMeta =
			MetadataDefinition.Create(typeof(CalibrationData),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ CalibrationData.Manufacturer, _("Manufacturer") },
					{ CalibrationData.User, _("User") }
				});

		/// <summary>
		/// The hint states the raw codes Manufacturer = 0 and User = 1 as plain text. Nothing here
		/// checks that text against the enum, so the hint must be edited by hand if the enum values
		/// change.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusCalibrationDataPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.CalibrationData,
				MetadataProperties.DisplayName, _("Calibration Data"),
				MetadataProperties.Hint, _("Calibration Data (Manufacturer = 0, User = 1)"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// Same two labels as CalibrationData, but keyed by a distinct enum. The matching property
		/// entry announces different raw codes for it.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusCalibrationData_750_471TypeMeta =
			MetadataDefinition.Create(typeof(CalibrationData_750_471),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ CalibrationData_750_471.Manufacturer, _("Manufacturer") },
					{ CalibrationData_750_471.User, _("User") }
				});

		/// <summary>
		/// This hint announces Manufacturer = 2 and User = 1. That is the only visible difference
		/// from the other two calibration properties, which share the display name Calibration
		/// Data.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusCalibrationData_750_471PropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.CalibrationData_750_471,
				MetadataProperties.DisplayName, _("Calibration Data"),
				MetadataProperties.Hint, _("Calibration Data (Manufacturer = 2, User = 1)"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// Labels for the inverted calibration enum. They are identical to the other two
		/// calibration enums, so only the property hints distinguish the variants to a user.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusCalibrationDataInvertedTypeMeta =
			MetadataDefinition.Create(typeof(CalibrationDataInverted),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ CalibrationDataInverted.Manufacturer, _("Manufacturer") },
					{ CalibrationDataInverted.User, _("User") }
				});

		/// <summary>
		/// The hint gives Manufacturer = 1 and User = 0, the reverse of the plain CalibrationData
		/// hint. Like the others, it is a literal that has to be kept in step with the enum by
		/// hand.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusCalibrationDataInvertedPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.CalibrationDataInverted,
				MetadataProperties.DisplayName, _("Calibration Data"),
				MetadataProperties.Hint, _("Calibration Data (Manufacturer = 1, User = 0)"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// Factory scaling setting in the analog group. Each entry builds its own PropertyPath from
		/// a separate copy of the group text, so editing one copy moves only that property.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusFactoryScalingPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.FactoryScaling,
				MetadataProperties.DisplayName, _("Factory Scaling"),
				MetadataProperties.Hint, _("Factory Scaling"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// User scaling setting, the companion of the factory scaling entry just above. It is
		/// grouped with it under the same analog group text.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusUserScalingPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.UserScaling,
				MetadataProperties.DisplayName, _("User Scaling"),
				MetadataProperties.Hint, _("User Scaling"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// Underrange setting. The entry for User Underrange further down is a separate property
		/// with its own key.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusUnderRangePropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.UnderRange,
				MetadataProperties.DisplayName, _("Underrange"),
				MetadataProperties.Hint, _("Underrange"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// Overrange setting, paired with the underrange entry above. It is configured identically
		/// apart from its key and texts.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusOverRangePropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.OverRange,
				MetadataProperties.DisplayName, _("Overrange"),
				MetadataProperties.Hint, _("Overrange"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// User underrange setting. It is keyed by UserUnderRange, distinct from UnderRange, even
		/// though both display in the same analog group.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusUserUnderRangePropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.UserUnderRange,
				MetadataProperties.DisplayName, _("User Underrange"),
				MetadataProperties.Hint, _("User Underrange"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// User overrange setting. It completes the four range entries, all of which share the
		/// analog group and the Kbus-only assignment.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusUserOverRangePropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.UserOverRange,
				MetadataProperties.DisplayName, _("User Overrange"),
				MetadataProperties.Hint, _("User Overrange"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// Short circuit setting for the analog group. Its display name doubles as its hint.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusShortCircuitPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.ShortCircuit,
				MetadataProperties.DisplayName, _("Short Circuit"),
				MetadataProperties.Hint, _("Short Circuit"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// Wire break setting for the analog group. It is configured exactly like the short circuit
		/// entry apart from its key and texts.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusWireBreakPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.WireBreak,
				MetadataProperties.DisplayName, _("Wire Break"),
				MetadataProperties.Hint, _("Wire Break"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// Group error setting, placed with the other diagnostic-related entries in the analog
		/// group.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusGroupErrorPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.GroupError,
				MetadataProperties.DisplayName, _("Group Error"),
				MetadataProperties.Hint, _("Group Error"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// Per-module diagnostics setting, in the analog group. The Global Diagnostic Enable entry
		/// further down is a separate key and carries no group path.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusDiagEnabledPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.DiagEnabled,
				MetadataProperties.DisplayName, _("Diagnostics Enabled"),
				MetadataProperties.Hint, _("Diagnostics Enabled"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// Setting for the 25 Hz filter. Unlike the Notch Filter and Input filter frequency
		/// entries, it has no enum of choices attached here.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusFilter25HzActivePropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.Filter25HzActive,
				MetadataProperties.DisplayName, _("Filter 25 Hz Active"),
				MetadataProperties.Hint, _("Filter 25 Hz Active"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// Noise filter setting, the last entry of the Analog Input region. It uses the same analog
		/// group as the entries above.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusNoiseFilterActivePropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.NoiseFilterActive,
				MetadataProperties.DisplayName, _("Noise Filter Active"),
				MetadataProperties.Hint, _("Noise Filter Active"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		#endregion

		#region Timer Mode

		/// <summary>
		/// Labels for the four TimerMode values. TimerMode2 further down is a separate enum with
		/// six values and its own wording for similar modes.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusTimerModeMeta =
			MetadataDefinition.Create(typeof(TimerMode),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ TimerMode.UpCounterWithGate, _("Up Counter with Gate Input") },
					{ TimerMode.UpDownCounterWithSignaling, _("Up/Down Counter with Signaling DO") },
					{ TimerMode.FrequencyCounter, _("Frequency Counter") },
					{ TimerMode.PeakTimeCounter, _("Peak Time Counter") }
				});

		/// <summary>
		/// Placed under the Timer Configuration group rather than the analog group. The
		/// TimerCountingEdge and TimerMode2 entries use the same literal text, so the timer
		/// settings show under one label.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusTimerModePropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.TimerMode,
				MetadataProperties.DisplayName, _("Timer Mode"),
				MetadataProperties.Hint, _("Timer Mode"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath,
				new PropertyPath { _("Timer Configuration") });

		/// <summary>
		/// Two labels, one for the rising edge and one for the falling edge, used to pick which
		/// edge the timer counts on.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusTimerCountingEdgeMeta =
			MetadataDefinition.Create(typeof(TimerCountingEdge),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ TimerCountingEdge.Rising, _("Rising Edge") },
					{ TimerCountingEdge.Falling, _("Falling Edge") }
				});

		/// <summary>
		/// Counting edge setting, grouped with the timer mode under Timer Configuration.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusTimerCountingEdgePropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.TimerCountingEdge,
				MetadataProperties.DisplayName, _("Timer Counting Edge"),
				MetadataProperties.Hint, _("Timer Counting Edge"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath,
				new PropertyPath { _("Timer Configuration") });

		#endregion

		#region Current Input Type

		/// <summary>
		/// Labels for three current ranges: 0 to 20 mA, 4 to 20 mA and 3.6 to 21 mA marked Namur.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusCurrentInputRangeMeta =
			MetadataDefinition.Create(typeof(CurrentInputRange),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ CurrentInputRange.Current_00_200_mA, _("Current 0 .. 20 mA") },
					{ CurrentInputRange.Current_40_200_mA, _("Current 4 .. 20 mA") },
					{ CurrentInputRange.Current_36_210_mA, _("Current 3.6 .. 21 mA (Namur)") }
				});

		/// <summary>
		/// Same three labels as CurrentInputRange but keyed by a separate enum. The matching
		/// property hint is the only place where the differing codes are spelled out.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusCurrentInputRangeInvertedMeta =
			MetadataDefinition.Create(typeof(CurrentInputRangeInverted),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ CurrentInputRangeInverted.Current_00_200_mA, _("Current 0 .. 20 mA") },
					{ CurrentInputRangeInverted.Current_40_200_mA, _("Current 4 .. 20 mA") },
					{ CurrentInputRangeInverted.Current_36_210_mA, _("Current 3.6 .. 21 mA (Namur)") }
				});

		/// <summary>
		/// Current input range setting in the analog group. It has the same display name as the
		/// inverted variant below, so only the hint differs in the grid.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusCurrentInputRangePropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.CurrentInputRange,
				MetadataProperties.DisplayName, _("Current Input Range"),
				MetadataProperties.Hint, _("Current Input Range"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// The hint lists a two-digit code for each range, for example 10 for 0 to 20 mA and 11 for
		/// Namur. The codes are plain text and must be kept in step with CurrentInputRangeInverted
		/// by hand.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusCurrentInputRangeInvertedPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.CurrentInputRangeInverted,
				MetadataProperties.DisplayName, _("Current Input Range"),
				MetadataProperties.Hint, _("Current Input Range (0 .. 20 mA = 10, 4 .. 20 mA = 01, 3.6 .. 21 mA (Namur) = 11)"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		#endregion

		#region Output Voltage Type

		/// <summary>
		/// Labels for two output voltage ranges, unipolar 0 to +10 V and bipolar -10 to +10 V.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusOutputVoltageRangeMeta =
			MetadataDefinition.Create(typeof(OutputVoltageRange),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ OutputVoltageRange.Voltage_0_p10_V, _("Voltage 0 .. +10 V") },
					{ OutputVoltageRange.Voltage_m10_p10_V, _("Voltage -10 .. +10 V") }
				});

		/// <summary>
		/// Output voltage range setting, shown as Voltage Range in the analog group.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusOutputVoltageRangePropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.OutputVoltageRange,
				MetadataProperties.DisplayName, _("Voltage Range"),
				MetadataProperties.Hint, _("Voltage Range"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// Watchdog disable setting. No PropertyGridGroupPath is passed, so it is not placed in the
		/// analog group, unlike most entries above.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusWatchdogDisablePropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.WatchdogDisable,
				MetadataProperties.DisplayName, _("Watchdog Disable"),
				MetadataProperties.Hint, _("Watchdog Disable"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key });

		/// <summary>
		/// Global diagnostic enable setting. It also has no group path, which sets it apart from
		/// the per-module Diagnostics Enabled entry.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusGlobalDiagnosticEnablePropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.GlobalDiagnosticEnable,
				MetadataProperties.DisplayName, _("Global Diagnostic Enable"),
				MetadataProperties.Hint, _("Global Diagnostic Enable"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key });

		/// <summary>
		/// Fixed value setting keyed by FixedValueDevice. It shares the display name Fixed Value
		/// with the data-point entry below, and neither is given a group.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusFixedValueDevicePropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.FixedValueDevice,
				MetadataProperties.DisplayName, _("Fixed Value"),
				MetadataProperties.Hint, _("Fixed Value"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key });

		/// <summary>
		/// Data-point counterpart of the device fixed value entry. Only the property key differs,
		/// so both show as Fixed Value.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusFixedValueDataPointPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.FixedValueDataPoint,
				MetadataProperties.DisplayName, _("Fixed Value"),
				MetadataProperties.Hint, _("Fixed Value"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key });

		/// <summary>
		/// Labels for thirteen values: nine thermocouple types followed by four symmetric voltage
		/// ranges. The voltage ranges double at each step, 30, 60, 120 and then 240 mV.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusThermocoupleRangeTypeMeta =
			MetadataDefinition.Create(typeof(ThermocoupleRangeType),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ ThermocoupleRangeType.TypeE, _("Type E") },
					{ ThermocoupleRangeType.TypeN, _("Type N") },
					{ ThermocoupleRangeType.TypeJ, _("Type J") },
					{ ThermocoupleRangeType.TypeK, _("Type K") },
					{ ThermocoupleRangeType.TypeS, _("Type S") },
					{ ThermocoupleRangeType.TypeR, _("Type R") },
					{ ThermocoupleRangeType.TypeB, _("Type B") },
					{ ThermocoupleRangeType.TypeT, _("Type T") },
					{ ThermocoupleRangeType.TypeC, _("Type C") },
					{ ThermocoupleRangeType.Voltage_30mV, _("+/- 30 mV") },
					{ ThermocoupleRangeType.Voltage_60mV, _("+/- 60 mV") },
					{ ThermocoupleRangeType.Voltage_120mV, _("+/- 120 mV") },
					{ ThermocoupleRangeType.Voltage_240mV, _("+/- 240 mV") }
				});

		/// <summary>
		/// Thermocouple range setting in the analog group, whose choices are labelled by the
		/// ThermocoupleRangeType entry above.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusThermocoupleRangePropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.ThermocoupleRange,
				MetadataProperties.DisplayName, _("Thermocouple Range"),
				MetadataProperties.Hint, _("Thermocouple Range"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// Cold junction compensation setting. It is kept separate from the external compensation
		/// entry that follows.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusColdJunctionCompensationPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.ColdJunctionCompensation,
				MetadataProperties.DisplayName, _("Cold Junction Compensation"),
				MetadataProperties.Hint, _("Cold Junction Compensation"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// External cold junction compensation setting, with its own property key. It is grouped in
		/// the analog group with the internal one.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusExtColdJunctionCompensationPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.ExternalColdJunctionCompensation,
				MetadataProperties.DisplayName, _("External Cold Junction Compensation"),
				MetadataProperties.Hint, _("External Cold Junction Compensation"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		#endregion

		#region Notch Filter

		/// <summary>
		/// Labels for four notch filter options: off, 50 Hz, 60 Hz, and a combined 50/60 Hz choice.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusNotchFilterTypeMeta =
			MetadataDefinition.Create(typeof(NotchFilterType),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ NotchFilterType.Deactivated, _("Deactivated") },
					{ NotchFilterType.Frequency50Hz, _("50 Hz") },
					{ NotchFilterType.Frequency60Hz, _("60 Hz") },
					{ NotchFilterType.Frequency5060Hz, _("50/60 Hz") }
				});

		/// <summary>
		/// Notch filter setting in the analog group. It is separate from the input filter frequency
		/// entry at the end of the class, which offers only 50Hz and 60Hz.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusNotchFilterPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.NotchFilter,
				MetadataProperties.DisplayName, _("Notch Filter"),
				MetadataProperties.Hint, _("Notch Filter"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		#endregion

		#region KL2xx_Output

		/// <summary>
		/// Labels for a combined output range enum that mixes two current ranges, 0 to 20 mA and 4
		/// to 20 mA, with one voltage range, 6 to 18 V.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusCombinedOutputRangeMeta =
			MetadataDefinition.Create(typeof(CombinedOutputRange),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ CombinedOutputRange.Current_0_20_mA, _("Current 0 .. 20 mA") },
					{ CombinedOutputRange.Current_4_20_mA, _("Current 4 .. 20 mA") },
					{ CombinedOutputRange.Voltage_6_18_V, _("Voltage 6 .. 18 V") }
				});

		/// <summary>
		/// Keyed by CombinedOuputRange as that member is spelled, and shown as Output Range in the
		/// analog group.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusCombinedOutputRangePropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.CombinedOuputRange,
				MetadataProperties.DisplayName, _("Output Range"),
				MetadataProperties.Hint, _("Output Range"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// Two labels for the watchdog LED: Always ON, or Show Status.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusWatchdogLedBehaviourMeta =
			MetadataDefinition.Create(typeof(WatchdogLedBehaviour),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ WatchdogLedBehaviour.AlwaysOn, _("Always ON") },
					{ WatchdogLedBehaviour.ShowStatus, _("Show Status") }
				});

		/// <summary>
		/// Watchdog LED setting. It has no group path, like the other watchdog entries in this
		/// region.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusWatchdogLedBehaviourPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.WatchdogLedBehaviour,
				MetadataProperties.DisplayName, _("Watchdog LED Behaviour"),
				MetadataProperties.Hint, _("Watchdog LED Behaviour"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key });

		/// <summary>
		/// Labels for three ways the output behaves on watchdog: drive 0 mA or 0 V, keep the last
		/// value, or go tri-state.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusWatchdogBehaviourMeta =
			MetadataDefinition.Create(typeof(WatchdogBehaviour),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ WatchdogBehaviour.ZeroOutput, _("Output 0 mA or 0 V") },
					{ WatchdogBehaviour.KeepLastValue, _("Keep last value") },
					{ WatchdogBehaviour.TriState, _("Set ouput Tri-State") }
				});

		/// <summary>
		/// Watchdog behaviour setting, whose choices are labelled by the three-value
		/// WatchdogBehaviour entry above. It has no group path.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusWatchdogBehaviourPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.WatchdogBehaviour,
				MetadataProperties.DisplayName, _("Watchdog Behaviour"),
				MetadataProperties.Hint, _("Watchdog Behaviour"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key });

		/// <summary>
		/// Labels for the two SubstituteValue choices, a manufacturer value and a user value. This
		/// is a type entry only and has no property entry beside it.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusSubstituteValueMeta =
			MetadataDefinition.Create(typeof(SubstituteValue),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ SubstituteValue.Manufacturer, _("Manufacturer value") },
					{ SubstituteValue.User, _("User value") }
				});

		/// <summary>
		/// Labels for two value encodings, two's complement and amount-and-sign.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusValueFormatMeta =
			MetadataDefinition.Create(typeof(ValueFormat),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ ValueFormat.TwosComplement, _("Two's complement") },
					{ ValueFormat.AmountSign, _("Amount and Sign") }
				});

		/// <summary>
		/// Value format setting whose choices come from ValueFormat. It has no group path.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusValueFormatPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.ValueFormat,
				MetadataProperties.DisplayName, _("Value Format"),
				MetadataProperties.Hint, _("Value Format"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key });

		/// <summary>
		/// Labels for ValueFormat2, a separate enum from ValueFormat that offers Unsigned or
		/// Signed.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusValueFormat2Meta =
			MetadataDefinition.Create(typeof(ValueFormat2),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ ValueFormat2.Unsigned, _("Unsigned") },
					{ ValueFormat2.Signed, _("Signed") }
				});

		/// <summary>
		/// Keyed by ValueFormat2 but displayed as Sign Of Value. A search for the grid label will
		/// therefore not match the property name.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusValueFormat2PropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.ValueFormat2,
				MetadataProperties.DisplayName, _("Sign Of Value"),
				MetadataProperties.Hint, _("Sign Of Value"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key });

		/// <summary>
		/// Labels for eight switch-on delays, from 0 ms up to 2 s. The steps are not even, for
		/// example 500 ms followed by 750 ms and then 1 s.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusSwitchOnDelayMeta =
			MetadataDefinition.Create(typeof(SwitchOnDelay),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ SwitchOnDelay.Delay0ms, _("0 ms") },
					{ SwitchOnDelay.Delay100ms, _("100 ms") },
					{ SwitchOnDelay.Delay200ms, _("200 ms") },
					{ SwitchOnDelay.Delay300ms, _("300 ms") },
					{ SwitchOnDelay.Delay500ms, _("500 ms") },
					{ SwitchOnDelay.Delay750ms, _("750 ms") },
					{ SwitchOnDelay.Delay1s, _("1 s") },
					{ SwitchOnDelay.Delay2s, _("2 s") }
				});

		/// <summary>
		/// Switch-on delay setting whose choices are the eight delays above. It has no group path.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusSwitchOnDelayPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.SwitchOnDelay,
				MetadataProperties.DisplayName, _("Switch On Delay"),
				MetadataProperties.Hint, _("Switch On Delay"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key });

		#endregion

		#region Resistance input 2w/3w/4w

		/// <summary>
		/// Labels for the resistance wiring modes: Disabled, 2-Wire, 3-Wire and 4-Wire.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusResistaceMode_2w3w4wMeta =
			MetadataDefinition.Create(typeof(ResistanceMode_2w3w4w_Type),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ ResistanceMode_2w3w4w_Type.Disabled, _("Disabled") },
					{ ResistanceMode_2w3w4w_Type.TwoWire, _("2-Wire") },
					{ ResistanceMode_2w3w4w_Type.ThreeWire, _("3-Wire") },
					{ ResistanceMode_2w3w4w_Type.FourWire, _("4-Wire") }
				});

		/// <summary>
		/// Shown as Operating mode rather than by the property name. It has no group path.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusResistanceMode_2w3w4wPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.ResistanceMode_2w3w4w,
				MetadataProperties.DisplayName, _("Operating mode"),
				MetadataProperties.Hint, _("Operating mode"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key });

		#endregion

		#region Frequency input

		/// <summary>
		/// Labels for six TimerMode2 values. Some labels carry a frequency, such as 100 kHz for the
		/// up/down counter and 5 kHz for the two 16bit up counters.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_KbusTimerMode2Meta =
			MetadataDefinition.Create(typeof(TimerMode2),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ TimerMode2.UpDownCounter, _("Up/Down Counter / 100 kHz") },
					{ TimerMode2.UpDownCounterWithSignaling, _("Up/Down Counter / Signaling Outputs (DO)") },
					{ TimerMode2.UpCounter16Bit, _("2 Up Counter / 16bit / 5 kHz") },
					{ TimerMode2.FrequencyCounter, _("Frequency Counter 0.1 Hz - 100 kHz") },
					{ TimerMode2.UpCounter, _("Up Counter / Enable Input") },
					{ TimerMode2.PeakTimeCounter, _("Peak Time Counter") }
				});

		/// <summary>
		/// Second timer mode setting, keyed by TimerMode2, placed under Timer Configuration with
		/// the other timer entries.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusTimerMode2PropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.TimerMode2,
				MetadataProperties.DisplayName, _("Timer Mode"),
				MetadataProperties.Hint, _("Timer Mode"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath,
				new PropertyPath { _("Timer Configuration") });

		/// <summary>
		/// The only entry here with Limits. AssignablePropertyLimits(1, 4000) gives the same bounds
		/// the hint announces, so a value such as 4001 lies above the upper end. The limits and the
		/// hint text are separate literals and must change together.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusPeriodOfOscilation_12bPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.PeriodOfOscilation_12b,
				MetadataProperties.DisplayName, _("Period of oscilation"),
				MetadataProperties.Hint, _("Period of oscilation in μs (1..4000 μs)"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.Limits, new AssignablePropertyLimits(1, 4000),
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key });

		/// <summary>
		/// Input filter setting in the analog group. Its frequency choice is a separate property,
		/// defined at the end of the class.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusInputFilterPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.InputFilter,
				MetadataProperties.DisplayName, _("Input filter"),
				MetadataProperties.Hint, _("Input filter"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key },
				MetadataProperties.PropertyGridGroupPath, new PropertyPath { _(@"Analog input/output configuration") });

		/// <summary>
		/// Labels for two input filter frequencies, 50Hz and 60Hz, written without a space, unlike
		/// the notch filter labels.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_InputFilterFrequencyMeta =
			MetadataDefinition.Create(typeof(InputFilterFrequency),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
				{
					{ InputFilterFrequency.Freq50Hz, _("50Hz") },
					{ InputFilterFrequency.Freq60Hz, _("60Hz") }
				});

		/// <summary>
		/// Input filter frequency setting, with no group path, so it is not placed next to the
		/// Input filter entry it pairs with.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition kbusInputFilterFrequencyPropertyMeta =
			MetadataDefinition.Create(Kbus_Properties.InputFilterFrequency,
				MetadataProperties.DisplayName, _("Input filter frequency"),
				MetadataProperties.Hint, _("Input filter frequency"),
				MetadataProperties.IsWritableWhenPrototyped, true,
				AssignableMetaProperties.IsAssignable, true,
				AssignableMetaProperties.AssignableForProtocols, new[] { KbusProtocol.Key });

		#endregion
	}
}
