/*
 * In DetectIssue, collects every useforhistory element found anywhere under a storage element;
 * FixIssue later adds a StorageForHistory element with the converted value to that element's
 * parent. Names are matched by local name with case ignored. FixIssue depends on the list from the
 * last DetectIssue call, since it adds to the parents captured there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    using System.Xml.Linq;

    public class HistoryStorageFixSolutionValidatorTask : SolutionValidatorTask
    {
        #region .Fields

        public static readonly XNamespace DefaultNamespace = "http://dev.jalmedor.eu/shark-ide-2";

        /// <summary>
        /// Pairs of a useforhistory element's parent and the value to write; replaced on every
        /// DetectIssue call.
        /// </summary>
        private List<Tuple<XElement, StorageForHistory>> m_ChangesNeeded = new List<Tuple<XElement, StorageForHistory>>();

        #endregion

        #region .Construction

        private HistoryStorageFixSolutionValidatorTask()
        {
            
        }

        #endregion

        #region .Methods

        public new static SolutionValidatorTask Create() => new HistoryStorageFixSolutionValidatorTask();

        public override void DetectIssue(XDocument solutionDocument, String fileName)
        {
            IssueDetected = false;
            Message = null;
            m_ChangesNeeded = new List<Tuple<XElement, StorageForHistory>>();

            // Nested storage elements are each matched, so a useforhistory under two storage
            // levels is queued once for each level.
            List<XElement> storages = new List<XElement>(solutionDocument.Descendants().Where(d => d.Name.LocalName.ToLowerInvariant() == "storage"));

            foreach (XElement storage in storages)
            {
                IEnumerable<XElement> useForHistory = storage.Descendants().Where(d => d.Name.LocalName.ToLowerInvariant() == "useforhistory");

                foreach (XElement toChange in useForHistory)
                {
                    // True in any letter case maps to the StorageForHistory value 1 and anything
                    // else maps to 0.
                    m_ChangesNeeded.Add(new Tuple<XElement, StorageForHistory>(toChange.Parent, (StorageForHistory)(toChange.Value.ToLowerInvariant() == "true" ? 1 : 0)));
                }
            }

            IssueDetected = m_ChangesNeeded.Count > 0;
            Message = IssueDetected ? GT._("Storage configuration in hardware configuration has to be automatically fixed.") : "";
        }

        public override void FixIssue(XDocument solutionDocument, String fileName)
        {
            for (int i = 0; i < m_ChangesNeeded.Count; i++)
            {
                // Enum ToString writes the member name, or the number when no member has that
                // value; the useforhistory element itself is kept.
                m_ChangesNeeded[i].Item1.Add(new XElement(DefaultNamespace + "StorageForHistory", new XText(m_ChangesNeeded[i].Item2.ToString())));
            }
        }

        #endregion
    }
}
