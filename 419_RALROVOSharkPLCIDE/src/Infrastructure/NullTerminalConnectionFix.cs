/*
 * Finds terminal Connection elements that have no child elements and fills each one with a default
 * connection type and a dummy parameters definition. DetectIssue stores the matching elements.
 * FixIssue adds the two children to each stored element and names them after the internalid of the
 * first configuration element whose type is "configuration".
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
	/// <summary>
	/// This solution validator task detects empty terminal connection tag.
	/// </summary>
	public class NullTerminalConnectionFix : SolutionValidatorTask
	{
		private static string XML_NAMESPACE_SHARKIDE2 = "http://dev.jalmedor.eu/shark-ide-2";

		private IEnumerable<XElement> m_EmptyTerminalConnectionElements;

		private NullTerminalConnectionFix() : base()
		{ }

		public static SolutionValidatorTask Create()
		{
			return new NullTerminalConnectionFix();
		}

		public override void DetectIssue(XDocument solutionDocument, string fileName)
		{
			IssueDetected = false;
			Message = null;

			// The query is materialized with ToArray so the stored set is fixed at detection time;
			// once children are added, the elements no longer match the empty-element filter.
			m_EmptyTerminalConnectionElements = solutionDocument.Descendants(XName.Get("Connection", XML_NAMESPACE_SHARKIDE2))
				.Where(element =>
					element.Attribute("type")?.Value.ToLowerInvariant() == "terminalconnectionparametersgroup" &&
					!element.HasElements)
				.ToArray();

			// Counts the stored array, so a single empty connection is enough to trigger the fix.
			IssueDetected = m_EmptyTerminalConnectionElements.Count() > 0;

			if (IssueDetected)
			{
				Message = Core.Gettext.GT._("Connection parameters at terminal will be automatically corrected.");
			}
		}

		public override void FixIssue(XDocument solutionDocument, string fileName)
		{
			// The id is read once and shared by every added child; for example an internalid of
			// "42" gives the element names ConnectionType_42 and
			// ConnectionParametersDefinition_42.
			var deviceId = solutionDocument.Descendants(XName.Get("configuration", XML_NAMESPACE_SHARKIDE2))
				.Where(element => element.Attribute("type")?.Value.ToLowerInvariant() == "configuration")
				.FirstOrDefault()?.Attribute("internalid").Value;

			foreach (var emptyConnectionElement in m_EmptyTerminalConnectionElements)
			{
				var connectionTypeElement = new XElement(XName.Get(Core.Gettext.SH.Format("ConnectionType_{0}", deviceId), XML_NAMESPACE_SHARKIDE2));
				connectionTypeElement.SetAttributeValue(XName.Get("type"), "RALROVO.SharkPLC.IDE.Definitions.Terminal.NoneTerminalProtocol");
				connectionTypeElement.SetAttributeValue(XName.Get("asm"), "RALROVO.SharkPLC.IDE.Definitions.Terminal.Base");

				var connectionParDefElement = new XElement(XName.Get(Core.Gettext.SH.Format("ConnectionParametersDefinition_{0}", deviceId), XML_NAMESPACE_SHARKIDE2));
				connectionParDefElement.SetAttributeValue(XName.Get("type"), "RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DummyDeviceParameters");
				connectionParDefElement.SetAttributeValue(XName.Get("asm"), "RALROVO.SharkPLC.IDE.Solution");

				// Each connection element receives the protocol child first and the parameters
				// definition second.
				emptyConnectionElement.Add(connectionTypeElement, connectionParDefElement);
			}
		}
	}
}
