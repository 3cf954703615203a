/*
 * Finds every element in the solution XML whose namespace-qualified name matches the configured
 * property, and renames each one by appending the solution configuration's internalid. DetectIssue
 * has to run first: it stores the matching elements and sets IssueDetected and Message, and
 * FixIssue renames only the elements it stored.
 */
using System.Linq;
using System.Xml.Linq;
using RALROVO.Core.Gettext;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
	public class SimpleToAggregablePropertySolutionValidatorTask : SolutionValidatorTask
	{
		private IEnumerable<XElement> m_SimplePropertyOccurences;

		public string PropertyNamespace { get; private set; }

		public string PropertyName { get; private set; }

		private SimpleToAggregablePropertySolutionValidatorTask() { }

		public static SolutionValidatorTask Create(string propertyNamespace, string propertyName)
		{
			return new SimpleToAggregablePropertySolutionValidatorTask
			{
				PropertyNamespace = propertyNamespace,
				PropertyName = propertyName
			};
		}

		public override void DetectIssue(XDocument solutionDocument, string fileName)
		{
			IssueDetected = false;
			Message = null;

			XName propName = XName.Get(PropertyName, PropertyNamespace);
			// ToArray takes a fixed list of the matches, so renaming them later cannot change the
			// set that FixIssue walks.
			m_SimplePropertyOccurences = solutionDocument.Descendants(propName).ToArray();

			if (m_SimplePropertyOccurences.Count() > 0)
			{
				IssueDetected = true;
				Message = SH.Format(GT._("'{0}' property type was changed from Simple to Aggregable"), PropertyName);
			}
		}

		public override void FixIssue(XDocument solutionDocument, string fileName)
		{
			XName solutionConfigurationName = XName.Get("configuration", "http://dev.jalmedor.eu/shark-ide-2");
			XElement solutionConfigurationNode = solutionDocument.Descendants(solutionConfigurationName).FirstOrDefault();

			// With no configuration element nothing is renamed, though IssueDetected stays true
			// from detection.
			if (solutionConfigurationNode != null)
			{
				if (m_SimplePropertyOccurences.Count() > 0)
				{
					foreach (XElement possibleSimpleObserver in m_SimplePropertyOccurences)
					{
						// The local name gets "_" plus the configuration's internalid, and the
						// namespace is kept; for example "Foo" with internalid "7" becomes
						// "Foo_7".
						possibleSimpleObserver.Name = XName.Get
								(
									possibleSimpleObserver.Name.LocalName +
									"_" +
									solutionConfigurationNode.Attribute("internalid").Value,
									possibleSimpleObserver.Name.Namespace.ToString()
								);
					}
				}
			}
		}
	}
}
