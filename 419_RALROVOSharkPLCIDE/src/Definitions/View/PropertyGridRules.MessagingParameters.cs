/*
 * Builds property-grid rules for SMTP and GSM alarm-channel parameters. The SMTP user name and
 * password are shown only while authentication is enabled, and the GSM PIN is checked for length
 * and digits. The command list is edited through a dialog, and the serial settings are delegated
 * to SerialPortHelpers together with the owning PLC item. GenerateRulesFor returns the rules of
 * the first matching property and EmptyRules otherwise.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.View
{
	using System;
	using System.ComponentModel;
	using System.Windows;
	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Infrastructure;
	using RALROVO.ApplicationModel.View.SimplePropertyGrid;
	using RALROVO.Core.Extensions;
	using RALROVO.Core.Gettext;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
	using RALROVO.SharkPLC.IDE.Views;

	internal static class PropertyGridRulesMessagingParameters
	{
		/// <summary>
		/// One generator instance is registered for both the SMTP and the GSM parameter types, so
		/// every branch tests the property itself rather than the target type.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(AlarmChannelSmtpParameters))]
		[Definition(typeof(AlarmChannelGsmParameters))]
		private static SimplePropertyGridPart m_MessagingParametersRules = new MessagingParametersPropertyGenerator();

		public class MessagingParametersPropertyGenerator : SimplePropertyGridRulesGenerator
		{
			protected override SimplePropertyGridRules GenerateRulesFor<T>(ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				if (prop.Equals(AlarmChannelSmtpParameters.UsernameProperty)
					|| prop.Equals(AlarmChannelSmtpParameters.PasswordProperty))
				{
					// The visibility predicate reads UseAuthentication. The sensitivity hook
					// subscribes to changes of that property by name and invokes the supplied
					// action whenever it changes.
					return
						new SimplePropertyGridRules<string>()
						{
							VisibilityPredicate = o => AlarmChannelSmtpParameters.UseAuthenticationProperty.Get(o),

							Sensitivity = (o, action) => ((INotifyPropertyChanged)o).AddPropertyChangedHandler(
								_ => action(),
								AlarmChannelSmtpParameters.UseAuthenticationProperty.Name)
						};
				}

				if (prop.Equals(AlarmChannelGsmParameters.PinCodeProperty))
				{
					return
						new SimplePropertyGridRules<string>()
						{
							Validation = (x, val) =>
							{
								// An empty PIN is allowed, but one to three characters are
								// rejected. For example "12" fails while "1234" passes this step.
								if (val.Length != 0 && val.Length < 4)
									return new ArgumentException(GT._("Invalid length (4 chars minimum)"));

								if (val.Length > 0)
								{
									bool isIdentifierChar = false;
									// The loop has an empty body. Its increment clause records
									// whether the current character lies outside '0'-'9', and its
									// condition stops at the first such character. For example
									// "12a4" stops after 'a' with the flag set to true.
									for (int i = 0; i < val.Length && !isIdentifierChar; isIdentifierChar = !(val[i] >= '0' && val[i] <= '9'), i++) ;

									if (isIdentifierChar)
										return new ArgumentException(GT._("Only numbers are accepted"));
								}
								return null;
							},
						};
				}

				if (prop.Equals(AlarmChannelGsmParameters.CommandsProperty))
				{
					// The getter and setter go straight to CommandsProperty. The view opens a
					// dialog whose content is the editor that AlarmGsmChannelCommandsEditor builds
					// for the item.
					return
						new SimplePropertyGridRules<AlarmChannelGsmCommand[]>()
						{
							Getter = x => AlarmChannelGsmParameters.CommandsProperty.Get(x),

							Setter = (x, value) => AlarmChannelGsmParameters.CommandsProperty.Set(x, value),

							View = new OpenDialogPropertyViewWrapper<AlarmChannelGsmCommand[]>(
								new SimplePropertyView<AlarmChannelGsmCommand[]>(target, prop),
								(o, rules) => new ApplicationModel.View.Dialog.ViewWrapperDialogLogic<AlarmChannelGsmCommand[]>(AlarmGsmChannelCommandsEditor.BuildEditor(o)),
								null),
						};
				}

				if (prop.Equals(AlarmChannelGsmParameters.PortNumberProperty))
				{
					// The owner's Element is the PLC item, which is passed to the helper alongside
					// the parameters object. Both lambdas ignore their first argument and read or
					// write PortNumber on the parameters object.
					ApplicationModel.Infrastructure.Document.Item plc = AlarmChannelParameters.OwnerProperty.Get(target).Element;
					return SerialPortHelpers.GetPortNumberRules(AlarmChannelGsmParameters.PortNumberProperty, plc, target, true, "messaging", (targetChannelOrPlc, targetParameters) => AlarmChannelGsmParameters.PortNumberProperty.Get(targetParameters), (targetChannelOrPlc, targetParameters, value) => AlarmChannelGsmParameters.PortNumberProperty.Set(targetParameters, value));
				}
				if (prop.Equals(AlarmChannelGsmParameters.BaudRateProperty))
				{
					ApplicationModel.Infrastructure.Document.Item plc = AlarmChannelParameters.OwnerProperty.Get(target).Element;
					// Baud rate, data bits, parity, stop bits, mode and flow control use the
					// Simple helpers. Each is handed a lambda that returns the channel's port
					// number rather than the property being edited.
					return SerialPortHelpers.GetBaudRateRulesSimple(AlarmChannelGsmParameters.BaudRateProperty, plc, target, (targetChannelOrPlc, targetParameters) => AlarmChannelGsmParameters.PortNumberProperty.Get(targetParameters));
				}
				if (prop.Equals(AlarmChannelGsmParameters.DataBitsProperty))
				{
					ApplicationModel.Infrastructure.Document.Item plc = AlarmChannelParameters.OwnerProperty.Get(target).Element;
					return SerialPortHelpers.GetDataBitsRulesSimple(AlarmChannelGsmParameters.DataBitsProperty, plc, target, (targetChannelOrPlc, targetParameters) => AlarmChannelGsmParameters.PortNumberProperty.Get(targetParameters));
				}
				if (prop.Equals(AlarmChannelGsmParameters.ParityProperty))
				{
					ApplicationModel.Infrastructure.Document.Item plc = AlarmChannelParameters.OwnerProperty.Get(target).Element;

					return SerialPortHelpers.GetParityRulesSimple(AlarmChannelGsmParameters.ParityProperty, plc, target, (targetChannelOrPlc, targetParameters) => AlarmChannelGsmParameters.PortNumberProperty.Get(targetParameters));
				}
				if (prop.Equals(AlarmChannelGsmParameters.StopBitsProperty))
				{
					ApplicationModel.Infrastructure.Document.Item plc = AlarmChannelParameters.OwnerProperty.Get(target).Element;
					return SerialPortHelpers.GetStopBitsRulesSimple(AlarmChannelGsmParameters.StopBitsProperty, plc, target, (targetChannelOrPlc, targetParameters) => AlarmChannelGsmParameters.PortNumberProperty.Get(targetParameters));
				}
				if (prop.Equals(AlarmChannelGsmParameters.ModeProperty))
				{
					ApplicationModel.Infrastructure.Document.Item plc = AlarmChannelParameters.OwnerProperty.Get(target).Element;
					return SerialPortHelpers.GetPortModeRulesSimple(AlarmChannelGsmParameters.ModeProperty, plc, target, (targetChannelOrPlc, targetParameters) => AlarmChannelGsmParameters.PortNumberProperty.Get(targetParameters));
				}
				if (prop.Equals(AlarmChannelGsmParameters.FlowControlProperty))
				{
					ApplicationModel.Infrastructure.Document.Item plc = AlarmChannelParameters.OwnerProperty.Get(target).Element;
					return SerialPortHelpers.GetFlowControlRulesSimple(AlarmChannelGsmParameters.FlowControlProperty, plc, target, (targetChannelOrPlc, targetParameters) => AlarmChannelGsmParameters.PortNumberProperty.Get(targetParameters));
				}

				// Any other property receives the empty rule set.
				return EmptyRules<T>();
			}
		}
	}
}
