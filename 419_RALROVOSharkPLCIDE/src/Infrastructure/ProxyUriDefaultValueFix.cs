/*
 * Adds a missing proxy uri default to older solutions. DetectIssue skips documents whose IDE
 * revision is above a fixed threshold. Otherwise it collects every Proxy-typed connection
 * parameters element that has no uri_ child. FixIssue appends one uri child to each collected
 * element, relying on the array from the preceding DetectIssue call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Infrastructure;

public class ProxyUriDefaultValueFix : SolutionValidatorTask
{
    private static string XML_NAMESPACE_SHARKIDE2 = "http://dev.jalmedor.eu/shark-ide-2";
    private static string XML_ELEMENT_ConnectionParametersDefinition = "ConnectionParametersDefinition_";

    private IEnumerable<XElement> m_ElementsToFix;

    private ProxyUriDefaultValueFix()
    {
    }

    public static ProxyUriDefaultValueFix Create() => new ProxyUriDefaultValueFix();

    public override void DetectIssue(XDocument solutionDocument, string fileName)
    {
        IssueDetected = false;

        var ideVersion = IdeVersion.GetVersion_SsnFileXDocument(solutionDocument);
        if (ideVersion.RevisionNumberAsInt > 159375)
        {
            return; //not affected
        }

        // Element names and the type attribute are matched case-insensitively. ToArray fixes the
        // set now, so the children added later in FixIssue cannot change it.
        m_ElementsToFix = solutionDocument.Descendants()
            .Where(element =>
                element.Name.LocalName.StartsWith(XML_ELEMENT_ConnectionParametersDefinition, StringComparison.InvariantCultureIgnoreCase) &&
                string.Compare(
                    element.Attribute(XName.Get("type"))?.Value , 
                    "Proxy", 
                    StringComparison.InvariantCultureIgnoreCase) == 0 && 
                !element.Elements().Any(child => child.Name.LocalName.StartsWith("uri_", StringComparison.InvariantCultureIgnoreCase))
            )
            .ToArray();

        if (m_ElementsToFix.Any())
        {
            IssueDetected = true;
            Message = GT._("Solution contains Proxy Connection Parameters with obsolete Uri default value and needs to be converted.");
        }
    }

    public override void FixIssue(XDocument solutionDocument, string fileName)
    {
        foreach (var element in m_ElementsToFix)
        {
            
            // The protocol is whatever follows the prefix: ConnectionParametersDefinition_Foo
            // gives Foo and a new child named uri_Foo. An element named exactly the prefix yields
            // an empty protocol and is skipped.
            var protocol = element.Name.LocalName.Substring(XML_ELEMENT_ConnectionParametersDefinition.Length);

            if (!string.IsNullOrWhiteSpace(protocol))
            {
                // The interpolation produces the expanded "{namespace}uri_" text, which becomes a
                // namespaced XName once the protocol is appended.
                element.Add(new XElement($"{XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + "uri_"}" + protocol, "tcps://proxy.vendor.example:12349"));
            }
        }
    }
}
