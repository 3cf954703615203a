/*
 * Declares the per-data-point settings of the text parser protocol as static, attribute-tagged
 * property definitions keyed under "DataPoint.TextParser.". Values are read and written through
 * these definition objects, as the class has no instance wrappers. It also overrides the shared
 * generic parser property, so a data point of this protocol gets its own parameters object.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	public class TextParserDataPointParameters : DataPointParameters
	{
		public override Protocol DefiningProtocol => TextParserProtocol.Key;
		
		[Definition(typeof(TextParserDataPointParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<TextParserUserVariableType> VariableTypeProperty = PropertyDefinitions.DefineAggregable(
			"DataPoint.TextParser.VariableType",
			TextParserUserVariableType.INT8
		);


		[Definition(typeof(TextParserDataPointParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<int> IndexProperty = PropertyDefinitions.DefineAggregable(
			"DataPoint.TextParser.Index",
			defaultValue: 0
		);
		
		[Definition(typeof(TextParserDataPointParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<int> SubindexProperty = PropertyDefinitions.DefineAggregable(
			"DataPoint.TextParser.SubIndex",
			defaultValue: 0
		);
		
		[Definition(typeof(TextParserDataPointParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<StateMappings> StateMappingsProperty = PropertyDefinitions.DefineAggregable<StateMappings>(
			"DataPoint.TextParser.StateMappings",
			defaultValue: null
		);

		[Definition(typeof(TextParserDataPointParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<ushort?> UnknownStateValueProperty = PropertyDefinitions.DefineAggregable<ushort?>(
			"DataPoint.TextParser.UnknownStateValue",
			defaultValue: null
		);
		
        [Definition(typeof(TextParserDataPointParameters))]
        [ItemDefinition]
        private static readonly PropertyDefinitionBase<GenericParserParameters> s_GenericParserProperty = PropertyDefinitions.OverrideAggregable(
            DataPointParametersGenericParser.GenericParserProperty,
            defaultValue: null,
            initializer: _ => new GenericParserParameters()
        );
	}

}
