/*
 * Ensures a solution contains a projectbuildconfiguration element, adding an empty one under the
 * deploy section when none exists anywhere in the document. DetectIssue only checks whether the
 * element is present, and FixIssue does the insertion.
 */
using System.Linq;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    /// <summary>
    /// This solution validator task detects missing project build configuration in the solution.
    /// </summary>
    public class ProjectBuildConfigurationFix : SolutionValidatorTask
    {
		private ProjectBuildConfigurationFix()
            : base()
        { }

        public static SolutionValidatorTask Create()
        {
            return new ProjectBuildConfigurationFix();
        }

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            IssueDetected = false;
            Message = null;

            // Searches the whole document, so an element anywhere in it counts as present.
            var configElement = solutionDocument.Descendants(XName.Get("projectbuildconfiguration", "http://dev.jalmedor.eu/shark-ide-2")).FirstOrDefault();
            if (configElement == null)
			{
				IssueDetected = true;
				Message = Core.Gettext.GT._("Solution is missing project build configuration. It will be added.");
			}
        }

        public override void FixIssue(XDocument solutionDocument, string fileName)
		{
			// Uses the first deploy element and its first items descendant. If either is missing,
			// nothing is added and the document stays unchanged.
			var deployElement = solutionDocument.Descendants(XName.Get("deploy", "http://dev.jalmedor.eu/shark-ide-2")).FirstOrDefault();

			if (deployElement != null)
			{
				var itemsElement = deployElement.Descendants(XName.Get("items", "http://dev.jalmedor.eu/shark-ide-2")).FirstOrDefault();

				if (itemsElement != null)
				{
					// The new element carries only a type attribute and has no children.
					var buildConfiguration = new XElement(XName.Get("projectbuildconfiguration", "http://dev.jalmedor.eu/shark-ide-2"));
					buildConfiguration.Add(new XAttribute("type", "projectbuildconfiguration"));
					itemsElement.Add(buildConfiguration);
				}
			}
		}
    }
}
