/*
 * Converts HMI link objects between an internal form, which holds code-model references, and an
 * external form, which holds identifiers plus a module name. It also merges a child element's link
 * with its parent's link when a template inherits a binding. TryGetInheritedLink chooses a merge
 * rule from the parent template type and delegates to the TryCombine methods. Those methods either
 * append a relative path to a variable or re-root a program-scoped variable under another program.
 * The TryAdapt methods reshape a stored link to fit a given template kind, and the writeChange
 * flag reports whether the stored link has to be rewritten. The remaining helpers build
 * placeholder path links from strings, normalise array syntax, compute relative display paths, and
 * look up type information; the compiled array regex is the only shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiLink;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryElementPathLinkParts;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Infrastructure.Service;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Input links are never modified: every method either returns the input itself or builds new
    /// link objects, and metadata is only added to links created inside the same call.
    /// </summary>
    public static class LinkHelpers
    {
        /// <summary>
        /// Builds one path link by concatenating the parent's parts with the source's parts. For
        /// example, parent parts [fb1] and source parts [x] give [fb1, x]. Returns false when
        /// either argument is not a path link, since callers pass the results of "as" casts.
        /// </summary>
        public static bool TryCombineFunctionBlockLink(LibraryElementPathLink parentLink,
            LibraryElementPathLink sourceLink, out LibraryElementPathLink result)
        {
            result = null;
            if (parentLink == null || sourceLink == null) return false;

            result = new LibraryElementPathLink(parentLink.Children.Concat(sourceLink.Children), false);

            return true;
        }

        /// <summary>
        /// Produces the external form of an internal variable link by copying the variable id,
        /// field path and module name. The type identifier is filled only when the link's Type
        /// resolves. The program name is filled only when the variable's declaring element sits
        /// directly inside a Program; a null program name is what IsGlobalVariableLink treats as
        /// global.
        /// </summary>
        public static ExternalVariableLink ToExternal(this VariableModelLink link)
        {
            if (link == null) return null;

            IIdentifier typeIdentifier = null;
            LibraryElement type = link.Type;
            if (type != null) typeIdentifier = type.FullNameIdentifier;

            IIdentifier programName = null;
            VariableModel targetModel = link.TargetModel;
            if (targetModel != null)
            {
                // VariableParentOrSelf is checked rather than the model itself, so a member inside
                // a variable still reports the program of its declaring variable.
                LibraryElement varDecl = targetModel.VariableParentOrSelf;
                if (varDecl != null && varDecl.ParentElement is Program) programName = varDecl.ParentElement.NameIdentifier;
            }


            ExternalVariableLink externalLink = new ExternalVariableLink(link.SharkVarId, link.FieldPath,
                link.ModuleName, typeIdentifier, programName);
            // Enumerated types also carry their default state mappings under "DefaultEnumStates".
            // The other combine methods that create external links attach the same metadata under
            // the same key.
            if (type is EnumeratedType)
            {
                StateMappings defaultStates = StateMappings.CreateFromEnumeratedType(type as EnumeratedType);
                externalLink.AddMetadata(new ExternalVariableLinkMetadata_StateMappings("DefaultEnumStates",
                    defaultStates));
            }

            return externalLink;
        }


        /// <summary>
        /// Rebuilds the internal form from identifiers only: the variable id, the field path text
        /// and the module name become a VariableModelReference. A program reference is created only
        /// when ProgramName is set. Type and metadata are not passed to the new link.
        /// </summary>
        public static VariableModelLink ToInternal(this ExternalVariableLink link)
        {
            if (link == null) return null;

            LibraryElementReference pReference = null;
            if (link.ProgramName != null)
                pReference = LibraryElementReference.Create(link.ProgramName.AsCompound(), link.ModuleName);

            // A missing field path is passed on as an empty string rather than null.
            string fullOptEscapedPath = link.FieldPath?.EscapedValue ?? String.Empty;
            return new VariableModelLink(VariableModelReference.Create(link.SharkVarId.AsCompound(), fullOptEscapedPath,
                link.ModuleName), pReference);
        }

        /// <summary>
        /// Returns null both for a null input and for a program link whose program reference is
        /// absent.
        /// </summary>
        public static ExternalProgramLink ToExternal(this ProgramLink link)
        {
            if (link == null) return null;

            LibraryElementReference programReference = link.ProgramReference;
            if (programReference == null) return null;

            return new ExternalProgramLink(programReference.FullNameIdentifier, programReference.ModuleName);
        }

        public static ProgramLink ToInternal(this ExternalProgramLink link)
        {
            if (link == null) return null;

            return new ProgramLink(LibraryElementReference.Create(link.NameIdentifier.AsCompound(), link.ModuleName));
        }

        /// <summary>
        /// Re-roots a variable link that was written against one program so that it addresses the
        /// same member under the parent program. Only the two variable link kinds are accepted. The
        /// method first extracts three parts from either form: the program name, the variable
        /// identifier and the full path including any field path. Global variables are returned
        /// converted to the parent's form. Program-scoped ones get their leading program segments
        /// replaced by the parent's name, and their field path is kept.
        /// </summary>
        public static bool TryCombineProgramLink(
            IHmiProgramLink parentLink,
            HmiLinkBase sourceLink,
            out HmiLinkBase result)
        {
            result = null;
            if (parentLink == null || (!(sourceLink is VariableModelLink) && !(sourceLink is ExternalVariableLink)))
                return false;

            // The parent's name is needed in compound form both for the replacement step and as
            // the program name of an external result.
            var pNameComp = parentLink.NameIdentifier.AsCompound();
            if (pNameComp == null) return false;


            ICompoundIdentifier programNameIdent = null;
            ICompoundIdentifier sourcePathIdent = null;
            ICompoundIdentifier sourceVariableIdent = null;

            if (sourceLink is VariableModelLink vmLink)
            {
                VariableModelReference reference = vmLink.Reference;
                if (reference == null) return false;

                // For the internal form, the full path already contains the field path, while
                // EnclosingGlobalOrSelfIdentifier gives the variable part on its own.
                sourcePathIdent = reference.GetFullPathIdent().AsCompound();
                sourceVariableIdent = reference.EnclosingGlobalOrSelfIdentifier;
                LibraryElementReference pReference = vmLink.ProgramReference;
                if (pReference != null) programNameIdent = pReference.FullNameIdentifier;
            }

            if (sourceLink is ExternalVariableLink eLink)
            {
                sourceVariableIdent = eLink.SharkVarId.AsCompound();
                // For the external form, the full path is rebuilt as the variable id joined to the
                // field path with a dot, so the prefix subtraction further down works the same way
                // for both forms.
                if (eLink.FieldPath != null)
                    sourcePathIdent =
                        IdentifierHelpers.Parse(eLink.SharkVarId.OptEscapedValue + "." + eLink.FieldPath.OptEscapedValue)
                            .AsCompound();
                else
                    sourcePathIdent = sourceVariableIdent;
                programNameIdent = eLink.ProgramName.AsCompound();
            }

            if (sourcePathIdent == null || sourceVariableIdent == null) return false;

            // No program name means a global variable, which needs no re-rooting. The only change
            // is that its form is made to match the parent: an external program parent gets an
            // external link, and an internal program parent gets an internal one.
            if (programNameIdent == null)
            {
                if (sourceLink is VariableModelLink link)
                {
                    if (parentLink is ExternalProgramLink) result = (link).ToExternal();
                    else result = link;
                }

                if (sourceLink is ExternalVariableLink link1)
                {
                    if (parentLink is ProgramLink) result = (link1).ToInternal();
                    else result = link1;
                }

                return true;
            }


            // Drops as many leading parts as the program name has and puts the parent's parts in
            // their place. For example, variable P1.x with program name P1 under a parent named P2
            // gives P2.x.
            IIdentifier combinedSharkVarId = IdentifierHelpers.Parse(string.Join(".",
                pNameComp.Value.Concat(sourceVariableIdent.Value.Skip(programNameIdent.Count))));

            // The field path is the text of the full path left over after the variable's text. For
            // example, full path P1.x.a.b with variable P1.x gives ".a.b", and the leading
            // separator is kept. An empty remainder means the path points at the variable itself.
            string fieldPathString = sourcePathIdent.EscapedValue.Substring(sourceVariableIdent.EscapedValue.Length);


            // The external result takes the source's type identifier and the parent's module name
            // and program name. Its metadata comes either from the enum default states of an
            // internal source or from every metadata entry of an external source.
            if (parentLink is ExternalProgramLink)
            {
                IIdentifier sourceTypeIdent = null;
                if (sourceLink is VariableModelLink link)
                {
                    LibraryElement type = link.Type;
                    if (type != null) sourceTypeIdent = type.FullNameIdentifier;
                }

                if (sourceLink is ExternalVariableLink)
                    sourceTypeIdent = ((ExternalVariableLink)sourceLink).Type;

                ExternalVariableLink extLink;
                if (!string.IsNullOrEmpty(fieldPathString))
                    extLink = new ExternalVariableLink(combinedSharkVarId,
                        IdentifierHelpers.Parse(fieldPathString, true),
                        parentLink.ModuleName, sourceTypeIdent, pNameComp);
                else
                    extLink = new ExternalVariableLink(combinedSharkVarId, null,
                        parentLink.ModuleName, sourceTypeIdent, pNameComp);

                if (sourceLink is VariableModelLink enumSourceLink)
                {
                    LibraryElement type = enumSourceLink.Type;
                    if (type is EnumeratedType)
                    {
                        StateMappings defaultStates = StateMappings.CreateFromEnumeratedType(type as EnumeratedType);
                        extLink.AddMetadata(
                            new ExternalVariableLinkMetadata_StateMappings("DefaultEnumStates", defaultStates));
                    }
                }


                if (sourceLink is ExternalVariableLink externalVariableLink)
                {
                    foreach (var metaData in externalVariableLink.Metadata)
                        extLink.AddMetadata(metaData);
                }


                result = extLink;
            }

            // The internal result gets no separate program reference; the parent program appears
            // only as the leading part of the combined identifier.
            if (parentLink is ProgramLink)
                result = new VariableModelLink(
                    VariableModelReference.Create(combinedSharkVarId.AsCompound(), fieldPathString,
                        parentLink.ModuleName), null);


            return true;
        }

        /// <summary>
        /// Appends a relative element path to an external variable link. The variable id, module
        /// and program name stay the same, the path is added after any existing field path, and the
        /// type is taken from the source path's resolved element. For example, field path F with
        /// source parts b and c gives F.b.c; with no field path it gives b.c.
        /// </summary>
        public static bool TryCombineExternalVariableLink(
            ExternalVariableLink parentLink,
            LibraryElementPathLink sourceLink,
            out ExternalVariableLink result)
        {
            result = null;
            if (sourceLink == null) return false;

            var pathParts = sourceLink.Path;
            var fieldPath = parentLink.FieldPath;

            // The path parts are turned into escaped text first, so they can be joined to the
            // existing field path before one parse of the whole string.
            var posAddString =
                CasePreservingCompoundIdentifier.Create(pathParts, false).EscapedValue;
            if (fieldPath != null) posAddString = fieldPath.EscapedValue + "." + posAddString;

            IIdentifier sourceType = null;
            var type = sourceLink.Type;
            if (type != null) sourceType = type.FullNameIdentifier;

            result = new ExternalVariableLink(
                parentLink.SharkVarId,
                IdentifierHelpers.Parse(posAddString, true),
                parentLink.ModuleName,
                sourceType,
                parentLink.ProgramName);


            // Enum targets get default state mappings in the same way as in ToExternal, so that a
            // derived link keeps its enum display.
            if (type is EnumeratedType)
            {
                StateMappings defaultStates = StateMappings.CreateFromEnumeratedType(type as EnumeratedType);
                result.AddMetadata(new ExternalVariableLinkMetadata_StateMappings("DefaultEnumStates", defaultStates));
            }

            return true;
        }

        /// <summary>
        /// Appends a relative element path to an internal variable link while keeping the parent's
        /// variable id, module and program reference. For example, field path F with source parts b
        /// and c gives F.b.c, and with no field path the new field path is ".b.c". Unlike the
        /// external version, no type or metadata is set here. The method returns true for any
        /// non-null source.
        /// </summary>
        public static bool TryCombineVariableModelLink(
            VariableModelLink parentLink,
            LibraryElementPathLink sourceLink,
            out VariableModelLink result)
        {
            result = null;
            if (sourceLink == null) return false;

            var pathParts = sourceLink.Path;
            var fieldPath = parentLink.FieldPath;
            var sharkVarId = parentLink.SharkVarId;


            string posAddString = string.Empty;
            // If the path parts cannot be turned into an identifier, posAddString stays empty and
            // the result points at the parent's own variable and field path.
            try
            {
                posAddString =
                    "." + CasePreservingCompoundIdentifier.Create(pathParts, false).EscapedValue;
            } // This is optional and may fail
            catch
            {
            }

            if (fieldPath != null)
            {
                result = new VariableModelLink(
                    VariableModelReference.Create(
                        sharkVarId.AsCompound(),
                        fieldPath.EscapedValue + posAddString,
                        parentLink.ModuleName), parentLink.ProgramReference);
            }
            else
            {
                result = new VariableModelLink(
                    VariableModelReference.Create(
                        sharkVarId.AsCompound(),
                        posAddString,
                        parentLink.ModuleName), parentLink.ProgramReference);
            }

            return true;
        }

        /// <summary>
        /// Combines a device link with a source link and returns a new device link for the same
        /// item. For a chained parent, the inner link decides the rule. An inner program link
        /// re-roots variable sources, and the result must fit the wrapper: PlcProgramLink needs an
        /// internal result and DataSourceProgramLink needs an external one. An inner variable link
        /// has path sources appended to it.
        /// </summary>
        public static bool TryCombineDeviceLink(
            DeviceLink parentLink,
            HmiLinkBase sourceLink,
            out DeviceLink result)
        {
            result = null;
            if (sourceLink == null) return false;

            var itemRef = parentLink.ItemReference;

            if (parentLink is IHmiChainLink)
            {
                HmiLinkBase parentInnerLink = (parentLink as IHmiChainLink).InnerLink;
                if (parentInnerLink is IHmiProgramLink)
                {
                    if (sourceLink is VariableModelLink || sourceLink is ExternalVariableLink)
                    {
                        if (TryCombineProgramLink(parentInnerLink as IHmiProgramLink, sourceLink, out var ph))
                        {
                            if (parentLink is PlcProgramLink && ph is VariableModelLink)
                                result = new PlcVariableLink(
                                    itemRef, ph as VariableModelLink);
                            else if (parentLink is DataSourceProgramLink && ph is ExternalVariableLink)
                                result = new DataSourceVariableLink(
                                    itemRef, ph as ExternalVariableLink);
                            else return false;

                            return true;
                        }
                    }

                    // A chained parent whose inner link is a program link never falls through to
                    // plain wrapping; any source it cannot re-root is rejected.
                    return false;
                }

                if (parentInnerLink is VariableModelLink && sourceLink is LibraryElementPathLink)
                {
                    if (TryCombineVariableModelLink(parentInnerLink as VariableModelLink,
                            sourceLink as LibraryElementPathLink, out var ph))
                    {
                        result = new PlcVariableLink(itemRef, ph);
                        return true;
                    }
                }

                if (parentInnerLink is ExternalVariableLink && sourceLink is LibraryElementPathLink)
                {
                    if (TryCombineExternalVariableLink(parentInnerLink as ExternalVariableLink,
                            sourceLink as LibraryElementPathLink, out var ph))
                    {
                        result = new DataSourceVariableLink(itemRef, ph);
                        return true;
                    }
                }

                // A program-scoped variable source cannot be attached under a chained parent here,
                // because there is no program to re-root it against. Global variables and program
                // links go on to plain wrapping.
                if (sourceLink is VariableModelLink && (sourceLink as VariableModelLink).ProgramReference != null)
                    return false;

                if (sourceLink is ExternalVariableLink && (sourceLink as ExternalVariableLink).ProgramName != null)
                    return false;
            }

            // Plain wrapping picks the wrapper from the device item. "dataSource" items get
            // external links and "controller" items get internal links. On any other item the
            // source keeps its own form: an internal variable becomes a PlcVariableLink and an
            // external variable becomes a DataSourceVariableLink.
            if (sourceLink is VariableModelLink)
            {
                if (itemRef.IsItem("dataSource"))
                    result = new DataSourceVariableLink(itemRef, (sourceLink as VariableModelLink).ToExternal());
                else
                    result = new PlcVariableLink(itemRef, sourceLink as VariableModelLink);
                return true;
            }

            if (sourceLink is ExternalVariableLink)
            {
                if (itemRef.IsItem("controller"))
                    result = new PlcVariableLink(itemRef, (sourceLink as ExternalVariableLink).ToInternal());
                else
                    result = new DataSourceVariableLink(itemRef, sourceLink as ExternalVariableLink);
                return true;
            }


            // Program links follow the same item-based rule as variable links.
            if (sourceLink is ProgramLink)
            {
                if (itemRef.IsItem("dataSource"))
                    result = new DataSourceProgramLink(itemRef, (sourceLink as ProgramLink).ToExternal());
                else result = new PlcProgramLink(itemRef, sourceLink as ProgramLink);
                return true;
            }

            if (sourceLink is ExternalProgramLink)
            {
                if (itemRef.IsItem("controller"))
                    result = new PlcProgramLink(itemRef, (sourceLink as ExternalProgramLink).ToInternal());
                else result = new DataSourceProgramLink(itemRef, sourceLink as ExternalProgramLink);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Global means the variable has no program scope. Any link that is not a variable link,
        /// including a null one, is never global.
        /// </summary>
        public static bool IsGlobalVariableLink(this HmiLinkBase link)
        {
            if (link is VariableModelLink) return (link as VariableModelLink).ProgramReference == null;
            if (link is ExternalVariableLink) return (link as ExternalVariableLink).ProgramName == null;
            return false;
        }

        /// <summary>
        /// Resolves the link that a child element inherits when its template is placed under a
        /// parent link, and returns null when no rule applies. The rule depends on the parent
        /// template type: function block, program, PLC or terminal. In FunctionBlock and Program
        /// templates, global variables pass through unchanged, since they do not depend on the
        /// parent.
        /// </summary>
        public static HmiLinkBase TryGetInheritedLink(HmiLinkBase parentLink, HmiLinkBase sourceLink,
            IHmiTemplate parentTemplate)
        {
            switch (parentTemplate.TemplateType)
            {
                case HmiTemplateType.FunctionBlock:
                    if (sourceLink.IsGlobalVariableLink()) return sourceLink;
                    if (TryCombineFunctionBlockLink(parentLink as LibraryElementPathLink,
                        sourceLink as LibraryElementPathLink, out var c)) return c;
                    break;

                case HmiTemplateType.Program:
                    if (sourceLink.IsGlobalVariableLink()) return sourceLink;
                    if (sourceLink is LibraryElementPathLink)
                    {
                        if (parentLink is VariableModelLink &&
                            TryCombineVariableModelLink(parentLink as VariableModelLink, sourceLink as LibraryElementPathLink, out var vm))
                            return vm;
                        if (parentLink is ExternalVariableLink &&
                            TryCombineExternalVariableLink(parentLink as ExternalVariableLink,
                                sourceLink as LibraryElementPathLink, out var ev))
                            return ev;
                    }

                    break;

                case HmiTemplateType.PLC:
                    // In PLC templates, re-rooting under a program link is tried first.
                    // TryCombineProgramLink also covers global sources, so no separate global
                    // check is made in this case.
                    if (parentLink is IHmiProgramLink &&
                        TryCombineProgramLink(parentLink as IHmiProgramLink, sourceLink, out var a))
                        return a;

                    if (sourceLink is LibraryElementPathLink)
                    {
                        if (parentLink is VariableModelLink &&
                            TryCombineVariableModelLink(parentLink as VariableModelLink, sourceLink as LibraryElementPathLink, out var vm))
                            return vm;
                        if (parentLink is ExternalVariableLink &&
                            TryCombineExternalVariableLink(parentLink as ExternalVariableLink,
                                sourceLink as LibraryElementPathLink, out var ev))
                            return ev;
                    }
                    // A variable source that could not be combined with a non-program parent is
                    // inherited as it is.
                    if (sourceLink is VariableModelLink || sourceLink is ExternalVariableLink) return sourceLink;
                    break;

                case HmiTemplateType.Terminal:
                    if (parentLink is DeviceLink && TryCombineDeviceLink(parentLink as DeviceLink, sourceLink, out var b))
                        return b;
                    break;
            }


            return null;
        }

        /// <summary>
        /// Matches a dot followed by a bracketed, comma-separated list of decimal integers, such as
        /// ".[3]" or ".[1,2]". Group 1 captures the brackets without the dot. The pattern is not
        /// anchored, so it finds matches anywhere in a string.
        /// </summary>
        private static readonly Regex m_ArrayRegex = new Regex(@"\.(\[(?:[0-9]+,)*[0-9]+])");

        /// <summary>
        /// Builds an unresolved path link from string segments. Each identifier is held back until
        /// the next segment is known. If the next segment contains a dotted index, the identifier
        /// becomes an array index part; otherwise it becomes an element part. For example, ["a",
        /// ".[2]", "b"] gives index part a[2] followed by element part b. A null or empty input
        /// gives null.
        /// </summary>
        public static LibraryElementPathLink CreateDummyLink(IEnumerable<string> path)
        {
            if (path == null) return null;
            List<LibraryElementPathPart> pathParts = new List<LibraryElementPathPart>();
            IIdentifier lastIdent = null;

            foreach (var pathPart in path)
            {
                var partMatch = m_ArrayRegex.Match(pathPart);
                if (partMatch.Success)
                {
                    // An index segment with no identifier before it, for example at the start or
                    // straight after another index, makes the whole path invalid.
                    if (lastIdent == null) return null;
                    pathParts.Add(new UnresolvedArrayIndexPart(lastIdent, null,
                        partMatch.Groups[1].Value.Split(new char[] {','}).Select(p => int.Parse(p))));
                    lastIdent = null;
                    continue;
                }

                if (lastIdent != null)
                    pathParts.Add(new UnresolvedLibraryElementPart(lastIdent, null, lastIdent.CanonicalEquals("base".AsSpan())));

                lastIdent = IdentifierHelpers.Parse(pathPart);
            }

            // The last pending identifier is only added after the loop, because until then it
            // could still have been followed by an index segment.
            if (lastIdent != null)
                pathParts.Add(new UnresolvedLibraryElementPart(lastIdent, null, lastIdent.CanonicalEquals("base".AsSpan())));

            if (pathParts.Count == 0) return null;

            return new LibraryElementPathLink(pathParts, false);
        }

        /// <summary>
        /// Turns a link into a dataset instance link for datasetRef. Existing instance links are
        /// copied only when their dataset reference differs by Equals. Device variable links are
        /// unwrapped, and any exportable variable link is flattened into one full path. Other links
        /// return false, and result keeps the input link.
        /// </summary>
        public static bool TryAdaptForUserDatasetTemplate(
            HmiLinkBase link,
            ItemReference datasetRef,
            out HmiLinkBase result)
        {
            result = link;

            if (link is DatasetInstanceLink instLink)
            {
                if (!Equals(datasetRef, instLink.DatasetReference))
                {
                    result = new DatasetInstanceLink
                        {FullPath = instLink.FullPath, DatasetReference = datasetRef};
                }

                return true;
            }

            if (link is IHmiDeviceVariableLink deviceLink) link = deviceLink.InnerLink;

            if (link is IHmiExportableVariableLink exportableLink)
            {
                var vmPath = exportableLink.FieldPath;
                var sharkVarId = exportableLink.SharkVarId;

                if (vmPath != null)
                {
                    // When the field path begins with an operator compound, its compounds are
                    // appended directly after the variable id's compounds, so the result is one
                    // flat chain. Otherwise the id and the path are joined as two compounds.
                    if (vmPath is ICompoundIdentifier compoundIdentifier &&
                        compoundIdentifier.Compounds.Length > 0 &&
                        compoundIdentifier.Compounds.First() is ICompoundOperator)
                    {
                        var lhs = sharkVarId is ICompoundIdentifier cid ? cid.Compounds : new object[] {sharkVarId};
                        var rhs = compoundIdentifier.Compounds;
                        var combined = lhs.Concat(rhs);
                        var combinedIdentifier = CasePreservingCompoundIdentifier.Create(combined, false);

                        sharkVarId = combinedIdentifier;
                    }
                    else
                    {
                        var combinedIdentifier =
                            CasePreservingCompoundIdentifier.Create(new[] {sharkVarId, vmPath}, false);
                        sharkVarId = combinedIdentifier;
                    }
                }

                result = new DatasetInstanceLink
                    {FullPath = sharkVarId, DatasetReference = datasetRef};
                return true;
            }

            return false;
        }

        /// <summary>
        /// Wraps a plain link in the device link that matches its form, all bound to deviceRef. A
        /// null deviceRef or any other link kind returns false, with result left as the input.
        /// </summary>
        public static bool TryAdaptForTerminalTemplate(
            HmiLinkBase link,
            ItemReference deviceRef,
            out HmiLinkBase result)
        {
            result = link;
            if (deviceRef == null) return false;

            if (link is ExternalVariableLink)
            {
                result = new DataSourceVariableLink(deviceRef, link as ExternalVariableLink);
                return true;
            }

            if (link is ExternalProgramLink)
            {
                result = new DataSourceProgramLink(deviceRef, link as ExternalProgramLink);
                return true;
            }

            if (link is VariableModelLink)
            {
                result = new PlcVariableLink(deviceRef, link as VariableModelLink);
                return true;
            }

            if (link is ProgramLink)
            {
                result = new PlcProgramLink(deviceRef, link as ProgramLink);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reduces a link to the internal form that PLC templates store. A chain wrapper is removed
        /// and external links are converted; both steps set writeChange, because the stored link
        /// then differs from the input. Internal links pass through unchanged.
        /// </summary>
        public static bool TryAdaptForPlcTemplate(
            HmiLinkBase link,
            out HmiLinkBase result,
            out bool writeChange)
        {
            result = link;
            writeChange = false;

            if (result is IHmiChainLink)
            {
                result = (result as IHmiChainLink).InnerLink;
                writeChange = true;
            }

            if (result is VariableModelLink) return true;

            if (result is ExternalVariableLink)
            {
                writeChange = true;
                result = (result as ExternalVariableLink).ToInternal();
                return true;
            }

            if (result is ProgramLink) return true;

            if (result is ExternalProgramLink)
            {
                writeChange = true;
                result = (result as ExternalProgramLink).ToInternal();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fits a link to a program template. Global internal variables are accepted as they are.
        /// External ones are first converted, and they are accepted at once if they are global.
        /// Program-scoped variables are accepted when they belong to associatedProgram; otherwise
        /// they are re-rooted under it.
        /// </summary>
        public static bool TryAdaptForProgramTemplate(
            HmiLinkBase link,
            LibraryElementReference associatedProgram,
            out HmiLinkBase result,
            out bool writeChange)
        {
            result = link;
            writeChange = false;

            if (result is IHmiChainLink)
            {
                result = (result as IHmiChainLink).InnerLink;
                writeChange = true;
            }

            if (result is VariableModelLink && (result as VariableModelLink).IsGlobalVariable) return true;

            if (result is ExternalVariableLink)
            {
                writeChange = true;
                VariableModelLink converted = (result as ExternalVariableLink).ToInternal();
                result = converted;
                // A converted non-global link carries on into the program-scope checks below. If
                // those checks fail, the method returns false with result holding the converted
                // link.
                if (converted.IsGlobalVariable) return true;
            }

            if (result is VariableModelLink)
            {
                // A program-scoped variable cannot be matched or re-rooted without an associated
                // program.
                if (associatedProgram == null) return false;
                if ((result as VariableModelLink).ProgramReference.Equals(associatedProgram)) return true;

                if (TryCombineProgramLink(new ProgramLink(associatedProgram), result, out var r))
                {
                    result = r;
                    writeChange = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fits a link to a function block template. Global variables are kept, in internal form,
        /// and relative path links are kept as they are. Every other link kind is rejected.
        /// </summary>
        public static bool TryAdaptForFunctionBlockTemplate(
            HmiLinkBase link,
            out HmiLinkBase result,
            out bool writeChange)
        {
            result = link;
            writeChange = false;

            if (result is IHmiChainLink)
            {
                result = (result as IHmiChainLink).InnerLink;
                writeChange = true;
            }

            if (result is VariableModelLink && (result as VariableModelLink).IsGlobalVariable) return true;

            if (result is ExternalVariableLink && (result as ExternalVariableLink).IsGlobalVariable)
            {
                VariableModelLink converted = (result as ExternalVariableLink).ToInternal();
                result = converted;
                writeChange = true;
                return true;
            }

            if (result is LibraryElementPathLink)
            {
                // This clears the flag set by unwrapping, so a path link that came out of a chain
                // wrapper is reported as unchanged.
                writeChange = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a link to a member under a variable link by first turning the string segments
        /// into a placeholder path link, then combining it with the device, internal or external
        /// variable link. Fails when the segments do not form a valid path or when no combine rule
        /// accepts the pair.
        /// </summary>
        public static bool TryCreateRelativeVariableLink(HmiLinkBase link, IEnumerable<string> path,
            out HmiLinkBase relativeLink)
        {
            relativeLink = null;
            if (link is IHmiDeviceVariableLink || link is VariableModelLink || link is ExternalVariableLink)
            {
                LibraryElementPathLink dummyLink = CreateDummyLink(path);
                if (dummyLink == null) return false;
                if (link is DeviceLink && TryCombineDeviceLink(link as DeviceLink, dummyLink, out var newLink))
                {
                    relativeLink = newLink;
                    return true;
                }
                if (link is VariableModelLink && TryCombineVariableModelLink(link as VariableModelLink, dummyLink, out var newLink2))
                {
                    relativeLink = newLink2;
                    return true;
                }
                if (link is ExternalVariableLink && TryCombineExternalVariableLink(link as ExternalVariableLink, dummyLink, out var newLink3))
                {
                    relativeLink = newLink3;
                    return true;
                }
            }

            return false;
        }

        // Exchenge .[x] to [x]
        public static string FixArrayPath(string text)
        {
            // Removes the dot in front of array indexes. Text without any dotted index is returned
            // as the same string instance.
            if (text == null) return null;

            Match m = m_ArrayRegex.Match(text);
            if (!m.Success) return text;

            string result = string.Empty;
            int endPos = 0;
            // Copies the text between matches and replaces each match with its group. For example,
            // "a.[1].b.[2,3]": the first match at index 1 yields "a[1]" and moves endPos to 5. The
            // second match at index 7 appends ".b[2,3]", which gives "a[1].b[2,3]".
            while (m.Success)
            {
                if (endPos != m.Index)
                    result += text.Substring(endPos, m.Index - endPos);

                endPos = m.Index + m.Length;
                result += m.Groups[1].Value;

                m = m.NextMatch();
            }

            if (endPos < text.Length) result += text.Substring(endPos, text.Length - endPos);
            return result;
        }


        /// <summary>
        /// Counts the leading positions where both arrays are equal under CanonicalCompare, and
        /// returns -1 when either array is null. For example, ["A","b","c"] and ["a","B","d"] give
        /// 2.
        /// </summary>
        private static int LongestCommonPrefixLength(string[] a, string[] b)
        {
            if (a == null || b == null) return -1;
            int l = 0;

            for (var count = Math.Min(a.Length, b.Length); l < count; l++)
                if (!CanonicalCompare(a[l], b[l]))
                    break;

            return l;
        }
        

        /// <summary>
        /// A null secondary link gives an empty string. A null main link gives the secondary's full
        /// preview unchanged, because there is nothing to be relative to.
        /// </summary>
        public static string GetRelativePath(HmiLinkBase mainLink, HmiLinkBase secondaryLink)
        {
            if (secondaryLink == null) return "";
            if (mainLink != null)
                return CreateRelativePath(mainLink.FullPathPreview, secondaryLink.FullPathPreview);
            
            return secondaryLink.FullPathPreview;
        }

        /// <summary>
        /// Splits both paths on '.' and '/'. When the second path starts with a part that appears
        /// in the root at a later position, the root parts before that position are added in front
        /// so both paths share a base. Each root part beyond the common prefix adds "..\",
        /// descendants are joined with ".", and "." marks the case of no ancestor step. For
        /// example, root A.B.C with second B.D gives "..\D", and root A.B with second A.B.x gives
        /// ".x".
        /// </summary>
        private static string CreateRelativePath(string rootpath, string secondpath)
        {
            var rootparts = rootpath.Split('.', '/');
            var fullpath = secondpath;
            string[] secondparts = fullpath.Split('.', '/');
            var firstRootPart = rootparts.FirstOrDefault();
            var firstSecondPart = secondparts.FirstOrDefault();
            if (!CanonicalCompare(firstSecondPart, firstRootPart) && rootparts.Any(part => CanonicalCompare(part, firstSecondPart)))
            {
                secondparts = rootparts.TakeWhile(part => !CanonicalCompare(part, firstSecondPart))
                    .Concat(secondparts).ToArray();
            }

            int partsInCommon = LongestCommonPrefixLength(rootparts, secondparts);
            string movePath = "";
            int ancestorDepth = rootparts.Length - partsInCommon;

            for (int i = 0; i < ancestorDepth; i++) movePath += "..\\";

            if (movePath == "") movePath += ".";

            for (int i = partsInCommon; i < secondparts.Length; i++)
            {
                if (i != partsInCommon)
                    movePath += ".";

                movePath += secondparts[i];
            }

            return movePath;
        }

        /// <summary>
        /// Compares names case-insensitively under the invariant culture, treating a name wrapped
        /// in '$' as equal to the same name without the wrappers. For example, "$Abc$" against
        /// "abc" compares the three inner characters and matches. Null and empty strings count as
        /// equal to each other only.
        /// </summary>
        private static bool CanonicalCompare(string left, string right)
        {
            if (string.IsNullOrEmpty(left) || string.IsNullOrEmpty(right))
                return string.IsNullOrEmpty(left) == string.IsNullOrEmpty(right);

            bool ls = left[0] == '$' && left[left.Length - 1] == '$';
            bool rs = right[0] == '$' && right[right.Length - 1] == '$';

            if (ls == rs)
            {
                if (left.Length != right.Length) return false;
                return string.Equals(left, right, StringComparison.InvariantCultureIgnoreCase);
            }

            if (ls)
            {
                if (left.Length - 2 != right.Length) return false;
                return string.Compare(left, 1, right, 0, right.Length, StringComparison.InvariantCultureIgnoreCase) ==0;
            }

            if (left.Length != right.Length - 2) return false;
            return string.Compare(left, 0, right, 1, left.Length, StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Finds the executable-image type section for a weakly typed link. The device item is
        /// taken before the chain wrapper is removed, because only the outer link carries it.
        /// Without an explicit image path, a "dataSource" item supplies one from its definition
        /// directory and its image path property. The link's type name is looked up in the cached
        /// image types first. If that fails, the variable id is looked up in the image variables.
        /// </summary>
        public static bool TryGetTypeSection(this IHmiLinkBase link, out DataTypeSection typeSection, string executableImagePath = null)
        {
            Item item = null;
            if (link is DeviceLink deviceLink) item = deviceLink.Item;

            if (link is IHmiChainLink hop)
                link = hop.InnerLink;

            if (link is IHmiWeaklyTypedLink weak)
            {
                var type = weak.Type;
                if (executableImagePath == null && item.IsItem("dataSource"))
                {
                    var solPath = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(item);
                    var imgExtension = DataSourceProperties.ExecutableImagePath.Get(item);
                    executableImagePath = FilePathHelpers.GetAbsolutePath(solPath, imgExtension);
                }

                if (executableImagePath != null)
                {
                    if (type != null && ExternalImageCache.TryGetImageTypes(executableImagePath, out var types) && types.TryGetValue(type, out typeSection))
                        return true;

                    if (link is IHmiExportableVariableLink hovel)
                    {
                        var sharkVarId = hovel.SharkVarId;
                        if (sharkVarId != null && ExternalImageCache.TryGetImageVariables(executableImagePath, out var vars) &&
                            vars.TryGetValue(sharkVarId, out var varsSec))
                        {
                            // Without a field path the variable's own type is the answer. With a
                            // field path, the image's offset calculation walks the path through
                            // that type and returns the member's type section.
                            if (hovel.FieldPath == null)
                            {
                                typeSection = varsSec.Type;
                                return true;
                            }

                            return Image.TryCalculateOffsetByPath(hovel.FieldPath, varsSec.Type, out _, out _,
                                out typeSection);
                        }
                    }
                }
            }

            typeSection = null;
            return false;
        }

        /// <summary>
        /// Gets the compiler type of a link's target. For a strongly typed link the method returns
        /// true whatever the cast yields, so type is null when the link's type is not a compiler
        /// STLib Type. Other links are resolved through the commissioning instance model, and its
        /// resolved type is then converted.
        /// </summary>
        public static bool TryGetVariableType(this IHmiLinkBase link, out Compiler.STLib.Type type)
        {
            type = null;
            if (link == null) return false;

            if (link is IHmiChainLink)
                link = ((IHmiChainLink) link).InnerLink;

            if (link is IHmiStronglyTypedLink)
            {
                type = (link as IHmiStronglyTypedLink).Type as RALROVO.SharkPLC.Compiler.STLib.Type;
                return true;
            }

            if (HmiCommissioningManager.TryResolveInstanceModel(link, out var im) &&
                CommissioningValueHelpers.TryStType(im.ResolvedType, out type)) return true;

            return false;
        }
    }
}
