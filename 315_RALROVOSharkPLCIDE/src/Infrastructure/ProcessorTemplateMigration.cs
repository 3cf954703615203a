/*
 * Solution validator that finds PayloadTemplate elements whose asm attribute names the Hw.Mqtt
 * assembly and rewrites it to Hw.Base. DetectIssue stores the matching attributes in an instance
 * field, and FixIssue then edits those attribute objects in place. For that reason FixIssue must
 * follow DetectIssue on the same instance.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    /// <summary>
    /// Processor template assembly migration
    /// </summary>
    public class ProcessorTemplateMigration : SolutionValidatorTask
    {
        /// <summary>
        /// Attributes found by the last DetectIssue call, and the only link between detection and
        /// the fix.
        /// </summary>
        XAttribute[] m_ChangesNeeded;

        private ProcessorTemplateMigration() { }

        /// <summary>
        /// Instances come only from this factory, since the constructor is private.
        /// </summary>
        public static SolutionValidatorTask Create()
        {
            return new ProcessorTemplateMigration();
        }

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            // Resets the result so an earlier run cannot leak into this one.
            IssueDetected = false;
            Message = null;

            // Element and attribute names are matched on local name and case-insensitively, so
            // namespaces and letter case do not matter. A template with
            // asm="ralrovo.sharkplc.ide.definitions.hw.mqtt" still matches.
            var changesNeeded =
                solutionDocument
                .Descendants()
                .Where(d => d.Name.LocalName.Equals("PayloadTemplate", StringComparison.InvariantCultureIgnoreCase))
                .SelectMany(d => d.Attributes())
                .Where(a => a.Name.LocalName.Equals("asm", StringComparison.InvariantCultureIgnoreCase)
                            &&
                            a.Value.Equals("RALROVO.SharkPLC.IDE.Definitions.Hw.Mqtt", StringComparison.InvariantCultureIgnoreCase)
                            )
                .ToArray();

            // ToArray returns an empty array, not null, when nothing matches, so the length test
            // decides.
            IssueDetected = changesNeeded != null && changesNeeded.Length > 0;
            // The message is set whether or not an issue was found, and callers read it through
            // IssueDetected.
            Message = GT._("PayloadTemplate references original assembly");

            m_ChangesNeeded = changesNeeded;
        }

        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            for (int i = 0; i < m_ChangesNeeded.Length; i++)
            {
                // The attributes belong to the tree passed to DetectIssue, so setting Value
                // changes that document directly.
                m_ChangesNeeded[i].Value = "RALROVO.SharkPLC.IDE.Definitions.Hw.Base";
            }
        }
    }
}
