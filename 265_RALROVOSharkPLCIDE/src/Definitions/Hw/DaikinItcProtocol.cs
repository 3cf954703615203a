/*
 * Defines the Daikin iTC communication protocol for the IDE and the parameter sets that devices,
 * groups and data points carry under it. The protocol runs over the TCP link protocol. It names
 * TCP as its only supported co-protocol and supplies an initializer that fills TCP link defaults
 * for a device. Device parameters add an endpoint path and a response timeout, and group
 * parameters add a group type. Data point parameters add an address, a status kind and a property
 * kind. Each is declared as a static property definition with a storage key and, where given, a
 * default.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	public class DaikinItcProtocol : Protocol
	{
		/// <summary>
		/// Shared instance that hides the base Key. Group parameters and the menu predicate compare
		/// against this instance to recognise Daikin iTC.
		/// </summary>
		public new static readonly Protocol Key = new DaikinItcProtocol();

	    public override string Kind => "communication";
		public override string Name => "Daikin ITC (.NET)";
        public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;

        protected override IEnumerable<ProtocolParametersInitializer> ParametersInitializator
        {
            get
            {
                // Yields a single initializer bound to the TCP link protocol, so only TCP link
                // parameters receive the Daikin-specific defaults below.
                yield return new ProtocolParametersInitializer
                {
                    Protocol = TcpLinkProtocol.Key,
                    Initializer = InitializeDaikinItcTcpParameters
                };
            }
        }

        private readonly Protocol[] m_SupportedCoProtocols = {TcpLinkProtocol.Key};

		public DaikinItcProtocol()
        {
        }

        private void InitializeDaikinItcTcpParameters(object target, PropertyDefinitionBase linkProperty)
        {
            // Only the device's own link parameters are filled. For any other link property the
            // target is left unchanged.
            if (linkProperty == DeviceProperties.DeviceLinkParameters)
            {
                // Default device address and HTTP port 80, on a plain connection without SSL and
                // without certificate validation.
                DeviceTcpLinkParameters.DeviceIpAddressProperty.Set(target, "192.168.1.1");
                DeviceTcpLinkParameters.DevicePortProperty.Set(target, 80u);
                DeviceTcpLinkParameters.UseSslProperty.Set(target, false);
                DeviceTcpLinkParameters.ValidateCertificateProperty.Set(target, false);
            }
        }

        public override bool IsSupportedDataType(LibraryElement type)
        {
			// Any type that is not an ElementaryType skips this block and returns false.
			if (type is ElementaryType elementaryType)
			{
				var genericType = elementaryType.GetTypeGenericType().Type;
				// Classifies by generic kind. For example, a type whose generic kind is ANY_INT is
				// accepted, while any kind outside the three listed cases leaves the switch and
				// reaches the final false.
				switch (genericType)
				{
					case GenericType.Kind.ANY_BIT:
					case GenericType.Kind.ANY_INT:
					case GenericType.Kind.ANY_REAL:
						return true;
				}
			}

			return false;
		}
	}

	public class DaikinItcDeviceParameters : DeviceParameters
	{
		/// <summary>
		/// Defaults to "/cmd/", a relative request path that the endpoint validator checks. The
		/// timeout below defaults to ten seconds.
		/// </summary>
		[ItemDefinition, Definition]
		public static readonly PropertyDefinitionBase<string> EndpointProperty =
			PropertyDefinitions.DefineSimple<string>("Device.Net.DaikinItc.Endpoint", "/cmd/");

		[ItemDefinition, Definition]
		public static readonly PropertyDefinitionBase<TimeSpan> CommunicationTimeoutProperty = PropertyDefinitions
			.DefineSimple<TimeSpan>("Device.Net.DaikinItc.CommTimeout", TimeSpan.FromSeconds(10));

		private readonly Protocol m_DefiningProtocol = new DaikinItcProtocol();
		public override Protocol DefiningProtocol => m_DefiningProtocol;
	}

    public class DaikinItcGroupParameters : GroupParameters
    {
        public override Protocol DefiningProtocol => DaikinItcProtocol.Key;
        public override System.Type MatchParameterType => typeof(DaikinItcDataPointParameters);

        /// <summary>
        /// A new group starts as a status group. The group type validator rejects switching to
        /// Property when the group is write-only.
        /// </summary>
        [ItemDefinition, Definition]
        public static readonly PropertyDefinitionBase<ItcGroupType> GroupType = PropertyDefinitions
            .DefineSimple("Group.Net.DaikinItc.GroupType", ItcGroupType.Status);
    }

	public class DaikinItcDataPointParameters : DataPointParameters
	{
		/// <summary>
		/// Address and StatusKind have no explicit default, while PropertyKind defaults to Type.
		/// </summary>
		[ItemDefinition, Definition]
		public static readonly PropertyDefinitionBase<byte> Address = PropertyDefinitions.DefineSimple<byte>(
			"DataPoint.Net.DaikinItc.Address");

		[ItemDefinition, Definition]
		public static readonly PropertyDefinitionBase<ItcStatusKind> StatusKind = PropertyDefinitions
			.DefineSimple<ItcStatusKind>("DataPoint.Net.DaikinItc.StatusKind");

		[ItemDefinition, Definition]
		public static readonly PropertyDefinitionBase<ItcPropertyKind> PropertyKind = PropertyDefinitions
			.DefineSimple<ItcPropertyKind>("DataPoint.Net.DaikinItc.PropertyKind", ItcPropertyKind.Type);

		private readonly Protocol m_DefiningProtocol = new DaikinItcProtocol();
		public override Protocol DefiningProtocol => m_DefiningProtocol;
	}
}
