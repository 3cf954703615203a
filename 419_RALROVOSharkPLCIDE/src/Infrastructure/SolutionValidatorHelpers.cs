/*
 * Static helpers that read solution and project XML files and find the files they refer to. Most
 * lookups match element and attribute names by local name, ignoring case and namespace. Every
 * relative path is resolved against the folder of the document that holds it. The file-returning
 * methods are lazy iterators: their existence checks and any SolutionValidatorTask.TryLoadDocument
 * call run only when the result is enumerated. A missing file or a document that cannot be loaded
 * ends the sequence early.
 */
#region -- Using --

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions;

#endregion

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
	public static class SolutionValidatorHelpers
	{
		#region Static Methods 

		/// <summary>
		/// Finds the first element anywhere in the document whose lowercased local name is
		/// ideversionproperty, then parses its revision attribute, matched the same way. For
		/// &lt;IDEVersionProperty Revision="12"/&gt; it returns 12; a missing element, a missing
		/// attribute or a non-integer value each give 0.
		/// </summary>
		public static int GetRevision(XDocument solutionDocument)
		{
			const string versionElementName = @"ideversionproperty"; //same in lower case

			var versionNode = solutionDocument.Descendants().FirstOrDefault(d => d.Name.LocalName.ToLowerInvariant() == versionElementName);
			if (versionNode != null) {
				const string versionAttributeName = @"revision"; //same in lower case

				var version = versionNode.Attributes().FirstOrDefault(a => a.Name.LocalName.ToLowerInvariant() == versionAttributeName);
				if (version != null)
					if (int.TryParse(version.Value, out var versionNumber))
						return versionNumber;
			}
			return 0;
		}

        /// <summary>
        /// Yields at most one file. The project's Id child, read under the shark-ide-2 namespace,
        /// names a metadata file Id + ".smt" in the project's own folder, and that file is returned
        /// only if it exists; an Id of "Main" looks for Main.smt beside the project file.
        /// </summary>
        public static IEnumerable<FileInfo> GetMetadataFiles(FileInfo projFileInfo)
        {
            if ( projFileInfo.Exists == false )
                yield break;

            // A project that fails to load just ends the sequence, and the load error is
            // discarded.
            if ( !SolutionValidatorTask.TryLoadDocument(projFileInfo, out var loadedDocument, out var unused) )
                yield break;

            // looks for the Id property in the project element
            var prjElement = loadedDocument.Element(XName.Get(@"project", @"http://dev.jalmedor.eu/shark-ide-2"));
            if ( prjElement != null )
            {
                var id = prjElement.Element(XName.Get(@"Id", @"http://dev.jalmedor.eu/shark-ide-2"))?.Value;
                if ( string.IsNullOrWhiteSpace(id) == false ) {

                    // now verifies that the metadata file actually exists
                    var metadataFile = new FileInfo(Path.Combine(projFileInfo.Directory.FullName, id + @".smt"));
                    if ( metadataFile.Exists ) {

                        // return "proj.smt"
                        yield return metadataFile;
                    }
                }
            }
        }

        /// <summary>
        /// This method returns, for a document with the items paths, a collection of descriptors with the files given by the paths.
        /// </summary>
        /// <param name="solutionDocument"></param>
        /// <param name="solutionDocumentPath">The document's full path</param>
        /// <returns></returns>
        public static IEnumerable<FileInfo> GetSolutionSubItems(XDocument solutionDocument, string solutionDocumentPath) {

            // creates the document file info
            var dir = new FileInfo(solutionDocumentPath);
            // Nothing is yielded when the solution's folder is missing; this check runs on first
            // enumeration, not at the call.
            if ( !dir.Directory.Exists ) yield break;

            // finds the items paths element
            var subItemsElement = solutionDocument.Descendants().FirstOrDefault(d => d.Name.LocalName.Equals(@"SubItemsPathsProperty", System.StringComparison.InvariantCultureIgnoreCase));
            if ( subItemsElement == null )
                yield break;

            // adds the paths of all files
            var paths = subItemsElement.Elements().Where(el => el.Name.LocalName.Equals(@"item", System.StringComparison.InvariantCultureIgnoreCase));

            // for all the found paths
            foreach (var path in paths)
            {

                // gets the relative portion of the path
                var rawpath = path.Attributes().FirstOrDefault(attr => attr.Name.LocalName.Equals(@"value", System.StringComparison.InvariantCultureIgnoreCase));
                // Items without a value attribute are skipped, and the resulting paths are not
                // checked for existence. Path.Combine returns an already absolute value unchanged,
                // while "sub/a.proj" becomes sub/a.proj under the solution folder.
                if ( rawpath != null )
                {

                    // rebuilds the absolute path
                    var path1 = new FileInfo(Path.Combine(dir.Directory.FullName, rawpath.Value));
					yield return path1;
                }
            }
        }

        /// <summary>
        /// This method returns the existing history ID map files of the controllers listed in the given document.
        /// </summary>
        /// <param name="solutionDocument"></param>
        /// <param name="solutionDocumentPath"></param>
        /// <returns></returns>
        public static IEnumerable<FileInfo> GetHistoryIdMapFiles(XDocument solutionDocument, string solutionDocumentPath)
		{
			var root = new FileInfo(solutionDocumentPath).Directory;

			// searches for the deploy items element
			if (!root.Exists) yield break;
			
			// Each step searches all descendants, not only direct children, and takes the first
			// match at any depth: first an items element, then a deploy element inside it, then an
			// items element inside that.
			var updatedEl = solutionDocument.Descendants().FirstOrDefault(d => d.Name.LocalName.Equals("items", System.StringComparison.InvariantCultureIgnoreCase));
			updatedEl = updatedEl?.Descendants().FirstOrDefault(d => d.Name.LocalName.Equals("deploy", System.StringComparison.InvariantCultureIgnoreCase));
			updatedEl = updatedEl?.Descendants().FirstOrDefault(d => d.Name.LocalName.Equals("items", System.StringComparison.InvariantCultureIgnoreCase));
			if (updatedEl == null) yield break;

			var controllerElements = updatedEl.Descendants().Where(element => element.Name.LocalName.Equals("controller", System.StringComparison.InvariantCultureIgnoreCase));
			// Each controller element at any depth under that items element contributes the value
			// of its first child named like ItemProperties.IdProperty.Name, ignoring case.
			// Controllers without that child are dropped.
			var controllerIds = controllerElements.Select(node => GetElementByInvariantName(node, ItemProperties.IdProperty.Name)?.Value).Where(fileName => fileName != null);

			// matches the controller id to file name
			foreach (var controllerFileId in controllerIds)
			{
				// ChangeExtension adds or replaces the extension, so both "plc1" and "plc1.x" map
				// to plc1.histidmap in the solution folder.
				var hisidFilename = Path.ChangeExtension(controllerFileId, @"histidmap");

				var hisidFile = new FileInfo(Path.Combine(root.FullName, hisidFilename));

				// Only map files that exist are yielded.
				if (!hisidFile.Exists)
					continue;

				yield return hisidFile;
			}
		}

		/// <summary>
		/// For every element anywhere in the project whose local name equals itemTemplateKey
		/// (ignoring case), yields the file named by its DocumentStreamPath child, resolved against
		/// the project folder. Templates without that child are skipped, and the files are not
		/// checked for existence.
		/// </summary>
		public static IEnumerable<FileInfo> GetTemplateFiles(FileInfo hmiProjFileInfo, string itemTemplateKey)
		{
			if (!hmiProjFileInfo.Exists)
				yield break;

			if (!SolutionValidatorTask.TryLoadDocument(hmiProjFileInfo, out var project, out var fileOpenError))
				yield break;

			var itemTemplateElements = project.Descendants().Where(el => string.Equals(itemTemplateKey, el.Name.LocalName, System.StringComparison.InvariantCultureIgnoreCase));

			foreach (var itemTemplateElement in itemTemplateElements)
			{
				var documentStreamPathEl = GetElementByInvariantName(itemTemplateElement, @"DocumentStreamPath");

				if (documentStreamPathEl != null)
				{
					var documentStreamPathFi = new FileInfo(Path.Combine(hmiProjFileInfo.Directory.FullName, documentStreamPathEl.Value));
					yield return documentStreamPathFi;
				}
			}
		}

		/// <summary>
		/// Returns the first direct child whose local name matches, ignoring case and namespace, or
		/// null if none does; grandchildren are not searched.
		/// </summary>
		public static XElement GetElementByInvariantName(XElement parentElement, string elementName)
		{
			foreach (var parentElementElement in parentElement.Elements())
			{
				if (string.Equals(parentElementElement.Name.LocalName, elementName, System.StringComparison.InvariantCultureIgnoreCase))
				{
					return parentElementElement;
				}
			}

			return null;
		}

		/// <summary>
		/// Attribute counterpart of GetElementByInvariantName: returns the first attribute whose
		/// local name matches, ignoring case, or null.
		/// </summary>
		public static XAttribute GetAttributeByInvariantName(XElement parentElement, string attributeName)
		{
			foreach (var parentElementElement in parentElement.Attributes())
			{
				if (string.Equals(parentElementElement.Name.LocalName, attributeName, System.StringComparison.InvariantCultureIgnoreCase))
				{
					return parentElementElement;
				}
			}

			return null;
		}

		/// <summary>
		/// Moves only this element's own name into newNamespace, and only when its namespace equals
		/// oldNamespace ignoring case. Attributes and child elements keep their names, so moving a
		/// whole subtree needs one call per element.
		/// </summary>
		public static void FixXElementNameNamespace(XElement xElement, string oldNamespace, string newNamespace)
		{
			if (string.Equals(xElement.Name.NamespaceName, oldNamespace, System.StringComparison.InvariantCultureIgnoreCase))
			{
				xElement.Name = XName.Get(xElement.Name.LocalName, newNamespace);
			}
		}

		#endregion
	}
}
