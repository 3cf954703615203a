/*
 * Computes a default link for an HMI gadget property by appending a fixed relative path to the
 * link held in another property of the same gadget. The relative path is turned once into a cached
 * dummy link. _GetDefaultValue then combines that dummy link with the gadget's link according to
 * the link's kind, using LinkHelpers for device, variable-model and external-variable links. For
 * library element path links, it walks the dummy parts against the linked variable's type,
 * resolving each part it can find and keeping the rest unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.LibraryElementPathLinkParts;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    public class RelativeLinkFromLinkedVariableDefaultValueGenerator : LinkedPropertyDefaultValueGeneratorBase<HmiLinkBase>
    {
        /// <summary>
        /// The path appended to the linked value; the constructor sets it once.
        /// </summary>
        private IIdentifier m_RelativePath;

        /// <summary>
        /// Built lazily from m_RelativePath on the first call that sees a non-null link, then
        /// reused for every later gadget.
        /// </summary>
        private LibraryElementPathLink m_DummyLink;

        public IIdentifier RelativePath
        {
            get { return m_RelativePath; }
        }

        public RelativeLinkFromLinkedVariableDefaultValueGenerator(PropertyDefinitionBase<HmiLinkBase> linkProperty, PropertyDefinitionBase<HmiLinkBase> targetProperty, IIdentifier relativePath)
            : base(linkProperty, targetProperty, null)
        {
            m_RelativePath = relativePath;
        }

        /// <summary>
        /// Returns false with a null value when the gadget has no link or when none of the kinds
        /// below matches; otherwise value holds the combined link and the result is true.
        /// </summary>
        protected override bool _GetDefaultValue(IHmiGadget gadget, out object value)
        {
            value = null;

            var linkedValueLink = LinkProperty.Get(gadget);
            if (linkedValueLink != null)
            {
                if (m_DummyLink == null)
                {
                    m_DummyLink = LinkHelpers.CreateDummyLink(m_RelativePath.AsCompound().Value);
                }

                DeviceLink devLink;
                // A DeviceLink counts only if it also implements IHmiChainLink; when
                // TryCombineDeviceLink fails, the checks below are still tried.
                if ((linkedValueLink is DeviceLink) && (linkedValueLink is IHmiChainLink) && LinkHelpers.TryCombineDeviceLink(linkedValueLink as DeviceLink, m_DummyLink, out devLink))
                {
                    value = devLink;
                    return true;
                }

                VariableModelLink vmLink;
                if ((linkedValueLink is VariableModelLink) && LinkHelpers.TryCombineVariableModelLink(linkedValueLink as VariableModelLink, m_DummyLink, out vmLink))
                {
                    value = vmLink;
                    return true;
                }

                ExternalVariableLink extVarLink;
                if ((linkedValueLink is ExternalVariableLink) && LinkHelpers.TryCombineExternalVariableLink(linkedValueLink as ExternalVariableLink, m_DummyLink, out extVarLink))
                {
                    value = extVarLink;
                    return true;
                }

                // Reached when no LinkHelpers combination applied; for this kind the result is
                // always true.
                if (linkedValueLink is LibraryElementPathLink)
                {
                    var linkedVarPath = linkedValueLink as LibraryElementPathLink;
                    var type = linkedVarPath.Type;
                    // Without a type, nothing can be resolved, so the else branch appends the
                    // dummy parts unchanged.
                    if (type != null)
                    {
                        var dummyParts = new List<LibraryElementPathPart>(m_DummyLink.Children.Count());
                        // type holds the element reached by the previous part; once a part cannot
                        // be resolved, type becomes null and every later part is copied as is.
                        // Example: with parts for a member A and an array B with index 2, if the
                        // type has a Variable A whose type has an array Variable B, the result is
                        // a LibraryElementPart for A and an ArrayIndexPart for B with B's element
                        // type; if A is missing, both parts stay unresolved.
                        foreach (var dummyPart in m_DummyLink.Children)
                        {
                            if (type == null)
                            {
                                dummyParts.Add(dummyPart);
                            }
                            else
                            {
                                var parentElement = type;
                                // Cleared before resolving, so any branch that fails leaves type
                                // null for the rest of the walk.
                                type = null;
                                var unresolvedPart = dummyPart as UnresolvedLibraryElementPart;
                                var unresolvedArrayPart = dummyPart as UnresolvedArrayIndexPart;
                                if (unresolvedPart != null)
                                {
                                    // A super-block part resolves only when the current element is
                                    // a FunctionBlockType with a SuperBlock; the new part is
                                    // created with true, and the walk continues in the super
                                    // block.
                                    if (unresolvedPart.IsSuperBlock)
                                    {
                                        var fbtp = parentElement as FunctionBlockType;
                                        if (fbtp != null && fbtp.SuperBlock != null)
                                        {
                                            dummyParts.Add(new LibraryElementPart(fbtp.SuperBlock.GetRef(), true));
                                            type = fbtp.SuperBlock;
                                        }
                                        else
                                        {
                                            dummyParts.Add(dummyPart);
                                        }
                                    }
                                    else if (parentElement != null)
                                    {
                                        var searchedName = dummyPart.NameIdentifier;
                                        // The first Variable child with an equal NameIdentifier is
                                        // used, and its Type becomes the element for the next
                                        // part.
                                        var childVar = parentElement.Children.OfType<Variable>().FirstOrDefault(ch => ch.NameIdentifier.Equals(searchedName));
                                        if (childVar != null)
                                        {
                                            dummyParts.Add(new LibraryElementPart(childVar.GetRef(), false));
                                            type = childVar.Type;
                                        }
                                        else
                                        {
                                            dummyParts.Add(dummyPart);
                                        }
                                    }
                                    else
                                    {
                                        dummyParts.Add(dummyPart);
                                    }
                                }
                                else if (unresolvedArrayPart != null) // "unresolved" array indexes for dummy link part need to be resolved here (dammit, it should not be named unresolved then...).
                                {
                                    if (parentElement != null)
                                    {
                                        var searchedName = unresolvedArrayPart.ArrayName;
                                        var childVar = parentElement.Children.OfType<Variable>().FirstOrDefault(ch => ch.NameIdentifier.Equals(searchedName));
                                        // The named variable must have an ArrayType; the walk
                                        // continues in the element type, and the new part keeps
                                        // the original indexes.
                                        if (childVar != null && childVar.Type is ArrayType)
                                        {
                                            type = (childVar.Type as ArrayType).ElementType;
                                            dummyParts.Add(new ArrayIndexPart(childVar.GetRef(), type.GetRefSafe(), unresolvedArrayPart.Indexes));
                                        }
                                        else
                                        {
                                            dummyParts.Add(dummyPart);
                                        }
                                    }
                                    else
                                    {
                                        dummyParts.Add(dummyPart);
                                    }
                                }
                                else
                                {
                                    // Raised only while type is still non-null; after resolution
                                    // stops, parts of any kind are copied without this check.
                                    throw new System.ArgumentOutOfRangeException(string.Format("Unknown type of LibraryElementPathLinkPart: '{0}'", dummyPart != null ? dummyPart.GetType().Name : "null"));
                                }
                            }
                        }

                        // The gadget link's own parts come first, followed by the resolved or
                        // copied relative parts.
                        value = new LibraryElementPathLink(linkedVarPath.Children.Concat(dummyParts), false);
                    }
                    else
                    {
                        value = new LibraryElementPathLink(linkedVarPath.Children.Concat(m_DummyLink.Children), false);
                    }
                    return true;
                }
            }

            return false;
        }
    }
}
