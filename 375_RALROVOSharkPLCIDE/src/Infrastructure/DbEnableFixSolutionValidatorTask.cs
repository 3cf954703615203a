/*
 * In DetectIssue, records which torsarix elements need an Enabled child and what value that child
 * should carry; FixIssue then applies the list. Element and attribute names are matched by local
 * name with case ignored, so any namespace is accepted. FixIssue depends on the list from the
 * preceding DetectIssue call on the same document, because it adds to the element objects captured
 * there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    /// <summary>
    /// For solutions saved before revision 80028, adds an Enabled element to every torsarix
    /// element, keeping any existing enable value.
    /// </summary>
    public class DbEnableFixSolutionValidatorTask : SolutionValidatorTask
    {
        #region .Fields

        /// <summary>
        /// Namespace given to the Enabled elements that FixIssue adds.
        /// </summary>
        public static readonly XNamespace DefaultNamespace = "http://dev.jalmedor.eu/shark-ide-2";

        /// <summary>
        /// Pairs of a torsarix element and the enable value to write; the list is replaced on every
        /// DetectIssue call.
        /// </summary>
        private List<Tuple<XElement, Boolean>> m_ChangesNeeded = new List<Tuple<XElement, Boolean>>();

        #endregion

        #region .Construction

        private DbEnableFixSolutionValidatorTask()
        {
            
        }

        #endregion

        #region .Methods

        public new static SolutionValidatorTask Create() => new DbEnableFixSolutionValidatorTask();

        public override void DetectIssue(XDocument solutionDocument, String fileName)
        {
            IssueDetected = false;
            Message = null;
            m_ChangesNeeded = new List<Tuple<XElement, Boolean>>();

            // Only the first ideversionproperty element in document order is consulted; without
            // one, nothing is queued.
            XElement ideVersionPropertyTag = solutionDocument.Descendants().FirstOrDefault(d => d.Name.LocalName.ToLowerInvariant() == "ideversionproperty");

            if (ideVersionPropertyTag != null)
            {
                XAttribute ideVersionAttr = ideVersionPropertyTag.Attributes().FirstOrDefault(a => a.Name.LocalName.ToLowerInvariant() == "revision");

                // XmlConvert.ToInt32 throws FormatException for a revision that is not an integer,
                // so such a value ends detection with an exception.
                if (ideVersionAttr != null && XmlConvert.ToInt32(ideVersionAttr.Value) < 80028)
                {
                    XElement[] dbElements = solutionDocument.Descendants().Where(d => d.Name.LocalName.ToLowerInvariant() == "torsarix").ToArray();

                    for (int i = 0; i < dbElements.Length; i++)
                    {
                        // When there is no enable descendant at any depth, the element is queued
                        // with true.
                        if (dbElements[i].Descendants().All(d => d.Name.LocalName.ToLowerInvariant() != "enable"))
                        {
                            m_ChangesNeeded.Add(new Tuple<XElement, bool>(dbElements[i], true));
                            continue;
                        }

                        XElement enableElement = dbElements[i].Descendants().FirstOrDefault(d => d.Name.LocalName.ToLowerInvariant() == "enable");

                        if (enableElement != null)
                        {
                            // Otherwise the text of the first enable descendant decides the value:
                            // only true, in any letter case, gives true. For example, TRUE gives
                            // true and yes gives false.
                            m_ChangesNeeded.Add(new Tuple<XElement, bool>(dbElements[i], enableElement.Value.ToLowerInvariant() == "true"));
                        }
                    }
                }
            }

            IssueDetected = m_ChangesNeeded.Count > 0;
            Message = IssueDetected ? GT._("Database configuration in hardware configuration has to be automatically fixed.") : "";
        }

        public override void FixIssue(XDocument solutionDocument, String fileName)
        {
            for (int i = 0; i < m_ChangesNeeded.Count; i++)
            {
                // Adds the new element as the last child; any existing enable element is kept
                // alongside it.
                m_ChangesNeeded[i].Item1.Add(new XElement(DefaultNamespace + "Enabled", new XText(m_ChangesNeeded[i].Item2 ? "true" : "false")));
            }
        }

        #endregion
    }
}
