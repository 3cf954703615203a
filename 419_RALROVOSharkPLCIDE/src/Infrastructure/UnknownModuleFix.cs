/*
 * Removes reference items marked "unknown module" from the project files listed by the solution,
 * and rewrites each affected project file. DetectIssue reads the solution's subitems paths
 * property and loads each existing .spr project file. It records every offending item element
 * along with that project's path and loaded document. FixIssue removes those elements from the
 * stored documents and saves them, so it depends entirely on the dictionary built by the last
 * detection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
	public class UnknownModuleFix : SolutionValidatorTask
	{
		/// <summary>
		/// The key is the reference element to remove. The value is the path and document of its
		/// project, and every element from one project shares the same tuple.
		/// </summary>
		private Dictionary<XElement, Tuple<string, XDocument>> m_ElementsForFix;

		private UnknownModuleFix() { }

		public static SolutionValidatorTask Create()
		{
			return new UnknownModuleFix();
		}

		public override void DetectIssue(XDocument solutionDocument, string fileName)
		{
			IssueDetected = false;
			Message = null;
			m_ElementsForFix = new Dictionary<XElement, Tuple<string, XDocument>>();

			FileInfo solutionFileInfo = new FileInfo(fileName);
			DirectoryInfo solutionDirectory = solutionFileInfo.Directory;
			// Names are compared case-insensitively on the local name, ignoring namespace, and
			// only the first such element that has children is used.
			XElement subitems = solutionDocument.Descendants()
				.Where(d => d.Name.LocalName.ToLowerInvariant() == "subitemspathsproperty" && d.HasElements)
				.FirstOrDefault();

			FileInfo[] projectFiles = null;
			if (subitems != null)
			{
				// Each item's value that ends in .spr is resolved against the solution's
				// directory; for example "Sub\Main.spr" becomes the solution folder plus
				// Sub\Main.spr.
				projectFiles = subitems.Descendants()
					.Where(d => d.Name.LocalName.ToLowerInvariant() == "item" && d.HasAttributes)
					.Attributes()
					.Where(a => a.Name.LocalName.ToLowerInvariant() == "value" && a.Value.ToLowerInvariant().EndsWith(".spr"))
					.Select(p => new FileInfo(Path.Combine(solutionDirectory.FullName, p.Value)))
					.ToArray();
			}

			if (projectFiles == null || projectFiles.Length == 0)
				return;

			foreach (FileInfo projectFile in projectFiles)
			{
				if (projectFile.Exists)
				{
					XDocument projectDocument = null;
					using (StreamReader sr = new StreamReader(projectFile.FullName))
					{
						// A project file that does not parse as XML is skipped, and its references
						// are left unchecked.
						try
						{
							projectDocument = XDocument.Load(sr);
						}
						catch (XmlException) //maybe solution is corrupted, but we don't have tools to fix that issue.
						{
							continue;
						}
					}
					Tuple<string, XDocument> projectTofix = new Tuple<string, XDocument>(projectFile.FullName, projectDocument);

					XElement references = projectDocument.Descendants()
						.Where(d => d.Name.LocalName.ToLowerInvariant() == "references" && d.HasElements)
						.FirstOrDefault();
					if (references != null)
					{
						foreach (var unknownRefAttr in references.Descendants()
							.Where(d => d.Name.LocalName.ToLowerInvariant() == "item" && d.HasAttributes)
							.Attributes()
							.Where(a => a.Name.LocalName.ToLowerInvariant() == "module" && a.Value.ToLowerInvariant() == "unknown module"))
						{
							m_ElementsForFix.Add(unknownRefAttr.Parent, projectTofix);
						}
					}
				}
			}

			if (m_ElementsForFix.Count > 0)
			{
				IssueDetected = true;
				Message = GT._("Solution contains unknown module references. These references will be removed.");
			}
		}

		public override void FixIssue(XDocument solutionDocument, string fileName)
		{
			foreach (var referenceElement in m_ElementsForFix.Keys)
			{
				referenceElement.Remove();
			}
			// A project shows up once per removed element, so a project with three unknown
			// references is written three times with identical content.
			foreach (var projectTofix in m_ElementsForFix.Values)
			{
				FileAccessLock.PerformActionSafe(new FileInfo(projectTofix.Item1), (FileStream fs) => {
					if (fs != null)
					{
						// FileMode.Open does not truncate, so the length is cleared first to keep
						// a shorter document from leaving old bytes at the end.
						fs.SetLength(0);
						fs.Position = 0;
						using (StreamWriter sw = new StreamWriter(fs))
						{
							projectTofix.Item2.Save(sw);
						}
					}
				}, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
			}
		}
	}
}
