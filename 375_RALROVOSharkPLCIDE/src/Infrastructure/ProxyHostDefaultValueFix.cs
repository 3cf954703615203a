/*
 * Adds an explicit ProxyHost child to proxy parameter elements in older solution files that lack
 * one. DetectIssue selects the elements, and FixIssue appends the same fixed host value to each of
 * them, so FixIssue depends on a prior DetectIssue call.
 */
namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using RALROVO.Core.Gettext;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    
    public class ProxyHostDefaultValueFix : SolutionValidatorTask
    {
        private static string XML_NAMESPACE_SHARKIDE2 = "http://dev.jalmedor.eu/shark-ide-2";

        private ProxyHostDefaultValueFix()
        {
        }

        public static ProxyHostDefaultValueFix Create()
        {
            return new ProxyHostDefaultValueFix();
        }

        /// <summary>
        /// Holds the snapshot of elements to fix; it is assigned only when the revision check
        /// passes.
        /// </summary>
        private IEnumerable<XElement> m_ElementsToFix;

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            IssueDetected = false;

            var solutionVersion = Definitions.IdeVersion.GetVersion_SsnFileXDocument(solutionDocument);
            // The early return leaves IssueDetected false and Message and m_ElementsToFix
            // unchanged.
            if (solutionVersion.RevisionNumberAsInt > 157436)
            {
                // solution revision 157437 or higher - latest version compatibility is assumed, nothing to do
                return;
            }

            // Matches Proxy elements in any namespace and case whose unnamespaced type attribute
            // is either proxy parameter type, ignoring case. A missing type attribute compares as
            // null and never matches. ToArray fixes the set before FixIssue adds ProxyHost
            // children, which would otherwise change the filter result while the tree is being
            // enumerated.
            m_ElementsToFix = solutionDocument.Descendants().Where(
                        element => string.Compare(element.Name.LocalName, "Proxy", StringComparison.InvariantCultureIgnoreCase) == 0
                        // check if the element is ProxyParameters or ProxyParametersSsl (can be nested elswhere in solution tree) since this parameters has identical structure
                        && (string.Compare(element.Attribute(XName.Get("type"))?.Value, "config.param.proxyparameters", StringComparison.InvariantCultureIgnoreCase) == 0 
                            || string.Compare(element.Attribute(XName.Get("type"))?.Value, "config.param.proxyparametersssl", StringComparison.InvariantCultureIgnoreCase) == 0
                           )
                        // check if "Proxy Host" property should be filled with nondefault value
                        && !element.Elements().Any(child => child.Name.LocalName.StartsWith("ProxyHost", StringComparison.InvariantCultureIgnoreCase))
            ).ToArray();
            if (m_ElementsToFix.Any())
            {
                IssueDetected = true;
                Message = GT._("Solution contains Proxy Parameters with obsolete Proxy Host default value and needs to be converted.");
            }
        }

        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            foreach (var proxyParametersElement in m_ElementsToFix)
            {
                // The new element is in the IDE namespace and is placed after the element's
                // existing children.
                proxyParametersElement.Add(new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + "ProxyHost", "https://proxy.vendor.example:6678"));
            }
        }
    }
}
