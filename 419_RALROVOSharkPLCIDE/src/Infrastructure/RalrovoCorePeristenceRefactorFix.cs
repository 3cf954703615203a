using RALROVO.Core.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
	/// <summary>
	/// This solution validator task detects usage of persistence types declared with the old RALROVO.Core assembly in the solution.
	/// In case of detection, fixing process will change their assembly to the RALROVO.Core.Persistence related assembly.
	/// </summary>
	public class RalrovoCorePeristenceRefactorFix : SolutionValidatorTask
	{
		private RalrovoCorePeristenceRefactorFix() : base()
		{ }

		public static RalrovoCorePeristenceRefactorFix Create()
		{
			return new RalrovoCorePeristenceRefactorFix();
		}

		private static XName m_AsmXName = XName.Get("asm");
		private static XName m_TypeXName = XName.Get("type");
		private static XName m_ValueXName = XName.Get("value");

		private static string m_VersionAttribute = ", Version=";
		private static string m_CultureAttribute = ", Culture=";
		private static string m_PublicKeyTokenAttribute = ", PublicKeyToken=";

		private static string[] m_validSubItemExtensions =
			{
				".spr", ".hmiproj"
			};

		/// <summary>
		/// Keyed by document instance, so each sub-item file holds one entry; detecting the same
		/// document twice would throw on Add. Entries are never cleared, so a second DetectIssue on
		/// this instance reports earlier findings again.
		/// </summary>
		private Dictionary<XDocument, (string fileName, IEnumerable<(XElement elem, string AssemblyName, string members, bool isVersioned)>)> m_Issues =
			new Dictionary<XDocument, (string, IEnumerable<(XElement, string, string, bool)>)>();

		/// <summary>
		/// This collection defines mapping of old and new types to perform the fix.
		/// There is an intentional limitation that all members of the old type are rename in the same way,
		/// and for that reason we can use previous type name change.
		/// 
		/// Mapping items are defined as:
		/// - old type (namespace and type name),
		/// - old assembly name
		/// - new assembly name (using Lazy to provide solution that targets different RALROVO.Core version)
		/// </summary>
		private static (string oldType, string oldAssemblyName, Lazy<string> newAssemblyName)[] m_AffectedTypes =
			{
				( oldType: "RALROVO.Core.Persistence.SerializationHelpers.PersistentHashTable", // old type with namespace, tested by StartWith
				  oldAssemblyName: "RALROVO.Core",
				  newAssemblyName: new Lazy<string>(() => typeof(RALROVO.Core.Persistence.SerializationHelpers.PersistentHashtable<object, object>).Assembly.GetName().Name)
				),
				( oldType: "RALROVO.Core.Persistence.SerializationHelpers.PersistentList",
				  oldAssemblyName: "RALROVO.Core",
				  newAssemblyName: new Lazy<string>(() => typeof(RALROVO.Core.Persistence.SerializationHelpers.PersistentList<RALROVO.Core.Persistence.Serialization.IRalrovoSerializable>).Assembly.GetName().Name)
				),
				( oldType: "RALROVO.Core.Persistence.SerializationHelpers.PersistentValueList",
				  oldAssemblyName: "RALROVO.Core",
				  newAssemblyName: new Lazy<string>(() => typeof(RALROVO.Core.Persistence.SerializationHelpers.PersistentValueList<RALROVO.Core.Persistence.Serialization.IRalrovoSerializable>).Assembly.GetName().Name)
				),
				( oldType: "RALROVO.Core.Persistence.SerializationHelpers.ValueTypeSerializableBox",
				  oldAssemblyName: "RALROVO.Core",
				  newAssemblyName: new Lazy<string>(() => typeof(RALROVO.Core.Persistence.SerializationHelpers.ValueTypeSerializableBox<RALROVO.Core.Persistence.Serialization.IRalrovoSerializable>).Assembly.GetName().Name)
				),
			};


		/// <summary>
		/// Scans the solution and every loadable sub-item; the issue flag is set only when at least
		/// one document has affected elements.
		/// </summary>
		public override void DetectIssue(XDocument solutionDocument, string fileName)
		{
			DetectDocumentIssues(solutionDocument, fileName);

			// Solution can contains sub-items, that are also necessary to process, so this loop runs detection process on them.
			foreach((XDocument subItemDocument, string subItemPath) in GetSolutionSubItems(solutionDocument, fileName))
			{
				DetectDocumentIssues(subItemDocument, subItemPath);
			}

			if (m_Issues.Count > 0)
			{
				IssueDetected = true;
				Message = Core.Gettext.GT._("Current solution needs to be updated to open in this version of IDE.\nUpdated solution will not be compatible with older IDE versions.");
			}
		}

		/// <summary>
		/// Yields only sub-items that exist on disk, have an .spr or .hmiproj extension and load as
		/// XML; entries without a value attribute are skipped. Paths are resolved against the
		/// solution file's directory.
		/// </summary>
		public static IEnumerable<(XDocument subItemDocument, string subItemPath)> GetSolutionSubItems(XDocument solutionDocument, string solutionDocumentPath)
		{
			FileInfo solutionDocumentFileInfo = new FileInfo(solutionDocumentPath);

			if (!solutionDocumentFileInfo.Directory.Exists)
				yield break;

			XElement subItemsPathsElement = solutionDocument.Descendants().FirstOrDefault(d => d.Name.LocalName.Equals("SubItemsPathsProperty", StringComparison.InvariantCultureIgnoreCase));

			if (subItemsPathsElement == null)
				yield break;

			IEnumerable<XElement> subItemElements = subItemsPathsElement.Elements().Where(el => el.Name.LocalName.Equals("item", StringComparison.InvariantCultureIgnoreCase));

			foreach (XElement subItemElement in subItemElements)
			{
				var relativeSubItemPathElement = subItemElement.Attribute(m_ValueXName);

				if (relativeSubItemPathElement == null)
					continue;

				FileInfo subItemFileInfo = new FileInfo(Path.Combine(solutionDocumentFileInfo.Directory.FullName, relativeSubItemPathElement.Value));

				if (!subItemFileInfo.Exists)
					continue;

				if (!m_validSubItemExtensions.Any(@extension => @extension.Equals(subItemFileInfo.Extension, StringComparison.InvariantCultureIgnoreCase)))
					continue;

				if (TryLoadDocument(subItemFileInfo, out XDocument document, out var exception))
				{
					yield return (document, subItemFileInfo.FullName);
				}
			}
		}

		/// <summary>
		/// An element can be added twice for one mapping, once for the old assembly and once for
		/// version details in its type; the fix handles the two entries separately.
		/// </summary>
		private void DetectDocumentIssues(XDocument xDocument, string fileName)
		{
			IEnumerable<XElement> xElements = xDocument.Descendants();

			var affectedElements = new List<(XElement elem, string AssemblyName, string members, bool isVersioned)>();

			foreach (var element in xElements)
			{
				var asmAttr = element.Attribute(m_AsmXName);
				var typeAttr = element.Attribute(m_TypeXName);

				if (asmAttr != null && typeAttr != null)
				{
					// there is no white-space check, but original IDE code put whitespaces to all these params
					// this check is strict for assembly name and non-strict for type name, because type name is wrote as type-with-namespace, with members end explicit type pass such as  ", Version="
					foreach (var mapElement in m_AffectedTypes)
					{
						// Prefix match, so the old type name followed by generic arguments or
						// assembly details still matches.
						if (typeAttr.Value.StartsWith(mapElement.oldType, StringComparison.InvariantCultureIgnoreCase))
						{
							if (asmAttr.Value.Equals(mapElement.oldAssemblyName, StringComparison.InvariantCultureIgnoreCase))
							{
								// The Lazy is evaluated here, on the first match, which loads the
								// new persistence assembly.
								affectedElements.Add((elem: element, mapElement.oldAssemblyName, mapElement.newAssemblyName.Value, isVersioned: false));
							}

							// if dependency is declared explicitly with version, culture or public key token
							if (typeAttr.Value.Contains(m_VersionAttribute) ||
								typeAttr.Value.Contains(m_CultureAttribute) ||
								typeAttr.Value.Contains(m_PublicKeyTokenAttribute))
							{
								// The assembly names stay null for this entry; FixIssue only reads
								// isVersioned and the type attribute.
								affectedElements.Add((elem: element, null, null, isVersioned: true));
							}
						}
					}
				}
			}

			if (affectedElements.Count > 0)
			{
				m_Issues.Add(xDocument, (fileName, affectedElements.AsEnumerable()));
			}
		}

		/// <summary>
		/// Edits every recorded document in memory, but writes only the sub-item files; the
		/// solution document itself is left for the caller to save.
		/// </summary>
		public override void FixIssue(XDocument solutionDocument, string fileName)
		{
			// fix document
			foreach (var issueItem in m_Issues)
			{
				foreach (var issue in issueItem.Value.Item2)
				{
					if (issue.isVersioned)
					{
						var typeAttr = issue.elem.Attribute(m_TypeXName);
						string type = typeAttr?.Value;
						if (type != null)
						{
							type = RemoveAttributeWithValue(type, m_VersionAttribute);
							type = RemoveAttributeWithValue(type, m_CultureAttribute);
							type = RemoveAttributeWithValue(type, m_PublicKeyTokenAttribute);
							typeAttr.Value = type;
						}
					}
					else
					{
						var asmAttr = issue.elem.Attribute(m_AsmXName);
						if (asmAttr != null)
						{
							asmAttr.Value = issue.members;
						}
					}
				}

				// Reference comparison: only documents other than the one passed in are saved
				// here.
				if (issueItem.Key != solutionDocument)
				{
					FileAccessLock.PerformActionSafe(new FileInfo(issueItem.Value.fileName),
						fileStream =>
						{
							// The file is rewritten in place; a shorter result would leave old
							// bytes at the end, so the stream is truncated after saving.
							fileStream.Position = 0;
							issueItem.Key.Save(fileStream);
							fileStream.Flush();
							if (fileStream.Length > fileStream.Position)
								fileStream.SetLength(fileStream.Position);
						},
						FileMode.OpenOrCreate,
						FileAccess.ReadWrite,
						FileShare.Inheritable);
				}
			}
		}

		/// <summary>
		/// Removes every occurrence of attributeName together with its value, up to the next comma
		/// or closing bracket, whichever comes first. For example "T, Version=1.0, Culture=neutral"
		/// with ", Version=" becomes "T, Culture=neutral".
		/// </summary>
		private static string RemoveAttributeWithValue(string stringValue, string attributeName)
		{
			// fail back value
			if (string.IsNullOrWhiteSpace(stringValue))
				return stringValue;

			int attIndex = -1;

			while ((attIndex = stringValue.IndexOf(attributeName)) > -1)
			{
				int commaIndex = stringValue.IndexOf(',', attIndex + 1);
				int bracketIndex = stringValue.IndexOf(']', attIndex + 1);
				// The comma is kept because it starts the next attribute; the bracket is kept so
				// generic argument lists stay balanced.
				if (commaIndex > 0 && (bracketIndex < 0 || commaIndex < bracketIndex))
				{
					// remove attribute content
					stringValue = stringValue.Remove(startIndex: attIndex, count: commaIndex - attIndex);
				}
				else if (bracketIndex > 0)
				{
					// remove attribute content
					stringValue = stringValue.Remove(startIndex: attIndex, count: bracketIndex - attIndex);
				}
				else
				{
					// remove attribute content up to the end
					stringValue = stringValue.Remove(startIndex: attIndex);
				}
			}

			return stringValue;
		}
	}
}
