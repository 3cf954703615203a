/*
 * Rewrites variable reference paths written in ".$[" array notation into plain bracket indexing,
 * both in the solution document and in the metadata files of the solution's .spr projects.
 * DetectIssue collects solution elements that have var and module attributes using that notation,
 * plus metadata files containing it. FixIssue edits the collected solution attributes in memory,
 * where the solution validator later saves them, and loads, fixes and rewrites each listed
 * metadata file itself. Detection must run first, because both lists are built there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
	public class VariableReferenceArrayFix : SolutionValidatorTask
	{
		private List<XElement> m_PossibleNodesWithVariableReference;
		private List<FileInfo> m_DocumentFilesToFix;

		private VariableReferenceArrayFix() { }

		public static SolutionValidatorTask Create()
		{
			return new VariableReferenceArrayFix();
		}

		public override void DetectIssue(XDocument solutionDocument, string fileName)
		{
			IssueDetected = false;
			Message = null;
			m_PossibleNodesWithVariableReference = new List<XElement>();
			m_DocumentFilesToFix = new List<FileInfo>();

			// The extension comparison is case-sensitive, so only ".spr" in lowercase is matched.
			FileInfo[] subItems = SolutionValidatorHelpers.GetSolutionSubItems(solutionDocument, fileName).Where((fileInfo) => fileInfo.Extension == ".spr").ToArray();
			foreach (FileInfo spr in subItems.SelectMany(SolutionValidatorHelpers.GetMetadataFiles))
			{
				if (TryLoadDocument(spr, out XDocument sprDocument, out Exception exception))
				{
					try
					{
						// If checking a document throws, that document is treated as having no
						// issue.
						if (HasIssueInDocument(sprDocument))
						{
							m_DocumentFilesToFix.Add(spr);
						}
					}
					catch (Exception) { }
				}
			}

			FindPossibleNodes(solutionDocument.Descendants(), ref m_PossibleNodesWithVariableReference);

			if (m_PossibleNodesWithVariableReference.Count > 0 || m_DocumentFilesToFix.Count > 0)
			{
				IssueDetected = true;
				Message = GT._("Variable reference's have to be updated.");
			}
		}

		private void FindPossibleNodes(IEnumerable<XElement> nodes, ref List<XElement> possibleNodes)
		{
			// Both var and module must be present for an element to be considered, and then either
			// var or field containing ".$[" makes it a candidate.
			XElement[] nodesWithVariableReferenceAttribute = nodes.Where(x => x.Attribute(m_VarAttrName) != null && x.Attribute(m_ModuleAttrName) != null).ToArray();
			possibleNodes.AddRange(nodesWithVariableReferenceAttribute.Where(x =>
			{
				XAttribute varAttr = x.Attribute(m_VarAttrName);
				XAttribute fieldAttr = x.Attribute(m_FieldAttrName);

				if (varAttr != null && varAttr.Value.Contains(".$["))
					return true;
				if (fieldAttr != null && fieldAttr.Value.Contains(".$["))
					return true;

				return false;
			}).ToArray());
		}

		public override void FixIssue(XDocument solutionDocument, string fileName)
		{
			for (int i = 0; i < m_PossibleNodesWithVariableReference.Count; i++)
			{
				XAttribute varAttr = m_PossibleNodesWithVariableReference[i].Attribute(m_VarAttrName);
				XAttribute fieldAttr = m_PossibleNodesWithVariableReference[i].Attribute(m_FieldAttrName);

				if (varAttr != null)
				{
					FixAttribute(varAttr);
				}
				if (fieldAttr != null)
				{
					FixAttribute(fieldAttr);
				}
			}
			foreach (var documentFileInfo in m_DocumentFilesToFix)
			{
				FixIssueInDocument(documentFileInfo);
			}
		}

		private bool HasIssueInDocument(XDocument document)
		{
			// Because && binds tighter than ||, this selects elements that have both var and
			// module, or any element that has a k attribute.
			XElement[] possibleElements = document.Descendants().Where(x => x.Attribute(m_VarAttrName) != null && x.Attribute(m_ModuleAttrName) != null || x.Attribute(m_KeyAttrName) != null).ToArray();
			return possibleElements.Where(IsNodeWrongFormat).ToArray().Length != 0;
		}

		private bool IsNodeWrongFormat(XElement node)
		{
			return (new XAttribute[] { node.Attribute(m_VarAttrName), node.Attribute(m_FieldAttrName), node.Attribute(m_KeyAttrName) }).Any(attribute =>
			{
				return attribute != null && attribute.Value.Contains(".$[");
			});
		}

		/// <summary>
		/// Any failure while loading, fixing or saving is swallowed, which leaves that file as it
		/// was or partly written.
		/// </summary>
		private void FixIssueInDocument(FileInfo documentFileInfo)
		{
			try
			{
				if (!TryLoadDocument(documentFileInfo, out XDocument document, out Exception exception))
					return;

				XElement[] possibleElements = document.Descendants().Where(IsNodeWrongFormat).ToArray();

				foreach (var element in possibleElements)
				{
					XAttribute[] attributes = new XAttribute[] { element.Attribute(m_VarAttrName), element.Attribute(m_FieldAttrName), element.Attribute(m_KeyAttrName) };
					for(int i = 0; i < attributes.Length; i++)
					{
						if(attributes[i] != null)
							FixAttribute(attributes[i]);
					}
				}

				FileAccessLock.PerformActionSafe(documentFileInfo, (fileStream) =>
				{
					// The document is written from the start, and any longer old content is then
					// cut off, because OpenOrCreate does not truncate.
					fileStream.Position = 0;
					document.Save(fileStream);
					fileStream.Flush();
					if (fileStream.Length > fileStream.Position)
						fileStream.SetLength(fileStream.Position);
				}, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Inheritable);
			}
			catch { }
		}

		/// <summary>
		/// Strips ".$" before "[", "$" after "]", and spaces inside brackets. For example,
		/// "a.$[2]$.b" becomes "a[2].b" and "x.$[ 1 ]" becomes "x[1]".
		/// </summary>
		private void FixAttribute(XAttribute attribute)
		{
			string fieldValue = attribute.Value;

			for (int i = 0; i < fieldValue.Length - 1; i++)
			{
				if (fieldValue[i] == '.' && fieldValue[i + 1] == '$' && fieldValue[i + 2] == '[')
				{
					// This removes the '.' and '$' and moves i back one, so the loop's next step
					// lands on the '[' and cleans the bracket contents.
					fieldValue = fieldValue.Remove(i > 0 ? i-- : i, 2);
				}
				if (fieldValue[i] == ']' && fieldValue[i + 1] == '$')
				{
					fieldValue = fieldValue.Remove(i + 1, 1);
				}
				if (fieldValue[i] == '[')
				{
					int tempIndex = i;
					// Spaces are removed up to the closing bracket. On ']' the index steps back
					// one, so after i is set the loop lands on ']' and can check for a following
					// '$'.
					while (++tempIndex < fieldValue.Length - 1)
					{
						if (fieldValue[tempIndex] == ']')
						{
							tempIndex--;
							break;
						}
						if (fieldValue[tempIndex] == ' ')
							fieldValue = fieldValue.Remove(tempIndex--, 1);

					}
					if (tempIndex > 0)
						i = tempIndex;
				}
			}
			attribute.Value = fieldValue;
		}

		private static string XML_NAMESPACE_SHARKIDE2 = "http://dev.jalmedor.eu/shark-ide-2";
		private static XName m_VarAttrName = XName.Get("var");
		private static XName m_ModuleAttrName = XName.Get("module");
		private static XName m_FieldAttrName = XName.Get("field");
		/// <summary>
		/// These names have no namespace, so only unqualified attributes match.
		/// </summary>
		private static XName m_KeyAttrName = XName.Get("k");
	}
}
