/*
 * Repairs AlvoTixLink maximum telegram durations in a solution's raw XML. DetectIssue finds every
 * MaxTelegramDuration_ element under an AlvoTixLink communication protocol whose text does not
 * start with "PT". It sets IssueDetected from that search and keeps the matching elements in
 * m_ChangesNeeded. FixIssue then rewrites those stored elements in place, so it must follow
 * DetectIssue on the same document.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Runtime.InteropServices;
using System.Xml.XPath;
using RALROVO.SharkPLC.IDE.Definitions.Resources;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    /// <summary>
    /// Repairs maximum telegram durations under the AlvoTixLink protocol that are stored as plain
    /// millisecond numbers instead of xs:duration text.
    /// </summary>
    public class AlvoTixLinkPropertiesFixSolutionValidatorTask : SolutionValidatorTask
    {
        /// <summary>
        /// Holds the elements found by the last DetectIssue call, and FixIssue edits them directly
        /// in their document.
        /// </summary>
        private XElement[] m_ChangesNeeded;
        /// <summary>
        /// Instances are created only through Create.
        /// </summary>
        private AlvoTixLinkPropertiesFixSolutionValidatorTask()
        {
        }

        public static SolutionValidatorTask Create()
        {
            return new AlvoTixLinkPropertiesFixSolutionValidatorTask();
        }

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            IssueDetected = false;
            Message = null;

            // Element and attribute local names are matched case-insensitively, but the type value
            // and the MaxTelegramDuration_ prefix must match exactly.
            XElement[] changesNeeded = 
                (
                    from d in 
                        (
                            from d in solutionDocument.Descendants()
                            where d.Name.LocalName.ToLowerInvariant() == "communicationprotocol" && d.Attributes().Any(a => a.Name.LocalName.ToLowerInvariant() == "type" && a.Value == "RALROVO.SharkPLC.IDE.Definitions.Hw.AlvoTixLinkProtocol")
                            select d
                        ).Descendants()
                    where d.Name.LocalName.StartsWith("MaxTelegramDuration_") && !d.Value.StartsWith("PT")
                    select d
                ).ToArray();
            
            IssueDetected = changesNeeded != null && changesNeeded.Length > 0;
            Message = GT._("Wrong type for AlvoTix link maximal telegram duration. Fix needed");
            m_ChangesNeeded = changesNeeded;
        }

        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            if (m_ChangesNeeded != null)
            {
                for (int iii = 0; iii < m_ChangesNeeded.Length; iii++)
                {
                    try
                    {
                        // A value such as "1500" is read as 1500 ms and written as "PT1.5S". Text
                        // that is not a UInt32 makes the conversion throw, and that element keeps
                        // its value.
                        string newVal = XmlConvert.ToString(TimeSpan.FromMilliseconds(XmlConvert.ToUInt32(m_ChangesNeeded[iii].Value)));
                        m_ChangesNeeded[iii].Value = newVal;
                    }
                    catch(Exception)
                    {
                    }
                }
            }
        }
    }
}
