/*
 * Supplies the property-grid rules for controller configuration item views. GenerateRulesFor
 * checks the incoming property definition against a fixed list of date-time, NTP, proxy,
 * credential, serial-port, storage and password parameters, and returns the rules for the first
 * match. Rules can set getters and setters, writability, visibility, option lists, validation or a
 * custom view. Several visibility and option rules read the controller's hardware capabilities
 * each time they run, so the rows shown follow the controller's current capability values.
 * Properties that match nothing get the base class's empty rules.
 */
using System;
using System.Linq;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;

using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage;

using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
	internal static class PropertyGridRulesControllerConfigurationItemView
	{
		/// <summary>
		/// A single generator instance is held in this static field, and the attribute ties it to
		/// ControllerConfigurationItemView.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(ControllerConfigurationItemView))]
		private static SimplePropertyGridPart m_ConnectionTypeRules = new ControllerConfigurationItemViewPropertyGenerator();

		public class ControllerConfigurationItemViewPropertyGenerator : SimplePropertyGridRulesGenerator
		{
			/// <summary>
			/// Sets property grid rules for controller configuration item view
			/// </summary>
			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				// The time zone row reads and writes through the property, but its
				// WriteabilityPredicate returns false for every item, so the row is shown and
				// cannot be edited.
				if (prop.Equals(DateTimeParameters.TimeZoneProperty))
				{
					return new SimplePropertyGridRules<string>
					{
						Getter = x => DateTimeParameters.TimeZoneProperty.Get(x),
						Setter = (x, value) => DateTimeParameters.TimeZoneProperty.Set(x, value),
						WriteabilityPredicate = x => false,
						View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop))
					};
				}
				if (prop.Equals(DateTimeParameters.DaylightOffsetsProperty))
				{
					// Daylight offsets are edited as a whole array in a dialog built by
					// DaylightEditor.BuildEditor, and the row is always writable.
					return new SimplePropertyGridRules<DaylightOffsets[]>
					{
						Getter = x => DateTimeParameters.DaylightOffsetsProperty.Get(x),
						Setter = (x, value) => DateTimeParameters.DaylightOffsetsProperty.Set(x, value),
						View = new OpenDialogPropertyViewWrapper<DaylightOffsets[]>(
							new SimplePropertyView<DaylightOffsets[]>(target, prop),
							(o, rules) => new ViewWrapperDialogLogic<DaylightOffsets[]>(DaylightEditor.BuildEditor(o))
						),
						WriteabilityPredicate = x => true
					};
				}
				if (prop.Equals(DateTimeParameters.NtpHostUrl))
				{
					return new SimplePropertyGridRules<string>
					{
						VisibilityPredicate = x =>
						{
							// The controller is taken from targetSource when the predicate runs,
							// not when the rules are built, so capability changes are picked up
							// later.
							var controller = (targetSource as ControllerConfigurationItemView).Controller as Item;
							if (controller == null)
								return false;
							var hwCapabilities = ControllerProperties.HwCapabilities.Get(controller);
							if (hwCapabilities == null)
								return false;
							// The NTP host row is shown only when the capability key exists and
							// equals 1; a non-Item controller or missing capabilities hides it.
							return hwCapabilities.Exists("capabilities.communication.remote.ntp.available")
								&& hwCapabilities.TryGetValue("capabilities.communication.remote.ntp.available", 0) == 1;
						},
					};
				}
				if (prop.Equals(DateTimeParameters.NtpRequestPeriod))
				{
					return new SimplePropertyGridRules<TimeSpan>
					{
						VisibilityPredicate = x =>
						{
							var controller = (targetSource as ControllerConfigurationItemView).Controller as Item;
							if (controller == null)
								return false;
							var hwCapabilities = ControllerProperties.HwCapabilities.Get(controller);
							if (hwCapabilities == null)
								return false;
							// The period row also needs allowPeriodChange equal to 1, and a
							// missing key counts as 0 and hides the row.
							return hwCapabilities.Exists("capabilities.communication.remote.ntp.available")
								&& hwCapabilities.TryGetValue("capabilities.communication.remote.ntp.available", 0) == 1
								&& hwCapabilities.TryGetValue("capabilities.communication.remote.ntp.allowPeriodChange", 0) == 1;
						},
					};
				}
				if (prop.Equals(ProxyParameters.ProxyIdProperty))
				{
					return new SimplePropertyGridRules<string>
					{
						View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop)),
						Validation = (x, val) => {
							// Every character must satisfy char.IsLetterOrDigit, which also
							// accepts non-ASCII letters and digits; an empty string passes this
							// check.
							if (!val.All(c => char.IsLetterOrDigit(c)))
								return new RALROVO.ApplicationModel.View.ValidationException(GT._("Invalid characters, only letters and digits are allowed"));

							// Only lengths 0, 10 or 16 pass: "ABC123" (6) fails, while "" and a
							// 10-character value such as "AB12CD34EF" are accepted.
							if (val.Length != 0 && val.Length != 10 && val.Length != 16)
								return new RALROVO.ApplicationModel.View.ValidationException(GT._("Invalid length"));

							return null;
						},
					};
				}
				if (prop.Equals(TorsaRixParameters.UsernameProperty))
				{
					return new SimplePropertyGridRules<string>
					{
						Validation = (x, val) =>
						{
							// Values up to 64 characters are accepted and 65 or more are rejected;
							// the password rule below uses the same limit.
							if (val.Length > 64)
								return new RALROVO.ApplicationModel.View.ValidationException(GT._("Maximal length is 64 characters"));

							return null;
						}
					};
				}
				if (prop.Equals(TorsaRixParameters.PasswordProperty))
				{
					return new SimplePropertyGridRules<string>
					{
						Validation = (x, val) =>
						{
							if (val.Length > 64)
								return new RALROVO.ApplicationModel.View.ValidationException(GT._("Maximal length is 64 characters"));

							return null;
						}
					};
				}
				if (prop.Equals(SscpParameters.SerialPortProperty) || prop.Equals(SscpParameters.RouterPortProperty))
				{
					// One branch serves both port properties: the getter and setter lambdas
					// capture prop and choose the serial or router parameter each time they are
					// called.
					return SerialPortHelpers.GetPortNumberRules(
						prop as PropertyDefinitionBase<ushort>,
						(targetSource as ControllerConfigurationItemView).Controller,
						target,
						false,
						"server",
						(targetChannelOrController, targetParameters) =>
							prop.Equals(SscpParameters.SerialPortProperty) ? SscpParameters.SerialPortProperty.Get(targetParameters)
								: SscpParameters.RouterPortProperty.Get(targetParameters),
						(targetChannelOrController, targetParameters, value) =>
							{
								// The setter writes to the same definition the getter read, so
								// each row only changes its own parameter.
								if (prop.Equals(SscpParameters.SerialPortProperty))
									SscpParameters.SerialPortProperty.Set(targetParameters, value);
								else
									SscpParameters.RouterPortProperty.Set(targetParameters, value);
							}
					);
				}
				// For both baud-rate properties, the selector hands the helper the port number of
				// the matching channel, serial or router, not the baud rate itself.
				if (prop.Equals(SscpParameters.SerialBaudrateProperty) || prop.Equals(SscpParameters.RouterBaudrateProperty))
				{
					// If prop is not a SerialPortBaudRates definition, the as-cast gives null.
					var ppd = prop as PropertyDefinitionBase<SerialPortBaudRates>;

					return SerialPortHelpers.GetBaudRateRulesSimple(
						ppd,
						(targetSource as ControllerConfigurationItemView).Controller,
						target,
						(targetChannelOrController, targetParameters) =>
							prop.Equals(SscpParameters.SerialBaudrateProperty)
								? SscpParameters.SerialPortProperty.Get(targetParameters)
								: SscpParameters.RouterPortProperty.Get(targetParameters)
					);
				}
				// Port-mode rules follow the same pattern, with the selector again returning the
				// matching channel's port number.
				if (prop.Equals(SscpParameters.SerialModeProperty) || prop.Equals(SscpParameters.RouterSerialModeProperty))
				{
					var ppd = prop as PropertyDefinitionBase<SerialPortMode>;

					return SerialPortHelpers.GetPortModeRulesSimple(
						ppd,
						(targetSource as ControllerConfigurationItemView).Controller,
						target,
						(targetChannelOrController, targetParameters) =>
							prop.Equals(SscpParameters.SerialModeProperty)
								? SscpParameters.SerialPortProperty.Get(targetParameters)
								: SscpParameters.RouterPortProperty.Get(targetParameters)
					);
				}

				if (prop.Equals(StorageParameters.UseHistoryInRamProperty))
				{
					var rules = new SimplePropertyGridRules<bool>();
					// This row has no condition and is shown for every item.
					rules.VisibilityPredicate = x =>
					{
						return true;
					};

					return rules;
				}

				if (prop.Equals(SdCardParameters.UseForHistoryProperty))
				{
					var rules = new SimplePropertyGridRules<StorageForHistory>();

					// OptionGenerator is a dynamic set of values for the array/enum
					rules.OptionGenerator = obj =>
					{
						// Options are worked out again each time the grid asks for them, and any
						// missing controller or capabilities falls back to the full enum.
						var controller = (targetSource as ControllerConfigurationItemView)?.Controller as Item;

						if (controller != null)
						{
							var hwCapabilities = ControllerProperties.HwCapabilities.Get(controller);
							if (hwCapabilities != null)
							{
								bool hasSdCard = hwCapabilities.TryGetValue("capabilities.memory.removable.sdcard.available", 0) == 1;
								// This flag is true when the localhistory size capability is 0 or
								// missing, since TryGetValue defaults to 0.
								bool hasHistoryInRam = hwCapabilities.TryGetValue("capabilities.memory.localhistory.size", 0) == 0;

								// Example: sdcard.available = 1 and localhistory.size = 0 gives a
								// single option, SdOnly. With a non-zero size, the full enum is
								// offered.
								if (hasSdCard && hasHistoryInRam) {
									return new StorageForHistory[] { StorageForHistory.SdOnly };
								}
							}
						}

						return (StorageForHistory[])Enum.GetValues(typeof(StorageForHistory));
					};

					// VisibilityPredicate solves visible/hidden problem - you can hide rows for some conditions
					rules.VisibilityPredicate = x =>
					{
						var controller = (targetSource as ControllerConfigurationItemView)?.Controller as Item;
						if (controller == null)
							return false;

						var hwCapabilities = ControllerProperties.HwCapabilities.Get(controller);
						// With null capabilities the lifted comparison null == 1 is false, so the
						// row is hidden.
						return hwCapabilities?.TryGetValue("capabilities.memory.removable.sdcard.available", 0) == 1;
					};

					return rules;
				}

				if (prop.Equals(SdCardParameters.HistorySizeProperty))
				{
					var rules = new SimplePropertyGridRules<int>();

					// VisibilityPredicate solves visible/hidden problem - you can hide rows for some conditions
					rules.VisibilityPredicate = x =>
					{
						var controller = (targetSource as ControllerConfigurationItemView)?.Controller as Item;
						if (controller == null)
							return false;

						var hwCapabilities = ControllerProperties.HwCapabilities.Get(controller);
						// The history size row uses the same SD-card visibility test as the
						// storage row above.
						return hwCapabilities?.TryGetValue("capabilities.memory.removable.sdcard.available", 0) == 1;
					};

					return rules;
				}

				// Each of the three password properties gets only an editable view wrapper, with
				// no validation or visibility set here.
				if (prop.Equals(InterfaceUsersParameters.EngineeringPassProperty))
				{
					var rules = new SimplePropertyGridRules<string>();
					rules.View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop));
					return rules;
				}

				if (prop.Equals(InterfaceUsersParameters.FullControlPassProperty))
				{
					var rules = new SimplePropertyGridRules<string>();
					rules.View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop));
					return rules;
				}

				if (prop.Equals(InterfaceUsersParameters.ReadOnlyPassProperty))
				{
					var rules = new SimplePropertyGridRules<string>();
					rules.View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop));
					return rules;
				}

				// Any property not matched above falls through to EmptyRules<T>() from the base
				// generator.
				return EmptyRules<T>();
			}
		}
	}
}
