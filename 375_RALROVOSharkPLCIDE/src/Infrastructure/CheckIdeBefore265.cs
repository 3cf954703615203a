/*
 * Warns when a solution file's recorded IDE revision is at or below a fixed threshold. In that
 * case it sets IssueDetected and a translated message saying that network configuration parameters
 * will be reset.
 */
namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using System.Xml.Linq;

    public class CheckIdeBefore265 : SolutionValidatorTask
    {
        private CheckIdeBefore265() { }

        public static CheckIdeBefore265 Create() => new CheckIdeBefore265();

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            // This is cleared first so that a result from an earlier call on the same instance
            // does not carry over.
            IssueDetected = false;

            var solutionIdeVersion = IdeVersion.GetVersion_SsnFileXDocument(solutionDocument);
            // The comparison is strictly greater, so a revision equal to the threshold still
            // counts as old.
            if (solutionIdeVersion.RevisionNumberAsInt > 163960)
            {
                return;
            }

            IssueDetected = true;
            Message = GT._(
                "Opening a solution from a previous software version.\nNetwork configuration parameters will be reset to default values.");
        }

        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
        }
    }
}
