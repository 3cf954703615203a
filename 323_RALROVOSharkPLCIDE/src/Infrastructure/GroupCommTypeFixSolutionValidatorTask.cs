/*
 * Detects and repairs MBUS response-structure settings in a solution XML document. DetectIssue
 * collects the elements whose name starts with ResponseStructure under the parent of an MBUS
 * communicationprotocol element and whose text is fixedstructure in any letter case, and it stores
 * them in m_ChangesNeeded. FixIssue rewrites those stored element references, so it has to run
 * after DetectIssue on the same document instance.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class GroupCommTypeFixSolutionValidatorTask : SolutionValidatorTask
    {
        XElement[] m_ChangesNeeded;

        /// <summary>
        /// Instances are built only through Create.
        /// </summary>
        private GroupCommTypeFixSolutionValidatorTask()
        {
        }

        public static SolutionValidatorTask Create()
        {
            return new GroupCommTypeFixSolutionValidatorTask();
        }

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            IssueDetected = false;
            Message = null;

            // Element and attribute names are matched case-insensitively, but the type value must
            // match exactly. The search covers all descendants of each matching element's parent,
            // so sibling subtrees are included, and the ResponseStructure prefix test is
            // case-sensitive.
            var elements = (from d in (from d in solutionDocument.Descendants() where d.Name.LocalName.ToLowerInvariant() == "communicationprotocol" && d.Attributes().Any(a => a.Name.LocalName.ToLowerInvariant() == "type" && a.Value == "RALROVO.SharkPLC.IDE.Definitions.Hw.MbusProtocol") select d.Parent).ToArray().Descendants()
                            where d.Name.LocalName.StartsWith("ResponseStructure")
                            select d).ToArray();

            m_ChangesNeeded =
                elements.Where(x => x.Value.ToLowerInvariant() == "fixedstructure").ToArray();

            IssueDetected = m_ChangesNeeded.Length != 0;


            Message = GT._("Wrong communication type for MBUS protocol. Will be automatically fixed");
        }

        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            if (m_ChangesNeeded != null)
            {
                for (var i = 0; i < m_ChangesNeeded.Length; i++)
                {
                    try
                    {
                        // Each element is checked again before it is rewritten. An exception on
                        // one element is swallowed, so the remaining elements are still processed.
                        if (m_ChangesNeeded[i].Value.ToLowerInvariant() == "fixedstructure")
                        {
                            m_ChangesNeeded[i].Value = "VariableStructureWithSelection";
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
