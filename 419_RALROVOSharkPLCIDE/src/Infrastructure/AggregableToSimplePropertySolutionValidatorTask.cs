/*
 * Detects leftover elements of a property whose type changed from aggregable to simple, and merges
 * them in a solution XML document. DetectIssue collects the matching elements and keeps them in a
 * field. FixIssue must run after it on the same document: it renames the first collected element
 * to the plain property name and removes all the others.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.XPath;

using RALROVO.ApplicationModel;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class AggregableToSimplePropertySolutionValidatorTask : SolutionValidatorTask
    {
        #region Properties

        public string PropertyNamespace
        {
            get;
            private set;
        }

        public string PropertyName
        {
            get;
            private set;
        }

        #endregion

        #region Private Fields
		
        /// <summary>
        /// Array snapshot filled by DetectIssue. FixIssue works on exactly these elements, so
        /// removing some of them inside its loop does not disturb the enumeration.
        /// </summary>
        IEnumerable<XElement> m_AggregablePropertyOccurances;

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so instances come only from Create, which sets both the namespace and the name.
        /// </summary>
        AggregableToSimplePropertySolutionValidatorTask()
        {
        }

        #endregion

        #region Public Methods

        public static SolutionValidatorTask Create(string propertyNamespace, string propertyName)
        {
            return new AggregableToSimplePropertySolutionValidatorTask { PropertyNamespace = propertyNamespace, PropertyName = propertyName };
        }

        #endregion

        #region ISolutionValidator Members

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            IssueDetected = false;
            Message = null;

            // Example: with PropertyName "Limit", elements named Limit_0 and Limit_A match. An
            // element named exactly Limit does not match, because the underscore is part of the
            // required prefix.
            m_AggregablePropertyOccurances = solutionDocument.Descendants().Where(d => d.Name.NamespaceName.Equals(PropertyNamespace) && d.Name.LocalName.StartsWith(PropertyName + "_")).ToArray();

            if(m_AggregablePropertyOccurances.Count() > 0)
            {
                IssueDetected = true;
                Message = SH.Format(GT._("'{0}' property type was changed from Aggregable to Simple"), PropertyName);
            }
        }

        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            if(m_AggregablePropertyOccurances.Count() > 0)
            {
                // The first match in document order is kept and takes the unsuffixed name. Any
                // content held by the other occurrences is lost when their elements are removed.
                var main = m_AggregablePropertyOccurances.First();
                main.Name = XName.Get(PropertyName, PropertyNamespace);

                foreach(var element in m_AggregablePropertyOccurances)
                {
                    if(element != main)
                    {
                        element.Remove();
                    }
                }
            }
        }

        #endregion
    }
}
