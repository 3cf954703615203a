/*
 * Finds attributes in the solution XML whose value names an outdated assignable-property type and
 * rewrites them to the current type name. DetectIssue caches the matching attributes, and FixIssue
 * writes through that cache, so DetectIssue must run first on the document being repaired.
 */
using System.Linq;

using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
  public class AssignablePropertiesFixSolutionValidatorTask : SolutionValidatorTask
  {
    private AssignablePropertiesFixSolutionValidatorTask()
    {
    }

    public static SolutionValidatorTask Create()
    {
      return new AssignablePropertiesFixSolutionValidatorTask();
    }

    public override void DetectIssue(XDocument solutionDocument, string fileName)
    {
      this.IssueDetected = false;
      this.Message = null;

      // Both comparisons ignore case, and any attribute on an "item" element qualifies, whatever
      // the attribute's name.
      var appropriateAssignableProperties =
        from d in solutionDocument.Descendants()
          where d.Name.LocalName.ToLowerInvariant() == "item"
          from a in d.Attributes()
            where a.Value.ToLowerInvariant() == "ralrovo.sharkplc.ide.definitions.solutionmodel.domatassignableproperty"
            select a;
      var changesNeeded = appropriateAssignableProperties.ToArray();
      this.IssueDetected = changesNeeded != null && changesNeeded.Length > 0;
      // The message is assigned whether or not anything matched, so only IssueDetected reports the
      // outcome.
      this.Message = RALROVO.Core.Gettext.GT._("Wrong type for assignable properties detected. Fix needed");

      // Store these results for reuse
      m_ChangesNeeded = changesNeeded;
    }
    /// <summary>
    /// Attributes found by the most recent DetectIssue call; it is null until that call has run.
    /// </summary>
    XAttribute[] m_ChangesNeeded;

    /// <summary>
    /// The document argument is not read here; each cached attribute is changed in place, inside
    /// whichever document DetectIssue scanned.
    /// </summary>
    public override void FixIssue(XDocument solutionDocument, string fileName)
    {
      // Repair all instances of wrong assignable properties type.
      for (var i = 0; i < m_ChangesNeeded.Length; i++)
      {
        // Replace the values.
        m_ChangesNeeded[i].Value = "RALROVO.SharkPLC.IDE.Definitions.SolutionModel.AssignableProperty";
      }
    }
  }
}
