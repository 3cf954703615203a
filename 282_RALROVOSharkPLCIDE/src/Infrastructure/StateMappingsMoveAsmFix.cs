/*
 * Finds state-mapping elements in solution files whose asm attribute is missing or names another
 * assembly, and stamps them with the current assembly name of StateMappings<StateMapping>. The
 * files come from the solution's sub-items: each .spr project contributes its Id-named .smt
 * metadata file, and each .hmiproj contributes the files referenced by its dp_table_template and
 * hmi_text_template elements. DetectIssue and FixIssue build the same file list. DetectIssue stops
 * at the first file that CheckDocument flags. FixIssue runs FixDocument on every file and writes
 * back only the ones it changed.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
   public class StateMappingsMoveAsmFix : SolutionValidatorTask
   {
      /// <summary>
      /// Instances are created only through Create.
      /// </summary>
      private StateMappingsMoveAsmFix()
      {
      }

      /// <summary>
      /// These keys are compared case-insensitively with element local names in .hmiproj documents
      /// to find template references.
      /// </summary>
      public static readonly string SolutionItemKeysScada_DpTableTemplate = "dp_table_template";
      public static readonly string SolutionItemKeysHmiText_HmiTextTemplate = "hmi_text_template";

      public static StateMappingsMoveAsmFix Create()
      {
         return new StateMappingsMoveAsmFix();

      }

      public override void DetectIssue(XDocument solutionDocument, string fileName)
      {
         // Reset first so a repeated detection run does not keep a stale positive result.
         IssueDetected = false;
         //search for files under solution document

         IEnumerable<FileInfo> includeMetadataFiles;
         // GetSolutionSubItems is a lazy iterator; both queries below enumerate it, so the
         // solution XML is walked once per query.
         IEnumerable<FileInfo> solutionItems = GetSolutionSubItems(solutionDocument, fileName);
         // FileInfo.Extension includes the dot and is compared case-sensitively, so only items
         // ending exactly in ".spr" or ".hmiproj" are followed.
         includeMetadataFiles = from fileInfo in solutionItems
                                where fileInfo.Extension == ".spr"
                                from projFileInfo in GetMetadataFiles(fileInfo)
                                select projFileInfo;

         IEnumerable<FileInfo> hmiScadaFilesInHmiProj;
         hmiScadaFilesInHmiProj = from fileInfo in solutionItems
                                  where fileInfo.Extension == ".hmiproj"
                                  from hmiProjFileInfo in GetTemplateFiles(fileInfo, SolutionItemKeysScada_DpTableTemplate).Concat(GetTemplateFiles(fileInfo, SolutionItemKeysHmiText_HmiTextTemplate))
                                  select hmiProjFileInfo;


         // ToArray materialises the deferred queries, which is where the project files are
         // actually opened. Files that fail to load are skipped, and an exception from
         // CheckDocument is swallowed so that one bad file does not end the scan.
         foreach (FileInfo docInfo in includeMetadataFiles.Concat(hmiScadaFilesInHmiProj).ToArray())
         {
            if (TryLoadDocument(docInfo, out XDocument document, out Exception exception))
            {
               try
               {
                  if (CheckDocument(document))
                  {
                     IssueDetected = true;
                     Message = GT.@_("Solution contains files with obsolete State Mapping (asm) definitions and needs to be converted.");
                     // One flagged file is enough to report the issue, so the remaining files are
                     // not examined.
                     break;
                  }
               }
               catch
               {
               }
            }
         }
      }


      public override void FixIssue(XDocument solutionDocument, string fileName)
      {
         //search for files under solution document

         IEnumerable<FileInfo> includeMetadataFiles;
         IEnumerable<FileInfo> solutionItems = GetSolutionSubItems(solutionDocument, fileName);
         includeMetadataFiles = from fileInfo in solutionItems
                                where fileInfo.Extension == ".spr"
                                from projFileInfo in GetMetadataFiles(fileInfo)
                                select projFileInfo;

         IEnumerable<FileInfo> hmiScadaFilesInHmiProj;
         hmiScadaFilesInHmiProj = from fileInfo in solutionItems
                                    where fileInfo.Extension == ".hmiproj"
                                    from hmiProjFileInfo in GetTemplateFiles(fileInfo, SolutionItemKeysScada_DpTableTemplate).Concat(GetTemplateFiles(fileInfo, SolutionItemKeysHmiText_HmiTextTemplate))
                                    select hmiProjFileInfo;


         foreach (FileInfo docInfo in includeMetadataFiles.Concat(hmiScadaFilesInHmiProj).ToArray())
         {
            if (TryLoadDocument(docInfo, out XDocument templateDocument, out Exception exx))
            {
               try
               {
                  // FixDocument changes only the in-memory document; the file is rewritten only
                  // when at least one element was updated.
                  if (FixDocument(templateDocument))
                  {
                     // The stream is opened read/write with OpenOrCreate, so it starts with the
                     // old content still in place.
                     FileAccessLock.PerformActionSafe(docInfo, fileStream =>
                     {
                        fileStream.Position = 0;
                        templateDocument.Save(fileStream);
                        fileStream.Flush();
                        // Truncate to the end of the newly saved XML so that leftover bytes from a
                        // longer old file are dropped. For example, 1000 old bytes rewritten as
                        // 980 leaves 20 stale bytes until SetLength cuts them.
                        if (fileStream.Length > fileStream.Position)
                        {
                           fileStream.SetLength(fileStream.Position);
                        }
                     }, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Inheritable);
                  }
               }
               catch
               {
               }
            }
         }
      }

      /// <summary>
      /// Resolves each item's value attribute under the first SubItemsPathsProperty element,
      /// relative to the solution file's directory. Element and attribute names are matched
      /// case-insensitively by local name, ignoring namespaces. Items without a value attribute are
      /// skipped. The returned files are not checked for existence here.
      /// </summary>
      public static IEnumerable<FileInfo> GetSolutionSubItems(XDocument solutionDocument, string solutionDocumentPath)
      {
         FileInfo solutionFileInfo = new FileInfo(solutionDocumentPath);
         if (solutionFileInfo.Directory.Exists)
         {
            XElement subitemsElement;
            subitemsElement = solutionDocument.Descendants().FirstOrDefault(d => d.Name.LocalName.Equals("SubItemsPathsProperty", StringComparison.InvariantCultureIgnoreCase));
            if (subitemsElement == null)
            {
               yield break;
            }
            foreach (XElement element in subitemsElement.Elements().Where(el => el.Name.LocalName.Equals("item", StringComparison.InvariantCultureIgnoreCase)))
            {
               XAttribute valueAttribute = element.Attributes().FirstOrDefault(attr => attr.Name.LocalName.Equals("value", StringComparison.InvariantCultureIgnoreCase));
               if (valueAttribute != null)
               {
                  FileInfo xxFileInfo = new FileInfo(Path.Combine(solutionFileInfo.Directory.FullName, valueAttribute.Value));
                  yield return xxFileInfo;
               }
            }
         }
      }

      /// <summary>
      /// Computed once, on first use. AssemblyName.Name keeps only the simple name of the assembly,
      /// without version, culture or key token, so the asm stamp does not vary with those.
      /// </summary>
      public static readonly Lazy<string> StateMappingsAssemblyName =
            new Lazy<string>(() => new AssemblyName(typeof(StateMappings<StateMapping>).Assembly.FullName).Name);

      /// <summary>
      /// Matches every descendant whose local name equals itemKey, at any depth. Each match yields
      /// the file named by its DocumentStreamPath child, resolved relative to the .hmiproj
      /// directory. A missing or unloadable project yields nothing.
      /// </summary>
      public static IEnumerable<FileInfo> GetTemplateFiles(FileInfo hmiProjFileInfo, string itemKey)
      {
         if (hmiProjFileInfo.Exists)
         {
            if (SolutionValidatorTask.TryLoadDocument(hmiProjFileInfo, out XDocument hmiProjDocument, out Exception exception))
            {
               var scadaTableElements = hmiProjDocument.Descendants().Where(el => String.Equals(itemKey, el.Name.LocalName, StringComparison.InvariantCultureIgnoreCase));
               foreach (XElement scadaTableElement in scadaTableElements)
               {
                  var streamPathElement = GetElementByInvariantName(scadaTableElement, "DocumentStreamPath");
                  if (streamPathElement != null)
                  {
                     FileInfo scadaTableFileInfo = new FileInfo(Path.Combine(hmiProjFileInfo.Directory.FullName, streamPathElement.Value));
                     yield return scadaTableFileInfo;
                  }
               }
            }
         }
      }

      private static string XML_NAMESPACE_SHARKIDE2 = "http://dev.jalmedor.eu/shark-ide-2";

      /// <summary>
      /// Yields at most one file: the metadata file beside the project, named after its Id. For
      /// example, an Id of "A1" gives "A1.smt". Nothing is yielded if the project is missing or
      /// cannot be loaded, if it has no root project element in the expected namespace, if the Id
      /// is blank, or if the .smt file does not exist.
      /// </summary>
      public static IEnumerable<FileInfo> GetMetadataFiles(FileInfo projFileInfo)
      {
         if (!projFileInfo.Exists)
         {
            yield break;
         }

         if (!TryLoadDocument(projFileInfo, out XDocument document, out Exception exception))
         {
            yield break;
         }
         // Unlike the case-insensitive helpers, this lookup and the Id lookup require the exact
         // name in the fixed XML namespace.
         XElement projElement = document.Element(XName.Get("project", XML_NAMESPACE_SHARKIDE2));
         if (projElement != null)
         {

            string id = projElement.Element(XName.Get("Id", XML_NAMESPACE_SHARKIDE2))?.Value;
            if (!string.IsNullOrWhiteSpace(id))
            {
               FileInfo metadataFileInfo = new FileInfo(Path.Combine(projFileInfo.Directory.FullName, id + ".smt"));
               if (metadataFileInfo.Exists)
               {
                  yield return metadataFileInfo;
               }
            }
         }
      }

      /// <summary>
      /// Returns the first child whose local name matches case-insensitively, ignoring namespace,
      /// or null if none does. GetAttributeByInvariantName does the same for attributes.
      /// </summary>
      public static XElement GetElementByInvariantName(XElement parentElement, string elementName)
      {
         foreach (var element in parentElement.Elements())
         {
            if (String.Equals(element.Name.LocalName, elementName, StringComparison.InvariantCultureIgnoreCase))
            {
               return element;
            }
         }
         return null;
      }

      public static XAttribute GetAttributeByInvariantName(XElement parentElement, string attributeName)
      {
         foreach (var attribute in parentElement.Attributes())
         {
            if (String.Equals(attribute.Name.LocalName, attributeName, StringComparison.InvariantCultureIgnoreCase))
            {
               return attribute;
            }
         }
         return null;
      }

      /// <summary>
      /// An element is flagged when its local name is one of four state-mapping names and its type
      /// attribute is absent or exactly the StateMappings full type name. Its asm attribute must
      /// also be absent or differ from StateMappingsAssemblyName. Any stops at the first such
      /// element.
      /// </summary>
      public static bool CheckDocument(XDocument document)
      {
         return document.Descendants().Where(element => (

                            element.Name.LocalName.Equals("StateMappings", StringComparison.InvariantCultureIgnoreCase) ||
                            element.Name.LocalName.Equals("TpgStateMappings", StringComparison.InvariantCultureIgnoreCase) ||
                            element.Name.LocalName.Equals("StatesMapping", StringComparison.InvariantCultureIgnoreCase) ||
                            element.Name.LocalName.Equals("DefaultStatesMapping", StringComparison.InvariantCultureIgnoreCase)) &&
                            (GetAttributeByInvariantName(element, "type") == null ||
                            GetAttributeByInvariantName(element, "type").Value == "RALROVO.SharkPLC.IDE.Definitions.LibraryModel.StateMappings") &&
                        ((GetAttributeByInvariantName(element, "asm") == null || GetAttributeByInvariantName(element, "asm").Value != StateMappingsAssemblyName.Value)
                        )).Any();
      }
      public static bool FixDocument(XDocument document)
      {
         bool retval = false;
         // Uses the same predicate as CheckDocument. ToArray snapshots the matches before
         // attributes are changed, so the tree is not modified while its lazy query is still
         // running.
         foreach (var element in document.Descendants().Where(element => (

                            element.Name.LocalName.Equals("StateMappings", StringComparison.InvariantCultureIgnoreCase) ||
                            element.Name.LocalName.Equals("TpgStateMappings", StringComparison.InvariantCultureIgnoreCase) ||
                            element.Name.LocalName.Equals("StatesMapping", StringComparison.InvariantCultureIgnoreCase) ||
                            element.Name.LocalName.Equals("DefaultStatesMapping", StringComparison.InvariantCultureIgnoreCase)) &&
                            (GetAttributeByInvariantName(element, "type") == null ||
                            GetAttributeByInvariantName(element, "type").Value == "RALROVO.SharkPLC.IDE.Definitions.LibraryModel.StateMappings") &&
                        ((GetAttributeByInvariantName(element, "asm") == null || GetAttributeByInvariantName(element, "asm").Value != StateMappingsAssemblyName.Value)
                        )).ToArray())
         {
            // SetAttributeValue adds the unqualified asm attribute or replaces its value. The
            // method returns true once any element has been stamped.
            element.SetAttributeValue("asm", StateMappingsAssemblyName.Value);
            retval = true;
         }

         return retval;
      }
   }
}
