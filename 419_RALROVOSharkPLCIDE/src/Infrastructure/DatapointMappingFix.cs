/*
 * Finds datapoint mapping entries in a solution XML document that still keep their path in a value
 * attribute, and rewrites each one to use a fullName attribute instead. DetectIssue collects the
 * affected child elements into a shared list and sets the issue flag and message. FixIssue works
 * only on that stored list, so DetectIssue must run first on the same document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;


namespace RALROVO.SharkPLC.IDE.Infrastructure;


public class DatapointMappingFix : SolutionValidatorTask
{
    private static string XML_NAMESPACE_SHARKIDE2 = "http://dev.jalmedor.eu/shark-ide-2";
    /// <summary>
    /// Filled by DetectIssue and read by FixIssue; it is cleared on each detection so nodes from an
    /// earlier document are not carried over.
    /// </summary>
    private readonly List<XElement> m_NodesToFix = new List<XElement>();


    private DatapointMappingFix()
    {
    }


    public static SolutionValidatorTask Create()
    {
        var tsk = new DatapointMappingFix();
        return tsk;
    }
    public override void DetectIssue(XDocument solutionDocument, string fileName)
    {
        IssueDetected = false;
        Message = null;
        m_NodesToFix.Clear();

        var fileInfo = new FileInfo(fileName);
        var dirInfo = fileInfo.Directory;

        // Only MappingDefinition and RevMappingDefinition elements that sit directly under a
        // datapoint element, all in the same namespace, are searched.
        var datapointMappingDefinitions = solutionDocument.Descendants()
            .Where(x => x.Name == XName.Get("MappingDefinition", XML_NAMESPACE_SHARKIDE2) || x.Name == XName.Get("RevMappingDefinition", XML_NAMESPACE_SHARKIDE2))
            .Where(x => x.Parent != null && x.Parent.Name.LocalName == "datapoint" && x.Parent.Name.Namespace == XML_NAMESPACE_SHARKIDE2);

        foreach (var mappingElement in datapointMappingDefinitions)
        {
            //every child element of mapping element is a datapoint with path
            foreach (var child in mappingElement.Elements())
            {
                if (child.Attribute("value") != null)
                    m_NodesToFix.Add(child);
            }
        }
        if (m_NodesToFix.Count > 0)
        {
            IssueDetected = true;
            Message = GT._("Datapoint mapping definition needs to be upgraded");
        }
    }

    public override void FixIssue(XDocument solutionDocument, string fileName)
    {
        foreach (var node in m_NodesToFix)
        {
            var attribute = node.Attribute("value");
            var value = attribute.Value;
            // The old text moves unchanged, so value="A.B" becomes fullName="A.B".
            node.Add(new XAttribute("fullName", value));
            attribute.Remove();
        }
        
    }
}
