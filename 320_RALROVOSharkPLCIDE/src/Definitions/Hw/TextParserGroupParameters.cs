/*
 * Group-level settings of the text parser protocol, covering JPath, XPath and regex extraction,
 * the evaluator type, a payload template and HTTP request options. Each setting is a static
 * property definition, most of them aggregable. Where an instance property is declared, it reads
 * or writes that definition on this object.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex;
using RALROVO.SharkPLC.IDE.Definitions.Processors;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	public class TextParserGroupParameters : GroupParameters
	{
		public override Protocol DefiningProtocol => TextParserProtocol.Key;

		/// <summary>
		/// Returns a type, not an instance, pairing the group with the per-data-point parameters
		/// class.
		/// </summary>
		public override Type MatchParameterType => typeof(TextParserDataPointParameters);

		[Definition(typeof(TextParserGroupParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<WebGroupType> WebGroupTypeProperty = PropertyDefinitions.DefineAggregable(
			"Group.TextParser.WebGroupType",
			WebGroupType.ResponseBase
		);
		
		[Definition(typeof(TextParserGroupParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<WebGroupProcessingMode> ProcessingModeProperty = PropertyDefinitions.DefineAggregable(
			"Group.TextParser.ProcessingMode",
			WebGroupProcessingMode.Optional
		);
		
		[Definition(typeof(TextParserGroupParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<ItemReference> MasterGroupProperty = PropertyDefinitions.DefineAggregable<ItemReference>(
			"Group.TextParser.MasterGroup",
			defaultValue: null
		);
		
		[Definition(typeof(TextParserGroupParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<string> HeaderNameProperty = PropertyDefinitions.DefineAggregable<string>(
			"Group.TextParser.HeaderName",
			defaultValue: null
		);
		
		[Definition(typeof(TextParserGroupParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<string> UrlArgumentNameProperty = PropertyDefinitions.DefineAggregable<string>(
			"Group.TextParser.UrlArgumentName",
			defaultValue: null
		);

		[Definition(typeof(TextParserGroupParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<string> JPathProperty = PropertyDefinitions.DefineAggregable<string>(
			"Group.TextParser.JPath",
			defaultValue: null
		);

		/// <summary>
		/// Each wrapper forwards straight to its definition, so setting through the wrapper and
		/// calling JPathProperty.Set are equivalent.
		/// </summary>
		public string JPath
		{
			get => JPathProperty.Get(this);
			set => JPathProperty.Set(this, value);
		}

		[Definition(typeof(TextParserGroupParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<string> XPathProperty = PropertyDefinitions.DefineAggregable<string>(
			"Group.TextParser.XPath",
			defaultValue: null
		);
		
		public string XPath 
		{
			get => XPathProperty.Get(this);
			set => XPathProperty.Set(this, value);
		}
		
		[Definition(typeof(TextParserGroupParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<string> RegexProperty = PropertyDefinitions.DefineAggregable<string>(
			"Group.TextParser.RegexPattern",
			defaultValue: null
		);

		public string RegexPattern
		{
			get => RegexProperty.Get(this);
			set => RegexProperty.Set(this, value);
		}
		
		[Definition(typeof(TextParserGroupParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<RegexFlags> RegexFlagsProperty = PropertyDefinitions.DefineAggregable(
			"Group.TextParser.RegexFlags",
			RegexFlags.None);
		
		public RegexFlags RegexFlags 
		{
			get => RegexFlagsProperty.Get(this);
			set => RegexFlagsProperty.Set(this, value);
		}

		[Definition(typeof(TextParserGroupParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<TextEvaluatorType> EvaluatorTypeProperty = PropertyDefinitions.DefineAggregable(
			"Device.TextParser.EvaluatorType",
			TextEvaluatorType.None
		);

		public TextEvaluatorType EvaluatorType
		{
			get => EvaluatorTypeProperty.Get(this);
			set => EvaluatorTypeProperty.Set(this, value);
		}


		[Definition(typeof(TextParserGroupParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<IProcessorTemplate> PayloadTemplateProperty = PropertyDefinitions.DefineSimple<IProcessorTemplate>(
			"Device.TextParser.PayloadTemplate",
			null);

		public IProcessorTemplate PayloadTemplate
		{
			get => PayloadTemplateProperty.Get(this);
			set => PayloadTemplateProperty.Set(this,value);
		}
		
		
		[Definition(typeof(TextParserGroupParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<ushort> ExpectedStatusCodeProperty = PropertyDefinitions.DefineAggregable<ushort>(
			"Device.TextParser.ExpectedStatusCode",
			defaultValue: 200);
		
		public ushort ExpectedStatusCode 
		{
			get => ExpectedStatusCodeProperty.Get(this);
			set => ExpectedStatusCodeProperty.Set(this, value);
		}
		
		
		[Definition(typeof(TextParserGroupParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<HttpMethodType> HttpMethodProperty = PropertyDefinitions.DefineAggregable(
			"Device.TextParser.HttpMethod",
			HttpMethodType.GET);
		
		public HttpMethodType HttpMethodType 
		{
			get => HttpMethodProperty.Get(this);
			set => HttpMethodProperty.Set(this, value);
		}
		
		[Definition(typeof(TextParserGroupParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<string> CustomHttpMethodProperty = PropertyDefinitions.DefineAggregable<string>(
			"Device.TextParser.CustomHttpMethod",
			defaultValue: null);
		
		public string CustomHttpMethod 
		{
			get => CustomHttpMethodProperty.Get(this);
			set => CustomHttpMethodProperty.Set(this, value);
		}
	}
}
