/*
 * Produces a default link for a gadget by taking the link held in LinkProperty and appending a
 * fixed relative path to it. The relative path is parsed once into a dummy LibraryElementPathLink
 * that is reused on later calls. Device, variable-model and external-variable links are combined
 * through LinkHelpers. Library element path links are extended here by resolving each relative
 * part against the prototype's type, stepping through variables, array elements and super blocks
 * until a part fails to resolve. The result is false when there is no prototype link or no link
 * kind applies.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.LibraryElementPathLinkParts;
using RALROVO.SharkPLC.IDE.Solution;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// HMI link property, which provides relative link for concrete HMI link
    /// for relative path from <see cref="THmiLink"/> (one way only)
    /// </summary>
    public class RelativeLinkFromLinkedVariableDefaultValueGenerator<THmiLink> : LinkedPropertyDefaultValueGeneratorBase<THmiLink, THmiLink> where THmiLink : class, IHmiLinkBase
    {
        /// <summary>
        /// Relative path appended to the prototype link; it is turned into the dummy link on first
        /// use.
        /// </summary>
        private IIdentifier m_RelativePath;
        /// <summary>
        /// Cached dummy link built from m_RelativePath; it is created lazily on the first
        /// _GetDefaultValue call and reused afterwards by this instance.
        /// </summary>
        private LibraryElementPathLink m_DummyLink;

        public IIdentifier RelativePath => m_RelativePath;

        public RelativeLinkFromLinkedVariableDefaultValueGenerator(PropertyDefinitionBase<THmiLink> linkProperty, PropertyDefinitionBase<THmiLink> targetProperty, IIdentifier relativePath)
            :base(linkProperty, targetProperty, null)
        {
            m_RelativePath = relativePath;
        }

        /// <inheritdoc />
        protected override bool _GetDefaultValue(IHmiGadget gadget, out object value)
        {
            value = null;
            // The prototype is the link currently held in LinkProperty on this gadget; without one
            // there is nothing to append to, so no default is produced.
            var prototypeLink = LinkProperty.Get(gadget);
            if (prototypeLink == null)
            {
                return false;
            }

            if (m_DummyLink == null)
            {
                m_DummyLink = LinkHelpers.CreateDummyLink(m_RelativePath.AsCompound().Value);
            }

            // Device links are combined here only when they also implement IHmiChainLink;
            // otherwise the later checks are tried.
            if (prototypeLink is DeviceLink && prototypeLink is IHmiChainLink && 
                LinkHelpers.TryCombineDeviceLink(prototypeLink as DeviceLink, m_DummyLink, out var deviceLink))
            {
                value = deviceLink;
                return true;
            }

            if (prototypeLink is VariableModelLink && 
                LinkHelpers.TryCombineVariableModelLink(prototypeLink as VariableModelLink, m_DummyLink, out var variableModelLink))
            {
                value = variableModelLink;
                return true;
            }

            if (prototypeLink is ExternalVariableLink && 
                LinkHelpers.TryCombineExternalVariableLink(prototypeLink as ExternalVariableLink, m_DummyLink, out var externalVariableLink))
            {
                value = externalVariableLink;
                return true;
            }

            // Library element path links are extended directly rather than through LinkHelpers,
            // and this branch always reports success.
            if (prototypeLink is LibraryElementPathLink)
            {
                LibraryElement type = (prototypeLink as LibraryElementPathLink).Type;
                // With no known type there is nothing to resolve against, so the relative parts
                // are appended as they stand.
                if (type == null)
                {
                    value = new LibraryElementPathLink((prototypeLink as LibraryElementPathLink).Children.Concat(m_DummyLink.Children), false);
                }
                else
                {
                    // Walks the relative parts, resolving each against the type reached so far;
                    // once a part cannot be resolved, type becomes null and every later part is
                    // copied unresolved. Example: for relative path a.b, where the prototype type
                    // has variable a of type T but T has no b, a becomes a resolved part and b
                    // stays unresolved.
                    List<LibraryElementPathPart> parts = new List<LibraryElementPathPart>(m_DummyLink.Children.Count());
                    foreach (LibraryElementPathPart part in m_DummyLink.Children)
                    {
                        if (type == null)
                        {
                            parts.Add(part);
                            continue;
                        }

                        LibraryElement currentType = type;
                        // Cleared before matching so that any branch that fails to resolve leaves
                        // type null, which ends resolution for the rest of the path.
                        type = null;
                        if (part is UnresolvedLibraryElementPart namedPart)
                        {
                            // A super-block step moves to the function block's SuperBlock; if the
                            // current type is not a function block or has no super block, the part
                            // is kept unresolved.
                            if (namedPart.IsSuperBlock)
                            {
                                if (currentType is FunctionBlockType fb && fb.SuperBlock != null)
                                {
                                    parts.Add(new LibraryElementPart(fb.SuperBlock.GetRef(), true));
                                    type = fb.SuperBlock;
                                }
                                else
                                {
                                    parts.Add(part);
                                }

                                continue;
                            }

                            IIdentifier searched = part.NameIdentifier;
                            if (currentType != null)
                            {
                                // Only direct Variable children whose identifier equals the part's
                                // name count, and the first match wins.
                                Variable variable = currentType.Children.OfType<Variable>().FirstOrDefault(ch => ch.NameIdentifier.Equals(searched));
                                if (variable != null)
                                {
                                    type = variable.Type;
                                    parts.Add(new LibraryElementPart(variable.GetRef(), false));
                                }
                                else
                                {
                                    parts.Add(part);
                                }
                            }
                            else
                            {
                                parts.Add(part);
                            }
                        }else if (part is UnresolvedArrayIndexPart arrIndex)
                        {
                            if (currentType != null)
                            {
                                IIdentifier searched = arrIndex.ArrayName;
                                Variable variable = currentType.Children.OfType<Variable>().FirstOrDefault(ch => ch.NameIdentifier.Equals(searched));
                                // An array part resolves only when the named variable's type is an
                                // ArrayType; resolution continues with its element type, and the
                                // indexes are carried over unchanged.
                                if (variable != null && variable.Type is ArrayType arr)
                                {
                                    type = arr.ElementType;
                                    parts.Add(new ArrayIndexPart(variable.GetRef(), type.GetRefSafe(), arrIndex.Indexes));
                                }
                                else
                                {
                                    parts.Add(part);
                                }
                            }
                            else
                            {
                                parts.Add(part);
                            }
                        }
                        else
                        {
                            // Any other part kind aborts default value generation with an
                            // exception.
                            throw new System.ArgumentOutOfRangeException($"Unknown type of LibraryElementPathLinkPart: '{part?.GetType().Name ?? "null"}'");
                        }
                    }

                    // The resolved or copied relative parts follow the prototype's own children in
                    // the new link.
                    value = new LibraryElementPathLink((prototypeLink as LibraryElementPathLink).Children.Concat(parts), false);
                }

                return true;
            }

            // Reached when no link kind matched or a helper combination failed.
            return false;
        }
    }
}
