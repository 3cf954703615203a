/*
 * Warns when any terminal element in the solution has a Parameters child holding a
 * PlcHistoryProfile child, and lists the affected terminals by name. DetectIssue only reports, and
 * FixIssue makes no change to the solution.
 */
using RALROVO.Core.Gettext;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class PlcHistoryProfileOnTerminalWarning : SolutionValidatorTask
    {
        /// <summary>
        /// DetectIssue fills this list with one entry per affected terminal, in document order, and
        /// clears it at the start of each detection.
        /// </summary>
        private List<(string terminalName, XElement terminalElement)> m_Issues = new List<(string, XElement)>();

        private PlcHistoryProfileOnTerminalWarning() { }

        public static PlcHistoryProfileOnTerminalWarning Create()
        {
            var result = new PlcHistoryProfileOnTerminalWarning();

            return result;
        }

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            m_Issues.Clear();

            // Terminal elements are matched at any depth, but Parameters, PlcHistoryProfile and
            // Name must be direct children. Each name is compared ignoring case.
            var terminalElements = (from element in solutionDocument.Descendants() where string.Equals(element.Name.LocalName, "terminal", StringComparison.InvariantCultureIgnoreCase) select element).ToArray();

            foreach (var terminalElement in terminalElements)
            {
                var parametersElement = (from element in terminalElement.Elements() where string.Equals(element.Name.LocalName, "Parameters", StringComparison.InvariantCultureIgnoreCase) select element).FirstOrDefault();
                var plcHistoryProfileElement = parametersElement != null ? (from element in parametersElement.Elements() where string.Equals(element.Name.LocalName, "PlcHistoryProfile", StringComparison.InvariantCultureIgnoreCase) select element).FirstOrDefault() : null;

                if (plcHistoryProfileElement != null)
                {
                    var terminalNameElement = (from element in terminalElement.Elements() where string.Equals(element.Name.LocalName, "Name", StringComparison.InvariantCultureIgnoreCase) select element).FirstOrDefault();

                    // A missing, empty or whitespace-only Name becomes "unknown", so two such
                    // terminals both appear as unknown.
                    m_Issues.Add((terminalName: string.IsNullOrWhiteSpace(terminalNameElement?.Value) ? "unknown" : terminalNameElement.Value, terminalElement: terminalElement));
                }
            }

            if (m_Issues.Count > 0)
            {
                IssueDetected = true;
                // Names are joined with a comma and a space; for example, a terminal named A and
                // an unnamed one give "A, unknown".
                Message = SH.Format(GT._("Solution contains SCADA Terminal(s) with PlcHistoryProfile set. These settings are not compatible with current version of IDE and will be lost.\nAffected Terminal(s): {0}"), string.Join(", ", m_Issues.Select(issue => issue.terminalName)));
            }
        }

        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
        }
    }
}
