/*
 * Registers a capability-processing task step that adds a "cloudaccess" element token, built with
 * the fixed numbers 10 and 5, to the document carried by its parameters.
 */
using System.Xml;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	public static class ProcessCapabilitiesTaskCA
	{
		[Task("RALROVO.SharkPLC.IDE.Definitions.Task.ProcessCapabilities.Init2",
			"RALROVO.SharkPLC.IDE.Definitions.Task.ProcessCapabilities.Init", 11,
			"C:\\Builds\\2025-10-03_11-52-47\\RALROVO.SharkPLC.IDE.CloudAccess\\Definitions\\Tasks\\Plc.ProcessCapabilites.cs")]
		private static void ParseParametersInit2Impl(ProcessCapabilitiesParams param)
		{
			param.Document.AddNewToken(WBXmlDocument.TokenKind.Element, 10,
				5, "cloudaccess");
		}
	}
}
