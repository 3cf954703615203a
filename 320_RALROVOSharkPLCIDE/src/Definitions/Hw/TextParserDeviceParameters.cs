/*
 * Device-level settings of the text parser protocol, each kept in a static property definition and
 * exposed through an instance property that gets or sets it on this object.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class TextParserDeviceParameters : DeviceParameters
	{
		public override Protocol DefiningProtocol => TextParserProtocol.Key;
	
		[Definition(typeof(TextParserDeviceParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<string> PathProperty = PropertyDefinitions.DefineAggregable<string>(
			"Device.TextParser.Query",
			defaultValue: null
		);
		public string Path 
		{
			get => PathProperty.Get(this);
			set => PathProperty.Set(this, value);
		}

		
		[Definition(typeof(TextParserDeviceParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<ushort> MaxResponseSizeProperty = PropertyDefinitions.DefineAggregable<ushort>(
			"Device.TextParser.MaxResponseSize",
			defaultValue: 4096
		);

		public ushort MaxResponseSize 
		{
			get => MaxResponseSizeProperty.Get(this);
			set => MaxResponseSizeProperty.Set(this, value);
		}
		
		[Definition(typeof(TextParserDeviceParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<TimeSpan> CommunicationTimeoutProperty = PropertyDefinitions.DefineAggregable(
			"Device.TextParser.CommunicationTimeout",
			defaultValue: TimeSpan.FromSeconds(10));
		
		public TimeSpan CommunicationTimeout
		{
			get => CommunicationTimeoutProperty.Get(this);
			set => CommunicationTimeoutProperty.Set(this, value);
		}
	}
}
