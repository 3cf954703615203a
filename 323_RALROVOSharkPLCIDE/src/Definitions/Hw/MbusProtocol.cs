/*
 * Defines the Mbus communication protocol as one shared instance, Key, which reports the kind
 * "communication" and the name "Mbus". Its static definitions hold protocol-wide settings for the
 * attempt count, collision detection and timeouts. The serial line link is its only co-protocol.
 * Its parameter initializer pushes fixed serial settings onto a parameter object when the link
 * protocol channel property is initialized.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw 
{
	using System.Collections.Generic;

	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
	using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mbus;
	using RALROVO.SharkPLC.ExecutableImage;
	using RALROVO.SharkPLC.ExecutableImage.Communications;

	using RALROVO.SharkPLC.IDE.Definitions.Nodes;
	using System;
	using RALROVO.SharkPLC.Compiler;
	using RALROVO.SharkPLC.IDE.Definitions.ResourceFile;
	using RALROVO.SharkPLC.IDE.Definitions.Tasks;
	
	public class MbusProtocol : Protocol
	{
		/// <summary>
		/// This is an instance field, so it is filled when Key is constructed; it holds exactly one
		/// entry, SerialLineLinkProtocol.Key.
		/// </summary>
		private Protocol[] m_SupportedCoProtocols = new Protocol[] { SerialLineLinkProtocol.Key };

		/// <summary>
		/// The default is 3, stored as a ushort and exposed through the NumberOfAttempts instance
		/// property below.
		/// </summary>
		[ItemDefinition, Definition(typeof(MbusProtocol))]
		public static readonly PropertyDefinitionBase<ushort> NumberOfAttemptsProperty = PropertyDefinitions.DefineAggregable(
			"CommProtocol.Mbus.NumberOfRetries",
			( ushort ) 3 );

		/// <summary>
		/// Collision detection defaults to MbusCollisionDetection.OnlyReceive.
		/// </summary>
		[ItemDefinition, Definition(typeof(MbusProtocol))]
		public static readonly PropertyDefinitionBase<MbusCollisionDetection> CollisionDetectionMethodProperty = PropertyDefinitions.DefineSimple(
			 "CommProtocol.Mbus.CollisionDetection",
			MbusCollisionDetection.OnlyReceive );
		
		/// <summary>
		/// The commissioning-mode wait defaults to 1000 ms; both read timeouts below default to
		/// 1500 ms.
		/// </summary>
		[ItemDefinition, Definition(typeof(MbusProtocol))]
		public static readonly PropertyDefinitionBase<TimeSpan> WaitForSelectCommisModeProperty = PropertyDefinitions.DefineSimple(
			"CommProtocol.Mbus.WaitForSelectCommisMode",
			TimeSpan.FromMilliseconds( 1000 ));

		[ItemDefinition, Definition(typeof(MbusProtocol))]
		public static readonly PropertyDefinitionBase<TimeSpan> ReadTimeoutCommisModeProperty = PropertyDefinitions.DefineSimple(
			"CommProtocol.Mbus.ReadTimeoutCommisMode",
			TimeSpan.FromMilliseconds( 1500 ));

		[ItemDefinition, Definition(typeof(MbusProtocol))]
		public static readonly PropertyDefinitionBase<TimeSpan> ReadTimeoutProperty = PropertyDefinitions.DefineSimple(
			"CommProtocol.Mbus.ReadTimeout",
			TimeSpan.FromMilliseconds( 1500 ));

		public ushort NumberOfAttempts 
		{
			get 
			{
				return NumberOfAttemptsProperty.Get(this);
			}
			set 
			{
				NumberOfAttemptsProperty.Set(this, value);
			}
		}

		public override string Kind
		{
			get
			{
				return "communication";
			}
		}

		public override string Name
		{
			get
			{
				return "Mbus";
			}
		}

		/// <summary>
		/// This is the single instance returned by DefiningProtocol in the Mbus device, group and
		/// data point parameter types.
		/// </summary>
		public static readonly Protocol Key = new MbusProtocol();

		public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;

		private List<ProtocolParametersInitializer> m_ParametersInitializator;
		protected override IEnumerable<ProtocolParametersInitializer> ParametersInitializator
		{
			get
			{
				// The list is built on first access and cached, so later reads return the same
				// list.
				if (m_ParametersInitializator == null)
				{
					m_ParametersInitializator = new List<ProtocolParametersInitializer>() 
					{
						new ProtocolParametersInitializer() 
						{
							Protocol = SerialLineLinkProtocol.Key,
							Initializer = (dp, prop) =>
							{
								// The initializer is called with a parameter object and a property
								// but acts only on ChannelProperties.LinkProtocol; any other
								// property leaves dp unchanged. For the link protocol it sets 2400
								// baud, 8 data bits, even parity and one stop bit on dp.
								if (prop.Equals(ChannelProperties.LinkProtocol))
								{
									SerialLineLinkProtocol.BaudRateProperty.Set(
										dp,
										RALROVO.SharkPLC.IDE.Definitions.SolutionModel.SerialPortBaudRates.CBR_2400);
									SerialLineLinkProtocol.DataBitsProperty.Set(
										dp,
										8u);
									SerialLineLinkProtocol.ParityProperty.Set(
										dp,
										RALROVO.SharkPLC.ExecutableImage.Parity.Even);
									SerialLineLinkProtocol.StopBitsProperty.Set(
										dp,
										RALROVO.SharkPLC.ExecutableImage.StopBits.One);
								}
							}
						}
					};
				}
				return m_ParametersInitializator;
			}
		}
	}
}
