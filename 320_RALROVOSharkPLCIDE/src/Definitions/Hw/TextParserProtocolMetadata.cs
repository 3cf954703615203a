/*
 * Registers display metadata for the text parser protocol's enums, parameter classes and their
 * properties. Each private static readonly field calls MetadataDefinition.Create with a target,
 * either a Type or a property definition, followed by alternating key and value arguments such as
 * DisplayName, Hint, PropertyGridOrder or LocalizationDictionary. The attributes match the target
 * kind: Definition(typeof(Type)) wherever a typeof is passed, and
 * Definition(typeof(PropertyDefinitionBase)) wherever a property definition is passed. No code in
 * the class reads the fields, and every user-facing string goes through GT._ for translation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Extensions.Json;
using RALROVO.ApplicationModel.Infrastructure.Device;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Type;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// Contains all metadata definitions used by TextParserProtocol and related business entities.
    /// </summary>
    static class TextParserProtocolMetadata
    {
        #region Generic

        /// <summary>
        /// Maps each HttpMethodType value to a translated label through LocalizationDictionary.
        /// CUSTOM is shown as "Custom", while the standard verbs keep their uppercase names. A
        /// value added to the enum without an entry here has no label in this dictionary.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition HttpMethodTypeMetadata = MetadataDefinition.Create(typeof(HttpMethodType),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
            {
                { HttpMethodType.CUSTOM, GT._("Custom")},
                { HttpMethodType.POST, GT._("POST")},
                { HttpMethodType.GET, GT._("GET")},
                { HttpMethodType.TRACE, GT._("TRACE")},
                { HttpMethodType.PUT, GT._("PUT")},
                { HttpMethodType.OPTIONS, GT._("OPTIONS")},
                { HttpMethodType.HEAD, GT._("HEAD")},
                { HttpMethodType.DELETE, GT._("DELETE")},
            }
        );

        /// <summary>
        /// Labels for TextParserUserVariableType. The keys cover the parsed value with its length
        /// and mapping variants, plus the HTTP content length and status code.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition TextParserUserVariableTypeMetadata = MetadataDefinition.Create(typeof(TextParserUserVariableType),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
            {
                { TextParserUserVariableType.ParserValue, GT._("Value")},
                { TextParserUserVariableType.ParserValue_Length, GT._("Value Length")},
                { TextParserUserVariableType.ParserValue_Mappings, GT._("Value Mapping")},
                { TextParserUserVariableType.ContentLength, GT._("Content Length")},
                { TextParserUserVariableType.StatusCode, GT._("Status Code") }
            }
        );

        #endregion

        #region Data point parameters

        /// <summary>
        /// The data point properties use orders 10, 20, 25, 30 and 35 across these five
        /// definitions, so Type ranks first and the unknown-state fallback last. A new property can
        /// take an unused number between them, for example 22 to sit between Index and Subindex.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition VariableTypeMetadata = MetadataDefinition.Create(TextParserDataPointParameters.VariableTypeProperty,
            MetadataProperties.DisplayName, GT._("Type"),
            MetadataProperties.PropertyGridOrder, 10);

        /// <summary>
        /// The hint states that Index is zero based, so the first result produced by the group's
        /// formula is index 0.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition IndexMetadata = MetadataDefinition.Create(TextParserDataPointParameters.IndexProperty,
           MetadataProperties.DisplayName, GT._("Index"),
           MetadataProperties.Hint, GT._("Index of the result evaluated from group's formula (zero based)"),
           MetadataProperties.PropertyGridOrder, 20);

        /// <summary>
        /// Order 25 places Subindex directly after Index (20). Per its hint, it selects a regex
        /// capture group within the result chosen by Index.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition SubindexMetadata = MetadataDefinition.Create(TextParserDataPointParameters.SubindexProperty,
           MetadataProperties.DisplayName, GT._("Subindex"),
           MetadataProperties.Hint, GT._("Subindex of the result (capture group in Regex)"),
           MetadataProperties.PropertyGridOrder, 25);

        /// <summary>
        /// Only a display name and order are set here; State Mappings gets no hint.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition StateMappingsMetadata = MetadataDefinition.Create(TextParserDataPointParameters.StateMappingsProperty,
           MetadataProperties.DisplayName, GT._("State Mappings"),
           MetadataProperties.PropertyGridOrder, 30);

        /// <summary>
        /// Per its text, this fallback applies to values that have no state mapping, and leaving it
        /// empty reports a communication error instead.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition UnknownStateValueMetadata = MetadataDefinition.Create(TextParserDataPointParameters.UnknownStateValueProperty,
           MetadataProperties.DisplayName, GT._("Unknown Value State"),
           MetadataProperties.DisplayName, GT._("Fallback value for handling of unmapped values (empty - comm error)"),
           MetadataProperties.PropertyGridOrder, 35);

        #endregion

        #region Device parameters

        /// <summary>
        /// Gives the TextParserGroupParameters type a property grid group name, so its properties
        /// share one heading. The next two fields do the same for data point and device parameters.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition GroupParametersMetadata = MetadataDefinition.Create(typeof(TextParserGroupParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Text Parser Group Parameters"));

        /// <summary>
        /// Group heading for the data point parameters whose properties are defined in the region
        /// above.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition DataPointMetadata = MetadataDefinition.Create(typeof(TextParserDataPointParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Text Parser Data Point Parameters"));

        /// <summary>
        /// Group heading for TextParserDeviceParameters, whose properties are defined in the region
        /// of that name below.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition DeviceParametersMetadata = MetadataDefinition.Create(typeof(TextParserDeviceParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Text Parser Device Parameters"));
        #endregion

        #region Protocol definition

        /// <summary>
        /// Group heading for the TextParserProtocol type itself.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition ProtocolMetadata = MetadataDefinition.Create(typeof(TextParserProtocol),
            MetadataProperties.PropertyGridGroupName, GT._("Text Parser Protocol Parameters"));

        /// <summary>
        /// FileLinkProtocol gets its own heading, labelled as the file (.NET) protocol.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition FileLinkProtocolMetadata = MetadataDefinition.Create(typeof(FileLinkProtocol),
            MetadataProperties.PropertyGridGroupName, GT._("File (.NET) Protocol Parameters"));

        /// <summary>
        /// Heading for DeviceFileLinkParameters, the device-level counterpart of the file protocol
        /// heading above.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition DeviceFileLinkProtocolMetadata = MetadataDefinition.Create(typeof(DeviceFileLinkParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Device File (.NET) Protocol Parameters"));

        #endregion

        #region TextParserGroupParameters

        /// <summary>
        /// Labels the three evaluator kinds. The matching expression properties below are Regex,
        /// XPath and JPath.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition TextEvaluatorTypeMetadata = MetadataDefinition.Create(typeof(TextEvaluatorType),
           MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
           {
                    { TextEvaluatorType.Regex, GT._("Regex")},
                    { TextEvaluatorType.XPath, GT._("XPath")},
                    { TextEvaluatorType.JPath, GT._("JPath")}
           }
       );

        /// <summary>
        /// Gives display labels to None and four options of the driver's RegexFlags enum.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition RegexFlagsMetadata = MetadataDefinition.Create(typeof(RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex.RegexFlags),
         MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
         {
                    { RegexFlags.None, GT._("None")},
                    { RegexFlags.IgnoreCase, GT._("Ignore case")},
                    { RegexFlags.CultureInvariant, GT._("Culture invariant")},
                    { RegexFlags.Multiline, GT._("Multiline")},
                    { RegexFlags.Singleline, GT._("Singleline")}
         }
        );

        /// <summary>
        /// Evaluator type comes first in the group grid at order 10, ahead of the expression fields
        /// at order 20.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition EvaluatorTypeMetadata = MetadataDefinition.Create(TextParserGroupParameters.EvaluatorTypeProperty,
           MetadataProperties.DisplayName, GT._("Type"),
           MetadataProperties.PropertyGridOrder, 10);

        /// <summary>
        /// Regex, XPath and JPath all use order 20, ahead of Regex flags at 25. Each holds the
        /// expression for its own evaluator type.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition RegexMetadata = MetadataDefinition.Create(TextParserGroupParameters.RegexProperty,
           MetadataProperties.DisplayName, GT._("Regex"),
           MetadataProperties.Hint, GT._("Regular expression for processing of generic text documents"),
           MetadataProperties.PropertyGridOrder, 20);

        /// <summary>
        /// Order 25 puts Regex flags after the expression fields. The labels for the flag values
        /// come from RegexFlagsMetadata above.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition RegexFlagsProperty = MetadataDefinition.Create(TextParserGroupParameters.RegexFlagsProperty,
           MetadataProperties.DisplayName, GT._("Regex flags"),
           MetadataProperties.PropertyGridOrder, 25);

        /// <summary>
        /// Holds the expression for XML documents when the evaluator is XPath. It shares order 20
        /// with Regex and JPath.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition XPathMetadata = MetadataDefinition.Create(TextParserGroupParameters.XPathProperty,
           MetadataProperties.DisplayName, GT._("XPath"),
           MetadataProperties.Hint, GT._("XPath selector/evaluator expression for XML documents"),
           MetadataProperties.PropertyGridOrder, 20);

        /// <summary>
        /// Holds the expression for JSON documents. Its hint calls it a selector only, while the
        /// XPath hint names a selector or evaluator.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition JPathMetadata = MetadataDefinition.Create(TextParserGroupParameters.JPathProperty,
           MetadataProperties.DisplayName, GT._("JPath"),
           MetadataProperties.Hint, GT._("JPath selector expression for JSON documents"),
           MetadataProperties.PropertyGridOrder, 20);

        #endregion

        #region TextParserDeviceParameters

        /// <summary>
        /// Memory limit leads the device parameters at order 10. Per its hint, it caps how many
        /// bytes are consumed when reading text.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition MaxResponseSizeMetadata = MetadataDefinition.Create(TextParserDeviceParameters.MaxResponseSizeProperty,
           MetadataProperties.DisplayName, GT._("Memory limit"),
           MetadataProperties.Hint, GT._("Maximal number of bytes that is consumed when reading text"),
           MetadataProperties.PropertyGridOrder, 10);

        /// <summary>
        /// The hint covers both transports: for a web request the path is the query part after the
        /// domain, and for a file it is a file system path.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition PathMetadata = MetadataDefinition.Create(TextParserDeviceParameters.PathProperty,
           MetadataProperties.DisplayName, GT._("Path"),
           MetadataProperties.Hint, GT._("\'Query\' part of Web request (ex: http://domain.example/[Query]) or path within the file system (ex: /tmp/myfile.xml)"),
           MetadataProperties.PropertyGridOrder, 20);

        /// <summary>
        /// This targets a TextParserGroupParameters property, not a device parameter, even though
        /// it sits in this region. It uses order 20 and has no hint.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition PayloadTemplateProperty = MetadataDefinition.Create(TextParserGroupParameters.PayloadTemplateProperty,
           MetadataProperties.DisplayName, GT._("Payload template"),
           MetadataProperties.PropertyGridOrder, 20);

        /// <summary>
        /// Request timeout uses order 30, and its hint ties it to the duration of the web request.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition CommunicationTimeoutMetadata = MetadataDefinition.Create(TextParserDeviceParameters.CommunicationTimeoutProperty,
           MetadataProperties.DisplayName, GT._("Request timeout"),
           MetadataProperties.Hint, GT._("Maximal duration of the Web request before timeout"),
           MetadataProperties.PropertyGridOrder, 30);

        /// <summary>
        /// This is a group property at order 50. Per the hint, 0 accepts any HTTP status code,
        /// while another value, for example 200, names the one code expected.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ExpectedStatusCodeMetadata = MetadataDefinition.Create(TextParserGroupParameters.ExpectedStatusCodeProperty,
           MetadataProperties.DisplayName, GT._("Expected status code"),
           MetadataProperties.Hint, GT._("Expected status code of HTTP response (0 - any)"),
           MetadataProperties.PropertyGridOrder, 50);

        /// <summary>
        /// The method selector uses order 60 and the custom method text uses 61, which keeps the
        /// two next to each other. The labels for HttpMethodType come from HttpMethodTypeMetadata
        /// at the top.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition HttpMethodTypePropertyMetadata = MetadataDefinition.Create(TextParserGroupParameters.HttpMethodProperty,
           MetadataProperties.DisplayName, GT._("HTTP method"),
           MetadataProperties.PropertyGridOrder, 60);

        /// <summary>
        /// The custom HTTP method text sits at 61, just after the HTTP method selector, whose
        /// values include CUSTOM.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition CustomHttpMethodPropertyMetadata = MetadataDefinition.Create(TextParserGroupParameters.CustomHttpMethodProperty,
           MetadataProperties.DisplayName, GT._("Custom HTTP method"),
           MetadataProperties.PropertyGridOrder, 61);

        /// <summary>
        /// The hint lists the four group types as tab-indented lines joined by string
        /// concatenation. Response performs the request and parses its content; Request sets the
        /// next request's content; Header writes or reads a header depending on whether it is a
        /// write or read group; UrlEncode adds a query argument.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition WebGroupTypePropertyMetadata = MetadataDefinition.Create(TextParserGroupParameters.WebGroupTypeProperty,
           MetadataProperties.DisplayName, GT._("Web group type"),
           MetadataProperties.Hint, GT._("Determines which part of the HTTP request/response is handled by this group." +
               "\tResponse - Performs request (empty by default) and parses its response content\n" +
               "\tRequest - Sets the content for next request\n" +
               "\tHeader - encodes header value for next request (when write group) or parses it from a response (when read group)\n" +
               "\tUrlEncode - encodes an argument to the querry of next request"),
           MetadataProperties.PropertyGridOrder, 70);

        /// <summary>
        /// Displayed as "Response group". Per its hint, it links this group to the response group
        /// that performs the actual HTTP request. Orders 70 to 72 keep group type, this link and
        /// processing mode together.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition MasterGroupPropertyMetadata = MetadataDefinition.Create(TextParserGroupParameters.MasterGroupProperty,
           MetadataProperties.DisplayName, GT._("Response group"),
           MetadataProperties.Hint, GT._("Associated response group that will perform the actual HTTP request."),
           MetadataProperties.PropertyGridOrder, 71);

        /// <summary>
        /// Processing mode follows the response group link at order 72. Its hint says it controls
        /// how that response group invokes requests.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ProcessingModeMetadata = MetadataDefinition.Create(TextParserGroupParameters.ProcessingModeProperty,
           MetadataProperties.DisplayName, GT._("Processing mode"),
           MetadataProperties.Hint, GT._("Controls how associated response group will invoke requests."),
           MetadataProperties.PropertyGridOrder, 72);

        /// <summary>
        /// The URL argument name (order 75) names the query argument that, per the group type hint,
        /// a UrlEncode group adds to the next request.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition UrlArgumentNamePropertyMetadata = MetadataDefinition.Create(TextParserGroupParameters.UrlArgumentNameProperty,
           MetadataProperties.DisplayName, GT._("Url argument name"),
           MetadataProperties.Hint, GT._("Name of the argument in the querry part of url"),
           MetadataProperties.PropertyGridOrder, 75);

        /// <summary>
        /// Header name closes the group grid at order 76. It names the header that a Header group
        /// encodes or parses.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition HeaderNameProperty = MetadataDefinition.Create(TextParserGroupParameters.HeaderNameProperty,
           MetadataProperties.DisplayName, GT._("Header name"),
           MetadataProperties.Hint, GT._("Name of the header"),
           MetadataProperties.PropertyGridOrder, 76);

        #endregion
    }
}
