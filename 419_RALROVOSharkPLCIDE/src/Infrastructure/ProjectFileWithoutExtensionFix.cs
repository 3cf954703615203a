/*
 * Finds projects listed under SubItemsPathsProperty whose path has no file extension, then renames
 * each file on disk and its reference so both end in .spr. This applies only to solutions at
 * revision 47100 or lower. DetectIssue builds a deferred query of attribute and file pairs, and
 * FixIssue walks that query, so FixIssue needs a prior DetectIssue call that found issues.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
	/// <summary>
	/// This solution validator task detects project file read from definition without file extension. Fix will add .spr file type.
	/// </summary>
	public class ProjectFileWithoutExtensionFix : SolutionValidatorTask
	{
		/// <summary>
		/// A deferred LINQ query that is evaluated again, against the current attribute values,
		/// each time it is counted or enumerated.
		/// </summary>
		private IEnumerable<(XAttribute attribute, FileInfo fileInfo)> m_FilesWihoutExtension;

		private ProjectFileWithoutExtensionFix() : base()
		{ }

		public static SolutionValidatorTask Create()
		{
			return new ProjectFileWithoutExtensionFix();
		}

		public override void DetectIssue(XDocument solutionDocument, string fileName)
		{
			IssueDetected = false;
			Message = null;

			// Check the solution revision, this task applies only to older solution revisions
			if (SolutionValidatorHelpers.GetRevision(solutionDocument) > 47_100)
				return;

			// Takes the first SubItemsPathsProperty that has children, matched by local name
			// ignoring case.
			var subItemsElement = solutionDocument.Descendants()
				.Where(d => d.Name.LocalName.ToLowerInvariant() == "subitemspathsproperty" && d.HasElements).FirstOrDefault();

			var solutionFileInfo = new FileInfo(fileName);
			var solutionDirectory = solutionFileInfo.Directory;

			if (subItemsElement != null)
			{
				var valueAttributesFromSubItems = subItemsElement.Descendants()
					.Where(d => d.Name.LocalName.ToLowerInvariant() == "item" && d.HasAttributes)
					.Attributes().Where(a => a.Name.LocalName.ToLowerInvariant() == "value");

				// Paths resolve against the solution file's folder. Extension is empty when the
				// file name has no dot, so "Pump" matches and "Pump.spr" does not.
				m_FilesWihoutExtension =
					from attribute in valueAttributesFromSubItems
					let fileInfo = new FileInfo(Path.Combine(solutionDirectory.FullName, attribute.Value))
					select (attribute, fileInfo) into tuple
					where string.IsNullOrEmpty(tuple.fileInfo.Extension)
					select tuple;
			}

			if (m_FilesWihoutExtension != null && m_FilesWihoutExtension.Count() > 0)
			{
				IssueDetected = true;
				Message = GT._("Referenced project files without extension (i.e. .spr) were found. They will be considered as .spr files and .spr file extension will be added.");
			}
		}

		public override void FixIssue(XDocument solutionDocument, string fileName)
		{
			foreach (var item in m_FilesWihoutExtension)
			{
				try
				{
					// The file is moved first, and the reference is updated only if the move
					// succeeds; a failed move is swallowed and leaves that item unchanged.
					item.fileInfo.MoveTo(item.fileInfo.FullName + ".spr");
					item.attribute.Value = item.attribute.Value + ".spr";
				}
				catch { }
			}
		}
	}
}
