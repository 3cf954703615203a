/*
 * Finds and rewrites solution files that still name the state mappings type by its obsolete type
 * and assembly names. GetSolutionSubItems yields the files listed in the solution. For .spr
 * projects, TryGetMetadataFile and GetMetadata lead to each metadata entry's DefaultStatesMapping.
 * For .hmiproj projects, GetHmiTextTemplateFiles leads to the StatesMapping under each text menu
 * entry's TextGadget. DetectIssue runs the read-only checks and stops at the first hit; FixIssue
 * walks the same paths, rewrites every match and saves only changed files.
 */
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    /// <summary>
    /// The constructor is private, so instances come only from Create. Results are reported through
    /// the inherited IssueDetected and Message members.
    /// </summary>
    public class HmiStateMappingsRefactorFix : SolutionValidatorTask
    {
        /// <summary>
        /// These element names are matched by local name, ignoring case and namespace.
        /// </summary>
        private const string DEFAULT_STATE_MAPPING_ELEMENT = "DefaultStatesMapping";
        private const string STATE_MAPPING_ELEMENT = "StatesMapping";
        /// <summary>
        /// An element counts as obsolete only when its type attribute equals this value and its asm
        /// attribute equals the next one, both compared ignoring case.
        /// </summary>
        private const string OBSOLETE_STATE_MAPPING_TYPE = "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.HmiStateMappings";
        private const string OBSOLETE_STATE_MAPPING_ASM = "RALROVO.SharkPLC.IDE.Hmi.Base";

        private HmiStateMappingsRefactorFix()
        {

        }

        public static readonly XNamespace ReferencesNamespace = @"http://dev.vendor.example/serialization/references";
        public static readonly XNamespace DefaultNamespace = @"http://dev.vendor.example/shark-ide-2";

        public static HmiStateMappingsRefactorFix Create()
        {
            return new HmiStateMappingsRefactorFix();
        }

        /// <summary>
        /// IssueDetected is reset first so an earlier result never survives this call. It becomes
        /// true, with a translated Message, only when a checked file holds an obsolete mapping.
        /// Missing files are skipped.
        /// </summary>
        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            IssueDetected = false;
            var metadataFileObsoleteDataDetected = false;

            foreach (var mainXmlFileInfo in GetSolutionSubItems(solutionDocument, fileName))
            {
                if (!mainXmlFileInfo.Exists)
                {
                    continue;
                }

                // TryGetMetadataFile can return true for a file that does not exist, hence the
                // Exists check that follows.
                if (mainXmlFileInfo.Extension == ".spr" && TryGetMetadataFile(mainXmlFileInfo, out FileInfo smtFileInfo))
                {
                    if (!smtFileInfo.Exists)
                    {
                        continue;
                    }

                    var smtDocument = XDocument.Load(smtFileInfo.FullName);

                    if (smtDocument == null)
                    {
                        continue;
                    }

                    var metadataEnum = GetMetadata(smtDocument);

                    foreach (var valueElement in metadataEnum)
                    {
                        // Only the first DefaultStatesMapping child of each entry is checked;
                        // entries without one are skipped.
                        var defaultStatesMapping = GetElementByInvariantName(valueElement, DEFAULT_STATE_MAPPING_ELEMENT);

                        if (defaultStatesMapping == null)
                        {
                            continue;
                        }

                        if (ChechStatesMappingElement(defaultStatesMapping))
                        {
                            metadataFileObsoleteDataDetected = true;
                            // This break ends only the metadata loop; the flag check below then
                            // ends the loop over solution items.
                            break;
                        }
                    }
                }

                // The extension comparison is case-sensitive, so only a lowercase .hmiproj
                // matches.
                if (mainXmlFileInfo.Extension == ".hmiproj")
                {
                    var textTempalteFilesEnum = GetHmiTextTemplateFiles(mainXmlFileInfo);

                    foreach (var textTemplateFileInfo in textTempalteFilesEnum)
                    {
                        if (!textTemplateFileInfo.Exists)
                        {
                            continue;
                        }

                        var textTemplateDocument = XDocument.Load(textTemplateFileInfo.FullName);

                        // A hit in a text template sets the detection flag and ends this template
                        // loop.
                        if (CheckTemplateDocument(textTemplateDocument))
                        {
                            metadataFileObsoleteDataDetected = true;
                            break;
                        }
                    }
                }

                if (metadataFileObsoleteDataDetected)
                {
                    break;
                }
            }

            if (metadataFileObsoleteDataDetected)
            {
                IssueDetected = true;
                Message = GT._("Solution metadata contains old definition of HmiStateMappings");
            }
        }

        /// <summary>
        /// Descendants already yields nested HmiTextMenuEntry elements at every depth, so each
        /// entry is checked without recursion. The method returns true at the first entry that
        /// matches.
        /// </summary>
        public static bool CheckTemplateDocument(XDocument textTemplateDocument)
        {
            foreach (var entryElement in textTemplateDocument.Descendants().Where(el => el.Name.LocalName.Equals("HmiTextMenuEntry", StringComparison.InvariantCultureIgnoreCase)))
            {
                if (CheckTextMenuEntry(entryElement, false))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the first StatesMapping under the first TextGadget child. With recursively set,
        /// it also descends into HmiTextMenuEntry elements under the first Children child. It
        /// returns true as soon as any level matches.
        /// </summary>
        public static bool CheckTextMenuEntry(XElement entryElement, bool recursively)
        {
            var textGadget = GetElementByInvariantName(entryElement, "TextGadget");

            if (textGadget != null)
            {
                var statesMapping = GetElementByInvariantName(textGadget, STATE_MAPPING_ELEMENT);

                if (statesMapping != null && ChechStatesMappingElement(statesMapping))
                {
                    return true;
                }
            }

            if (recursively)
            {
                var children = GetElementByInvariantName(entryElement, "Children");

                if (children != null)
                {
                    foreach (var item in children.Elements())
                    {
                        if (item.Name.LocalName.Equals("HmiTextMenuEntry", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (CheckTextMenuEntry(item, recursively))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike DetectIssue, this does not stop at the first match: every obsolete mapping is
        /// rewritten. It does not read IssueDetected, so it works without a prior DetectIssue call.
        /// </summary>
        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            foreach (var mainXmlFileInfo in GetSolutionSubItems(solutionDocument, fileName))
            {
                if (!mainXmlFileInfo.Exists)
                {
                    continue;
                }

                if (mainXmlFileInfo.Extension == ".spr" && TryGetMetadataFile(mainXmlFileInfo, out FileInfo smtFileInfo))
                {
                    if (!smtFileInfo.Exists)
                    {
                        continue;
                    }

                    var smtDocument = XDocument.Load(smtFileInfo.FullName);

                    if (smtDocument == null)
                    {
                        continue;
                    }

                    // Every entry is visited, so all obsolete mappings in the file are replaced in
                    // one pass before a single save.
                    bool fixApplied = false;

                    var metadataEnum = GetMetadata(smtDocument);

                    foreach (var valueElement in metadataEnum)
                    {
                        var defaultStatesMapping = GetElementByInvariantName(valueElement, DEFAULT_STATE_MAPPING_ELEMENT);

                        if (defaultStatesMapping == null)
                        {
                            continue;
                        }

                        if (FixStatesMappingElement(defaultStatesMapping))
                        {
                            fixApplied = true;
                        }
                    }

                    if (fixApplied)
                    {
                        // The file is opened with OpenOrCreate, which keeps the old contents, so
                        // after saving from position 0 the stream is cut at the end of the new
                        // data. For example, an old 1200-byte file saved as 1150 bytes would
                        // otherwise keep 50 stale bytes after the root element.
                        FileAccessLock.PerformActionSafe(smtFileInfo, fs =>
                        {
                            fs.Position = 0;
                            smtDocument.Save(fs);
                            fs.Flush();

                            if (fs.Length > fs.Position)
                            {
                                fs.SetLength(fs.Position);
                            }
                        }
                        , FileMode.OpenOrCreate
                        , FileAccess.ReadWrite
                        , FileShare.Inheritable);
                    }
                }

                if (mainXmlFileInfo.Extension == ".hmiproj")
                {
                    var textTempalteFilesEnum = GetHmiTextTemplateFiles(mainXmlFileInfo);

                    foreach (var textTemplateFileInfo in textTempalteFilesEnum)
                    {
                        if (!textTemplateFileInfo.Exists)
                        {
                            continue;
                        }

                        var textTemplateDocument = XDocument.Load(textTemplateFileInfo.FullName);

                        // Template files are written back the same way, and only when at least one
                        // StatesMapping changed.
                        if (FixTemplateDocument(textTemplateDocument))
                        {
                            FileAccessLock.PerformActionSafe(textTemplateFileInfo, fs =>
                            {
                                fs.Position = 0;
                                textTemplateDocument.Save(fs);
                                fs.Flush();

                                if (fs.Length > fs.Position)
                                {
                                    fs.SetLength(fs.Position);
                                }
                            }
                            , FileMode.OpenOrCreate
                            , FileAccess.ReadWrite
                            , FileShare.Inheritable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fixes every HmiTextMenuEntry at any depth without recursion, because Descendants already
        /// covers nested entries. Returns whether any element changed.
        /// </summary>
        public static bool FixTemplateDocument(XDocument textTemplateDocument)
        {
            bool fixApplied = false;

            foreach (var entryElement in textTemplateDocument.Descendants().Where(el => el.Name.LocalName.Equals("HmiTextMenuEntry", StringComparison.InvariantCultureIgnoreCase)))
            {
                if (FixTextMenuEntry(entryElement, false))
                {
                    fixApplied = true;
                }
            }

            return fixApplied;
        }

        /// <summary>
        /// Walks the same elements as CheckTextMenuEntry but keeps going after a match, so every
        /// matching level is fixed. Returns true if any of them changed.
        /// </summary>
        public static bool FixTextMenuEntry(XElement entryElement, bool recursively)
        {
            bool result = false;
            var textGadget = GetElementByInvariantName(entryElement, "TextGadget");

            if (textGadget != null)
            {
                var statesMapping = GetElementByInvariantName(textGadget, STATE_MAPPING_ELEMENT);

                if (statesMapping != null && FixStatesMappingElement(statesMapping))
                {
                    result = true;
                }
            }

            if (recursively)
            {
                var children = GetElementByInvariantName(entryElement, "Children");

                if (children != null)
                {
                    foreach (var item in children.Elements())
                    {
                        if (item.Name.LocalName.Equals("HmiTextMenuEntry", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (FixTextMenuEntry(item, recursively))
                            {
                                result = true;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Rewrites only when both attributes exist and both hold the obsolete values; if only one
        /// is obsolete, the element is left as is. The replacements are lowercase type and asm
        /// attributes with no namespace, appended after the remaining attributes. They take the
        /// current StateMappings type name and simple assembly name.
        /// </summary>
        public static bool FixStatesMappingElement(XElement statesMapping)
        {
            var typeAttr = GetAttributeByInvariantName(statesMapping, "type");
            var asmAttr = GetAttributeByInvariantName(statesMapping, "asm");

            if (typeAttr != null && asmAttr != null)
            {
                var isObsoleteType = string.Equals(typeAttr.Value, OBSOLETE_STATE_MAPPING_TYPE, StringComparison.InvariantCultureIgnoreCase);
                var isObsoleteAsm = string.Equals(asmAttr.Value, OBSOLETE_STATE_MAPPING_ASM, StringComparison.InvariantCultureIgnoreCase);

                if (isObsoleteType && isObsoleteAsm)
                {
                    // Removing before adding avoids a duplicate-attribute error when the existing
                    // names are already type and asm.
                    typeAttr.Remove();
                    asmAttr.Remove();

                    statesMapping.Add(new XAttribute("type", StateMappingsFullName.Value));
                    statesMapping.Add(new XAttribute("asm", StateMappingsAssemblyName.Value));

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Read-only counterpart of FixStatesMappingElement, using exactly the same test.
        /// </summary>
        public static bool ChechStatesMappingElement(XElement statesMapping)
        {
            var typeAttr = GetAttributeByInvariantName(statesMapping, "type");
            var asmAttr = GetAttributeByInvariantName(statesMapping, "asm");

            if (typeAttr != null && asmAttr != null)
            {
                var isObsoleteType = string.Equals(typeAttr.Value, OBSOLETE_STATE_MAPPING_TYPE, StringComparison.InvariantCultureIgnoreCase);
                var isObsoleteAsm = string.Equals(asmAttr.Value, OBSOLETE_STATE_MAPPING_ASM, StringComparison.InvariantCultureIgnoreCase);

                return isObsoleteType && isObsoleteAsm;
            }

            return false;
        }

        /// <summary>
        /// Loads the .hmiproj again on each enumeration. Yields one file for each hmi_text_template
        /// element at any depth that has a DocumentStreamPath child, resolved against the project's
        /// directory. Checking that the file exists is left to the caller.
        /// </summary>
        public static IEnumerable<FileInfo> GetHmiTextTemplateFiles(FileInfo hmiProjFile)
        {
            var templateNodes = XDocument
                .Load(hmiProjFile.FullName)
                .Descendants()
                .Where(el => string.Equals("hmi_text_template", el.Name.LocalName, StringComparison.InvariantCultureIgnoreCase));

            foreach (var templateNode in templateNodes)
            {
                var docPathAttr = GetElementByInvariantName(templateNode, "DocumentStreamPath");

                if (docPathAttr != null)
                {
                    // Path.Combine keeps a rooted DocumentStreamPath unchanged, so absolute paths
                    // ignore the project directory.
                    var filePath = Path.Combine(hmiProjFile.Directory.FullName, docPathAttr.Value);
                    var retFile = new FileInfo(filePath);

                    yield return retFile;
                }
            }
        }

        /// <summary>
        /// Searches direct children only. Returns the first whose local name matches, ignoring case
        /// and namespace, or null when none does.
        /// </summary>
        public static XElement GetElementByInvariantName(XElement parentElement, string elementName)
        {
            foreach (var el in parentElement.Elements())
            {
                if (string.Equals(el.Name.LocalName, elementName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return el;
                }
            }

            return null;
        }

        /// <summary>
        /// The attribute counterpart of GetElementByInvariantName: first match by local name
        /// ignoring case, otherwise null.
        /// </summary>
        public static XAttribute GetAttributeByInvariantName(XElement parentElement, string attributeName)
        {
            foreach (var attr in parentElement.Attributes())
            {
                if (string.Equals(attr.Name.LocalName, attributeName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return attr;
                }
            }

            return null;
        }

        /// <summary>
        /// Yields the m children of the root's first values child; a document without values yields
        /// nothing.
        /// </summary>
        public static IEnumerable<XElement> GetMetadata(XDocument metadataDocument)
        {
            var valuesRoot = GetElementByInvariantName(metadataDocument.Root, "values");

            if (valuesRoot == null)
            {
                yield break;
            }

            foreach (var element in valuesRoot.Elements())
            {
                if (string.Equals(element.Name.LocalName, "m", StringComparison.InvariantCultureIgnoreCase))
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Loads the .spr file and builds the metadata path from the text of the root's Id child
        /// plus .smt, in the same folder. For example, an Id of P1 gives P1.smt beside the .spr.
        /// True means only that a path was built, not that the file exists.
        /// </summary>
        public static bool TryGetMetadataFile(FileInfo sprFile, out FileInfo metadataFile)
        {
            metadataFile = null;
            var doc = XDocument.Load(sprFile.FullName);
            var idAttribute = GetElementByInvariantName(doc.Root, "Id");

            if (idAttribute != null)
            {
                var fileName = idAttribute.Value;
                metadataFile = new FileInfo(Path.Combine(sprFile.Directory.FullName, $"{fileName}.smt"));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Nothing is read until enumeration starts. Uses the first SubItemsPathsProperty element
        /// anywhere in the document and yields a file for each item child with a value attribute,
        /// resolved against the solution's directory. Items without a value are skipped. A missing
        /// directory or property yields nothing.
        /// </summary>
        public static IEnumerable<FileInfo> GetSolutionSubItems(XDocument solutionDocument, string solutionDocumentPath)
        {
            var file = new FileInfo(solutionDocumentPath);

            if (!file.Directory.Exists)
            {
                yield break;
            }

            var subItemsPathsProp = solutionDocument.Descendants().FirstOrDefault(d => d.Name.LocalName.Equals("SubItemsPathsProperty", StringComparison.InvariantCultureIgnoreCase));

            if (subItemsPathsProp == null)
            {
                yield break;
            }

            var itemElements = subItemsPathsProp.Elements().Where(el => el.Name.LocalName.Equals("item", StringComparison.InvariantCultureIgnoreCase));

            foreach (var itemElement in itemElements)
            {
                var valueAttr = itemElement.Attributes().FirstOrDefault(attr => attr.Name.LocalName.Equals("value", StringComparison.InvariantCultureIgnoreCase));

                if (valueAttr != null)
                {
                    var itemFile = new FileInfo(Path.Combine(file.Directory.FullName, valueAttr.Value));
                    yield return itemFile;
                }
            }
        }

        /// <summary>
        /// Computed on first use and then reused. AssemblyName.Name is the simple name without
        /// version, culture or public key, and that is what the asm attribute receives.
        /// </summary>
        public static readonly Lazy<string> StateMappingsAssemblyName = new Lazy<string>(() =>
        {
            return new AssemblyName(typeof(RALROVO.SharkPLC.IDE.Definitions.LibraryModel.StateMappings).Assembly.FullName).Name;
        });

        /// <summary>
        /// The namespace-qualified type name written into the type attribute.
        /// </summary>
        public static readonly Lazy<string> StateMappingsFullName = new Lazy<string>(() =>
        {
            return typeof(RALROVO.SharkPLC.IDE.Definitions.LibraryModel.StateMappings).FullName;
        });
    }
}
