/*
 * Holds the serial-line and command settings of a GSM alarm channel as static property
 * definitions, whose values for each instance are read and written through Get and Set on this
 * object. Every definition is flagged as persistent, as affecting document state and as notifying
 * on its source path, and is marked with ItemDefinition and Definition attributes naming this
 * class. The constructor overwrites several registered defaults with a usual serial setup, and
 * ToString builds a one-line localized summary of the port and line settings from the current
 * values.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	[SerializationGuid("18D41BD5-90A2-4660-9645-16A68F74DFBE")]
	public class AlarmChannelGsmParameters : AlarmChannelParameters
	{
		#region Properties

		[ItemDefinition]
		[Definition(typeof(AlarmChannelGsmParameters))]
		public static readonly PropertyDefinitionBase<ushort> PortNumberProperty = PropertyDefinitions.DefineSimple<ushort>(
			"Controller.AlarmsChannelGsmParameters.PortNumber", default,
			flags: PropertyFlags.AffectsDocumentState | PropertyFlags.IsPersistent | PropertyFlags.NotifyOnSourcePath);

		public ushort PortNumber
		{
			get => PortNumberProperty.Get(this);
			set => PortNumberProperty.Set(this, value);
		}

		[ItemDefinition]
		[Definition(typeof(AlarmChannelGsmParameters))]
		public static readonly PropertyDefinitionBase<SerialPortBaudRates> BaudRateProperty = PropertyDefinitions.DefineSimple<SerialPortBaudRates>(
			"Controller.AlarmsChannelGsmParameters.BaudRate", default,
			flags: PropertyFlags.AffectsDocumentState | PropertyFlags.IsPersistent | PropertyFlags.NotifyOnSourcePath);

		public SerialPortBaudRates BaudRate
		{
			get => BaudRateProperty.Get(this);
			set => BaudRateProperty.Set(this, value);
		}

		[ItemDefinition]
		[Definition(typeof(AlarmChannelGsmParameters))]
		public static readonly PropertyDefinitionBase<uint> DataBitsProperty = PropertyDefinitions.DefineSimple<uint>(
			"Controller.AlarmsChannelGsmParameters.DataBits", default,
			flags: PropertyFlags.AffectsDocumentState | PropertyFlags.IsPersistent | PropertyFlags.NotifyOnSourcePath);

		public uint DataBits
		{
			get => DataBitsProperty.Get(this);
			set => DataBitsProperty.Set(this, value);
		}

		[ItemDefinition]
		[Definition(typeof(AlarmChannelGsmParameters))]
		public static readonly PropertyDefinitionBase<Parity> ParityProperty = PropertyDefinitions.DefineSimple<Parity>(
			"Controller.AlarmsChannelGsmParameters.Parity", default,
			flags: PropertyFlags.AffectsDocumentState | PropertyFlags.IsPersistent | PropertyFlags.NotifyOnSourcePath);

		public Parity Parity
		{
			get => ParityProperty.Get(this);
			set => ParityProperty.Set(this, value);
		}

		[ItemDefinition]
		[Definition(typeof(AlarmChannelGsmParameters))]
		public static readonly PropertyDefinitionBase<StopBits> StopBitsProperty = PropertyDefinitions.DefineSimple<StopBits>(
			"Controller.AlarmsChannelGsmParameters.StopBits", default,
			flags: PropertyFlags.AffectsDocumentState | PropertyFlags.IsPersistent | PropertyFlags.NotifyOnSourcePath);

		public StopBits StopBits
		{
			get => StopBitsProperty.Get(this);
			set => StopBitsProperty.Set(this, value);
		}

		[ItemDefinition]
		[Definition(typeof(AlarmChannelGsmParameters))]
		public static readonly PropertyDefinitionBase<SerialPortMode> ModeProperty = PropertyDefinitions.DefineSimple<SerialPortMode>(
			"Controller.AlarmsChannelGsmParameters.Mode", default,
			flags: PropertyFlags.AffectsDocumentState | PropertyFlags.IsPersistent | PropertyFlags.NotifyOnSourcePath);

		[ItemDefinition]
		[Definition(typeof(AlarmChannelGsmParameters))]
		public static readonly PropertyDefinitionBase<SerialPortFlowControl> FlowControlProperty = PropertyDefinitions.DefineSimple<SerialPortFlowControl>(
			"Controller.AlarmsChannelGsmParameters.FlowControl", default,
			flags: PropertyFlags.AffectsDocumentState | PropertyFlags.IsPersistent | PropertyFlags.NotifyOnSourcePath);

		[ItemDefinition]
		[Definition(typeof(AlarmChannelGsmParameters))]
		public static readonly PropertyDefinitionBase<string> PinCodeProperty = PropertyDefinitions.DefineSimple<string>(
			"Controller.AlarmsChannelGsmParameters.PinCode", default,
			flags: PropertyFlags.AffectsDocumentState | PropertyFlags.IsPersistent | PropertyFlags.NotifyOnSourcePath);

		[ItemDefinition]
		[Definition(typeof(AlarmChannelGsmParameters))]
		public static readonly PropertyDefinitionBase<AlarmChannelGsmCommand[]> CommandsProperty = PropertyDefinitions.DefineSimple(
			"Controller.AlarmsChannelGsmParameters.Commands", default(AlarmChannelGsmCommand[]), x => new AlarmChannelGsmCommand[]{},
			flags: PropertyFlags.AffectsDocumentState | PropertyFlags.IsPersistent | PropertyFlags.NotifyOnSourcePath);

		#endregion

		public AlarmChannelGsmParameters()
		{
			// Starting values are 9600 baud, 8 data bits, no parity, one stop bit and XON/XOFF
			// flow control; mode, PIN code and commands keep their registered defaults.
			PortNumber = 0x1;
			BaudRate = SerialPortBaudRates.CBR_9600;
			DataBits = 8;
			Parity = Parity.NOPARITY;
			StopBits = StopBits.ONESTOPBIT;
			// Flow control has no wrapper property, so it is set through its definition.
			FlowControlProperty.Set(this, SerialPortFlowControl.XON_XOFF);
		}

		public override string ToString()
		{
			// Baud rate is cast to uint so the summary shows the enum's underlying number rather
			// than its member name, while parity, stop bits and flow control are shown through
			// GetLocalized.
			return SH.Format(
				
			GT._("Port number: {0}, Serial settings: {1}/{2}/{3}/{4}/{5}"),
			PortNumber,
			(uint)BaudRate,
			DataBits,
			Parity.GetLocalized(),
			StopBits.GetLocalized(),
			FlowControlProperty.Get(this).GetLocalized()
				
			);
		}
	}
}
