/*
 * Finds XML elements whose type and asm attributes name the type
 * RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.HmiStateMappings in assembly
 * RALROVO.SharkPLC.IDE.Hmi.Base, across the items of a solution, and rewrites them to the full
 * name and assembly of Definitions.LibraryModel.StateMappings. GetSolutionSubItems turns the
 * SubItemsPathsProperty list into files beside the solution. For .spr items, TryGetMetadataFile
 * and GetMetadata lead to the DefaultStatesMapping elements of the matching .smt file. For
 * .hmiproj items, GetHmiTextTemplateFiles leads to each text template and its menu entries.
 * DetectIssue only reports, stopping at the first match, while FixIssue edits every match in
 * memory and writes back only the files it changed.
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
    /// Instances come only from Create because the constructor is private; results go to the
    /// inherited IssueDetected and Message members.
    /// </summary>
    public class HmiStateMappingsRefactorFix : SolutionValidatorTask
    {
        public static readonly XNamespace ReferencesNamespace = "http://dev.jalmedor.eu/serialization/references";

        public static readonly XNamespace DefaultNamespace = "http://dev.jalmedor.eu/shark-ide-2";

        public static readonly Lazy<string> StateMappingsAssemblyName = new Lazy<string>(() =>
        {
            var assemblyName = new AssemblyName(typeof(Definitions.LibraryModel.StateMappings).Assembly.FullName);
            return assemblyName.Name;
        });

        /// <summary>
        /// This is the namespace-qualified type name of StateMappings, resolved once and written by
        /// FixStatesMappingElement as the new type value.
        /// </summary>
        public static readonly Lazy<string> StateMappingsFullName = new Lazy<string>(() =>
        {
            return typeof(Definitions.LibraryModel.StateMappings).FullName;
        });

        #region Constructors
        private HmiStateMappingsRefactorFix()
            : base()
        { }

        #endregion

        #region Factory Methods
        public static HmiStateMappingsRefactorFix Create()
        {
            return new HmiStateMappingsRefactorFix();
        }
        #endregion

        /// <summary>
        /// Items, metadata files and templates that are missing or fail to load are skipped without
        /// error; Message is set only when a match is found.
        /// </summary>
        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            IssueDetected = false;
            // A match in either .spr metadata or .hmiproj templates sets this flag, and it lets
            // the code break out of all loops at once.
            var foundInMetadata = false;

            foreach (var solutionSubItem in GetSolutionSubItems(solutionDocument, fileName))
            {
                if (!solutionSubItem.Exists)
                    continue;

                if (solutionSubItem.Extension == ".spr")
                {
                    // check metadata
                    if (TryGetMetadataFile(solutionSubItem, out var metadataFile))
                    {
                        if (!metadataFile.Exists)
                            continue;

                        if (!TryLoadDocument(metadataFile, out var metadataDocument, out _))
                        {
                            continue;
                        }

                        // Only the DefaultStatesMapping directly under each m element is checked.
                        // The break leaves this file, and the test at the end of the item loop
                        // then leaves the solution.
                        foreach (var metadata in GetMetadata(metadataDocument))
                        {
                            var defaultStatesMapping = GetElementByInvariantName(metadata, "DefaultStatesMapping");

                            if (defaultStatesMapping is not null)
                            {
                                if (ChechStatesMappingElement(defaultStatesMapping))
                                {
                                    foundInMetadata = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (solutionSubItem.Extension == ".hmiproj")
                {
                    // check templates
                    foreach (var textTemplateFile in GetHmiTextTemplateFiles(solutionSubItem))
                    {
                        if (!textTemplateFile.Exists)
                            continue;

                        if (!TryLoadDocument(textTemplateFile, out var textTemplateDocument, out _))
                            continue;

                        if (CheckTemplateDocument(textTemplateDocument))
                        {
                            foundInMetadata = true;
                            break;
                        }
                    }
                }

                if (foundInMetadata)
                    break;
            }

            if (foundInMetadata)
            {
                IssueDetected = true;
                Message = GT._("Solution metadata contains old definition of HmiStateMappings");
            }
        }

        /// <summary>
        /// Descendants already reaches HmiTextMenuEntry elements at any depth, so each entry is
        /// checked without recursion; recursing as well would only check nested entries again.
        /// Returns true at the first match, and false for a document with no entries.
        /// </summary>
        public static bool CheckTemplateDocument(XDocument textTemplateDocument)
        {
            var textMenuEntires = textTemplateDocument
                .Descendants()
                .Where(el => el.Name.LocalName.Equals("HmiTextMenuEntry", StringComparison.InvariantCultureIgnoreCase));

            foreach (var textMenuEntry in textMenuEntires)
            {
                if (CheckTextMenuEntry(textMenuEntry, recursively: false))
                {
                    return true;
                    // check only direct children, no need to check recursively

                }
            }

            return false;
        }

        /// <summary>
        /// Tests the StatesMapping that is a direct child of the entry's direct TextGadget child.
        /// With recursively set, it also descends depth-first through Children into nested
        /// HmiTextMenuEntry elements, ignores other kinds of children, and stops at the first
        /// match.
        /// </summary>
        public static bool CheckTextMenuEntry(XElement entryElement, bool recursively)
        {
            var textGadget = GetElementByInvariantName(entryElement, "TextGadget");

            if (textGadget is not null)
            {
                var statesMapping = GetElementByInvariantName(textGadget, "StatesMapping");

                if (statesMapping is not null)
                {
                    if (ChechStatesMappingElement(statesMapping))
                    {
                        return true;
                    }
                }
            }

            if (recursively)
            {
                var elementChildren = GetElementByInvariantName(entryElement, "Children");

                if (elementChildren is not null)
                {
                    foreach (var child in elementChildren.Elements())
                    {
                        if (child.Name.LocalName.Equals("HmiTextMenuEntry", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // recursively check sub menu elements
                            if (CheckTextMenuEntry(child, recursively))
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
        /// Unlike DetectIssue, this does not stop at the first match: every matching element in
        /// every reachable metadata and template file is rewritten. Each file is saved at most
        /// once, after all its elements have been processed.
        /// </summary>
        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            foreach (var solutionSubItem in GetSolutionSubItems(solutionDocument, fileName))
            {
                if (!solutionSubItem.Exists)
                    continue;

                if (solutionSubItem.Extension == ".spr")
                {
                    // fix metadata
                    if (TryGetMetadataFile(solutionSubItem, out var metadataFile))
                    {
                        if (!metadataFile.Exists)
                            continue;

                        if (!TryLoadDocument(metadataFile, out var metadataDocument, out _))
                        {
                            continue;
                        }

                        // Changes are collected over all m elements, so the file is written once,
                        // or not at all when nothing matched.
                        var updated = false;

                        foreach (var metadata in GetMetadata(metadataDocument))
                        {
                            var defaultStatesMapping = GetElementByInvariantName(metadata, "DefaultStatesMapping");

                            if (defaultStatesMapping is not null)
                            {
                                if (FixStatesMappingElement(defaultStatesMapping))
                                {
                                    updated = true;
                                }
                            }
                        }

                        if (updated)
                        {
                            // The file is overwritten in place: the stream is rewound, then the
                            // document is saved and flushed, then the file is cut to the written
                            // length so no bytes of longer old content remain. For example, a
                            // 1200-byte file rewritten as 1150 bytes is truncated to 1150; if the
                            // new content is longer, the file simply grows.
                            FileAccessLock.PerformActionSafe(metadataFile, fs =>
                            {
                                fs.Position = 0;
                                metadataDocument.Save(fs);
                                fs.Flush();
                                if ( fs.Length > fs.Position )
                                {
                                    fs.SetLength(fs.Position);
                                }

                            }, mode: FileMode.OpenOrCreate, access: FileAccess.ReadWrite, FileShare.Inheritable);
                        }
                    }
                }

                if (solutionSubItem.Extension == ".hmiproj")
                {
                    // fix templates
                    foreach (var textTemplateFile in GetHmiTextTemplateFiles(solutionSubItem))
                    {
                        if (!textTemplateFile.Exists)
                            continue;

                        if (!TryLoadDocument(textTemplateFile, out var textTemplateDocument, out _))
                            continue;

                        if (FixTemplateDocument(textTemplateDocument))
                        {
                            // This is the same in-place overwrite as for metadata files, done only
                            // when FixTemplateDocument changed at least one element.
                            FileAccessLock.PerformActionSafe(textTemplateFile, fs =>
                            {
                                fs.Position = 0;
                                textTemplateDocument.Save(fs);
                                fs.Flush();
                                if (fs.Length > fs.Position)
                                {
                                    fs.SetLength(fs.Position);
                                }

                            }, mode: FileMode.OpenOrCreate, access: FileAccess.ReadWrite, FileShare.Inheritable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fixes every matching entry rather than stopping at the first, and returns whether
        /// anything changed so the caller knows whether to save. Since Descendants already yields
        /// nested entries, each entry is fixed without recursion.
        /// </summary>
        public static bool FixTemplateDocument(XDocument textTemplateDocument)
        {
            var updated = false;

            var textMenuEntires = textTemplateDocument
                .Descendants()
                .Where(el => el.Name.LocalName.Equals("HmiTextMenuEntry", StringComparison.InvariantCultureIgnoreCase));

            foreach (var textMenuEntry in textMenuEntires)
            {
                if (FixTextMenuEntry(textMenuEntry, recursively: false))
                {
                    updated = true;
                    // fix only direct children, no need to fix recursively

                }
            }

            return updated;
        }

        /// <summary>
        /// Works like CheckTextMenuEntry but keeps going after a match, so every StatesMapping
        /// under this entry is fixed, and under nested entries too when recursively is set. Returns
        /// true if any was fixed.
        /// </summary>
        public static bool FixTextMenuEntry(XElement entryElement, bool recursively)
        {
            var updated = false;
            var textGadget = GetElementByInvariantName(entryElement, "TextGadget");

            if (textGadget is not null)
            {
                var statesMapping = GetElementByInvariantName(textGadget, "StatesMapping");

                if (statesMapping is not null)
                {
                    if (FixStatesMappingElement(statesMapping))
                    {
                        updated = true;
                    }
                }
            }

            if (recursively)
            {
                var elementChildren = GetElementByInvariantName(entryElement, "Children");

                if (elementChildren is not null)
                {
                    foreach (var child in elementChildren.Elements())
                    {
                        if (child.Name.LocalName.Equals("HmiTextMenuEntry", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // recursively fix sub menu elements
                            if (FixTextMenuEntry(child, recursively))
                            {
                                updated = true;
                            }
                        }
                    }
                }
            }

            return updated;
        }

        /// <summary>
        /// Acts only when both type and asm are present and both match the names above, ignoring
        /// case. Any other pair, or a missing attribute, leaves the element untouched and returns
        /// false.
        /// </summary>
        public static bool FixStatesMappingElement(XElement statesMapping)
        {
            var typeAttribute = GetAttributeByInvariantName(statesMapping, "type");
            var asmAttribute = GetAttributeByInvariantName(statesMapping, "asm");

            if (typeAttribute is not null && asmAttribute is not null)
            {
                var typeIsEqual = string.Equals(typeAttribute.Value, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.HmiStateMappings", StringComparison.InvariantCultureIgnoreCase);
                var asmIsEqual = string.Equals(asmAttribute.Value, "RALROVO.SharkPLC.IDE.Hmi.Base", StringComparison.InvariantCultureIgnoreCase);

                if (typeIsEqual && asmIsEqual)
                {
                    // found element and attributes to fix, fix and update
                    typeAttribute.Remove();
                    asmAttribute.Remove();

                    statesMapping.Add(new XAttribute("type", StateMappingsFullName.Value));
                    statesMapping.Add(new XAttribute("asm", StateMappingsAssemblyName.Value));

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the same test as FixStatesMappingElement without changing anything.
        /// </summary>
        public static bool ChechStatesMappingElement(XElement statesMapping)
        {
            var typeAttribute = GetAttributeByInvariantName(statesMapping, "type");
            var asmAttribute = GetAttributeByInvariantName(statesMapping, "asm");

            if (typeAttribute is not null && asmAttribute is not null)
            {
                var typeIsEqual = string.Equals(typeAttribute.Value, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.HmiStateMappings", StringComparison.InvariantCultureIgnoreCase);
                var asmIsEqual = string.Equals(asmAttribute.Value, "RALROVO.SharkPLC.IDE.Hmi.Base", StringComparison.InvariantCultureIgnoreCase);

                return typeIsEqual && asmIsEqual;
            }

            return false;
        }

        /// <summary>
        /// This is a lazy iterator, so the project file is loaded only when enumeration starts.
        /// Each hmi_text_template element anywhere in the project adds one file, taken from its
        /// direct DocumentStreamPath child and resolved against the project's folder. Templates
        /// without that child are skipped, and existence is not checked here.
        /// </summary>
        public static IEnumerable<FileInfo> GetHmiTextTemplateFiles(FileInfo hmiProjFile)
        {
            if (!TryLoadDocument(hmiProjFile, out var hmiProjDocument, out var exception))
            {
                yield break;
            }

            var templates = hmiProjDocument.Descendants().Where(el => string.Equals("hmi_text_template", el.Name.LocalName, StringComparison.InvariantCultureIgnoreCase));

            foreach (var template in templates)
            {
                var documentStreamPath = GetElementByInvariantName(template, "DocumentStreamPath");

                if (documentStreamPath is not null)
                {
                    // Path.Combine returns the second path unchanged when it is rooted, so
                    // absolute template paths are used as given.
                    var templateFile = new FileInfo(Path.Combine(hmiProjFile.Directory.FullName, documentStreamPath.Value));
                    yield return templateFile;
                }
            }
        }

        /// <summary>
        /// Returns the first attribute whose local name matches ignoring case, in any namespace, or
        /// null when none does.
        /// </summary>
        public static XAttribute GetAttributeByInvariantName(XElement parentElement, string attributeName)
        {
            var attributes = parentElement.Attributes();

            foreach (var attribute in attributes)
            {
                if (string.Equals(attribute.Name.LocalName, attributeName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return attribute;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches direct children only, not deeper descendants, and returns the first match or
        /// null.
        /// </summary>
        public static XElement GetElementByInvariantName(XElement parentElement, string elementName)
        {
            var elements = parentElement.Elements();

            foreach (var element in elements)
            {
                if (string.Equals(element.Name.LocalName, elementName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return element;
                }
            }

            return null;
        }

        /// <summary>
        /// Yields, in document order, the m elements directly under the root's values child; a
        /// document without values yields nothing.
        /// </summary>
        public static IEnumerable<XElement> GetMetadata(XDocument metadataDocument)
        {
            var valuesElement = GetElementByInvariantName(metadataDocument.Root, "values");

            if (valuesElement is null)
            {
                yield break;
            }

            foreach (var child in valuesElement.Elements())
            {
                if (string.Equals(child.Name.LocalName, "m", StringComparison.InvariantCultureIgnoreCase))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Loads the .spr file and names the metadata file after the text of the root's direct Id
        /// child plus .smt, in the same folder: an Id of abc gives abc.smt beside the .spr. Returns
        /// true whenever Id exists, even if that file does not, so callers test Exists.
        /// </summary>
        public static bool TryGetMetadataFile(FileInfo sprFile, out FileInfo metadataFile)
        {
            metadataFile = null;

            if (!TryLoadDocument(sprFile, out var solutionItem, out var exception))
            {
                return false;
            }

            var idElement = GetElementByInvariantName(solutionItem.Root, "Id");

            if (idElement is not null)
            {
                var id = idElement.Value;
                metadataFile = new FileInfo(Path.Combine(sprFile.Directory.FullName, $"{id}.smt"));
                return true;
            }

            return false;
        }

        /// <summary>
        /// This is a lazy iterator over item paths in the first SubItemsPathsProperty element
        /// found. Each item's value attribute is resolved against the folder of
        /// solutionDocumentPath, a path used only for its folder. Items without value are skipped,
        /// and callers check whether the files exist.
        /// </summary>
        public static IEnumerable<FileInfo> GetSolutionSubItems(XDocument solutionDocument, string solutionDocumentPath)
        {
            var solutionFile = new FileInfo(solutionDocumentPath);

            if (!solutionFile.Directory.Exists)
                yield break;

            var subItemsElement = solutionDocument.Descendants().FirstOrDefault(d => d.Name.LocalName.Equals("SubItemsPathsProperty", StringComparison.InvariantCultureIgnoreCase));

            if (subItemsElement is null)
            {
                yield break;
            }

            var itemElements = subItemsElement.Elements().Where(el => el.Name.LocalName.Equals("item", StringComparison.InvariantCultureIgnoreCase));

            foreach (var itemElement in itemElements)
            {
                var valueAttribute = itemElement.Attributes().FirstOrDefault(attr => attr.Name.LocalName.Equals("value", StringComparison.InvariantCultureIgnoreCase));

                if (valueAttribute != null)
                {
                    var subItemFile = new FileInfo(Path.Combine(solutionFile.Directory.FullName, valueAttribute.Value));
                    yield return subItemFile;
                }
            }
        }
    }
}
