/*
 * Base class for solution validators. Subclasses implement DetectIssue and FixIssue against a
 * loaded solution XML document; IssueDetected and Message have protected setters, so only
 * subclasses set them. The static and protected helpers provide case-insensitive lookup, traversal
 * of deploy items and nested configurations, and deletion of a subtree without breaking the
 * def/ref attributes that tie elements to shared definitions elsewhere. TryLoadDocument is the
 * common way to read a document file and is also used by SolutionValidatorHelpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
	using RALROVO.Core.Utility;

	public abstract class SolutionValidatorTask
	{
		/// <summary>
		/// ReferencesNamespace is a const, so these initializers see its value even though it is
		/// declared below them. An element carrying def declares a shared definition, and an
		/// element carrying ref with the same key refers to it.
		/// </summary>
		private static readonly XName DefReferenceAttributeName = XNamespace.Get(ReferencesNamespace) + "def";
		private static readonly XName RefReferenceAttributeName = XNamespace.Get(ReferencesNamespace) + "ref";
		
		private const string ReferencesNamespace = @"http://dev.jalmedor.eu/serialization/references";

		public abstract void DetectIssue(XDocument solutionDocument, string fileName);

		public abstract void FixIssue(XDocument solutionDocument, string fileName);

		public bool IssueDetected { get; protected set; }

		public string Message { get; protected set; }

		/// <summary>
		/// These Find helpers look only at direct children or attributes and compare local names,
		/// ignoring namespace and, by default, case.
		/// </summary>
		public static XElement FindElement(XElement root, string name, StringComparison comparison = StringComparison.InvariantCultureIgnoreCase) {
			return root.Elements().FirstOrDefault(d => d.Name.LocalName.Equals(name, comparison));
		}
		
		public static IEnumerable<XElement> FindElements(XElement root, string name, StringComparison comparison = StringComparison.InvariantCultureIgnoreCase) {
			return FindElements(root.Elements(), name, comparison);
		}
		
		public static IEnumerable<XElement> FindElements(IEnumerable<XElement> elements, string name, StringComparison comparison = StringComparison.InvariantCultureIgnoreCase) {
			return elements.Where(d => d.Name.LocalName.Equals(name, comparison));
		}
		
		public static XAttribute FindAttribute(XElement root, string name, StringComparison comparison = StringComparison.InvariantCultureIgnoreCase) {
			return root.Attributes().FirstOrDefault(d => d.Name.LocalName.Equals(name, comparison));
		}
		
		/// <summary>
		/// Walks root/items/deploy/items through direct children only and returns the children of
		/// the last element. If any level is missing, the result is empty.
		/// </summary>
		public static IEnumerable<XElement> GetDeployItems(XDocument solutionDocument) {
			XElement solution = FindElement(solutionDocument.Root, "items");
			if (solution != null) {
				XElement controller = FindElement(solution, "deploy");
				if (controller != null) {
					XElement deploy = FindElement(controller, "items");
					if (deploy != null) {
						return deploy.Elements();
					}
				}
			}
			return Enumerable.Empty<XElement>();
		}
		
		/// <summary>
		/// Yields each configuration among the given items, followed right away by every
		/// configuration nested under its items child, in depth-first pre-order. If A contains B, B
		/// contains C, and D follows A, the order is A, B, C, D. Non-configuration items are
		/// skipped along with everything below them.
		/// </summary>
		public IEnumerable<XElement> FindConfigurations(IEnumerable<XElement> deployItems) {
			foreach (var item in deployItems)
				if (item.Name.LocalName.Equals("configuration", StringComparison.InvariantCultureIgnoreCase)) {
					yield return item;
					foreach (var subitem in this.FindSubconfigurations(item))
						yield return subitem;
				}
		}
		
		/// <summary>
		/// Recursive step of FindConfigurations; it descends only through the items child of each
		/// configuration.
		/// </summary>
		public IEnumerable<XElement> FindSubconfigurations(XElement configuration) {
			XElement items = FindElement(configuration, "items");
			if (items != null) {
				foreach (var item in items.Elements())
					if (item.Name.LocalName.Equals("configuration", StringComparison.InvariantCultureIgnoreCase)) {
						yield return item;
						foreach (var subitem in this.FindSubconfigurations(item))
							yield return subitem;
					}
			}
		}
		
		/// <summary>
		/// Removes the given element's subtree from the document and restores references.
		/// <paramref name="flattenTree"/> this will restore references by flattening removed
		/// subtree into referenced places.
		/// </summary>
		/// <param name="toRemove"></param>
		/// <param name="document"></param>
		/// <param name="flattenTree"></param>
		protected static void RemoveAndRestoreTree(XElement toRemove, XDocument document, bool flattenTree = false)
		{
			// collect referenced nodes in removed subtree
			var referenceLookup = new Dictionary<string, XElement>();
			// Collects every def in the removed subtree, including its root. Dictionary.Add throws
			// ArgumentException if two elements there share a def key.
			foreach (var node in toRemove.DescendantsAndSelf())
			{
				if (TryGetDef(node, out var refKey))
				{
					referenceLookup.Add(refKey, node);
				}
			}

			// restore references
			if (referenceLookup.Count > 0)
			{
				// RestoreReferences stops at toRemove itself, so only references outside the
				// removed subtree are replaced.
				RestoreReferences(document.Root, toRemove, referenceLookup, flattenTree);
			}

			// remove subtree
			toRemove.Remove();
		}

		/// <summary>
		/// Depth-first walk in document order. An element whose ref key is among the declarations
		/// is replaced by a deep copy of the declaring element, and its children are not visited.
		/// Without flattening, the key is then dropped: only the first reference gets the copy,
		/// which keeps its def and becomes the new definition, while later references stay refs to
		/// it. With flattening, every match gets its own copy with def removed. Example: if def="7"
		/// is removed and ref="7" appears twice, unflattened gives one def="7" copy plus a ref;
		/// flattened gives two def-less copies.
		/// </summary>
		protected static void RestoreReferences(XElement current, XElement removeRoot, Dictionary<string, XElement> declarations, bool flattenTree)
		{
			if (ReferenceEquals(current, removeRoot)) {
				return;
			}

			if (declarations.Count == 0) {
				return;
			}

			if (TryGetRef(current, out var refKey))
			{
				if (declarations.TryGetValue(refKey, out var node)) {
					var clone = new XElement(node);
					current.ReplaceWith(clone);

					if (!flattenTree) {
						declarations.Remove(refKey);
					} else {
						var defAttr = clone.Attribute(DefReferenceAttributeName);
						defAttr?.Remove();
					}
				}
			} else {
				// ToArray takes a snapshot of the children, because a recursive call may replace
				// one of them during the loop.
				foreach (var el in current.Elements().ToArray()) {
					RestoreReferences(el, removeRoot, declarations, flattenTree);
				}
			}
		}

		/// <summary>
		/// Reads the def attribute in the references namespace; an element without it returns false
		/// with a null key.
		/// </summary>
		protected static bool TryGetDef(XElement el, out String def)
		{
			var attr = el.Attribute(DefReferenceAttributeName);
			if (attr?.Value != null) {
				def = attr.Value;
				return true;
			}
			def = null;
			return false;
		}

		/// <summary>
		/// Same as TryGetDef, but for the ref attribute.
		/// </summary>
		protected static bool TryGetRef(XElement el, out String refe)
		{
			var attr = el.Attribute(RefReferenceAttributeName);
			if (attr?.Value != null) {
				refe = attr.Value;
				return true;
			}
			refe = null;
			return false;
		}

		/// <summary>
		/// Returns a detached copy of toFlatten in which each ref to a definition found anywhere in
		/// scope is replaced by a def-less copy of that definition. toFlatten itself is left
		/// untouched, and passing null as removeRoot means no subtree is skipped.
		/// </summary>
		protected static XElement RecreateFlattened(XElement toFlatten, XElement scope)
		{
			// collect referenced nodes in scope
			var referenceLookup = new Dictionary<string, XElement>();
			foreach (var node in scope.DescendantsAndSelf())
			{
				if (TryGetDef(node, out var defKey))
				{
					referenceLookup.Add(defKey, node);
				}
			}
			
			// restore references in toFlatten
			var clone = new XElement(toFlatten);
			RestoreReferences(clone, null, referenceLookup, true);
			return clone;
		}

		/// <summary>
		/// Reads the file through FileAccessLock.PerformActionSafe, asking for read access with
		/// FileShare.None, and returns true only when an XDocument was parsed. Any exception,
		/// including an XML parse error, is caught and returned in exception with document set to
		/// null. A null stream passed to the callback also gives false, with exception left null.
		/// </summary>
		public static bool TryLoadDocument(FileInfo documentFile, out XDocument document, out Exception exception)
		{
			exception = null;
			XDocument localDocument = null;

			try
			{
                FileAccessLock.PerformActionSafe(
                    documentFile,
                    (documentStream) =>
                    {
                        if (documentStream == null)
                            return;

                        localDocument = XDocument.Load(documentStream);
                    },
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.None);
            }
			catch (Exception ex)
			{
				exception = ex;
				localDocument = null;
			}

			document = localDocument;
			return (document != null);
		}
	}
}
