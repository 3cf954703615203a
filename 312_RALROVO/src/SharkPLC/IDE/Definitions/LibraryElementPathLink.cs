/*
 * An HMI link that names its target through a chain of LibraryElementPathPart steps, where the
 * last step supplies the target object and type. Each part gets a property-changed subscription,
 * so renaming a part raises PathPreview. The subscriptions are rebuilt whenever the part array is
 * replaced: in the constructor, in ReadFrom and in TryResolve. The constructor and ReadFrom store
 * an empty part list as null, and the public views turn that back into empty sequences. With
 * auto-resolve on, TryResolve can later rebuild the chain from a function block's variable tree.
 * Every instance registers itself with HmiLinkRefactorManager.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    [SerializationGuid("5016F821-08B9-4BF1-9E90-0268E2B7C3CF")]
    public class LibraryElementPathLink : HmiLinkBase, IHmiStronglyTypedLink, IHmiPathLink, IHmiDeferredLink
    {
        /// <summary>
        /// Null means no parts; readers treat null and an empty array alike.
        /// </summary>
        private LibraryElementPathPart[] m_Children;
        /// <summary>
        /// Holds one subscription per part at the same index; disposed and replaced together in
        /// UpdateSubscriptions.
        /// </summary>
        private IDisposable[] m_ChildSubscriptions;
        /// <summary>
        /// Written to storage only when true; cleared once TryResolve adopts a new chain.
        /// </summary>
        private bool m_TryAutoResolve;

        public bool TryAutoResolve => m_TryAutoResolve;

        #region IHmiLinkBase (public)
        /// <summary>
        /// Non-null only when the last part is a LibraryElementPart.
        /// </summary>
        public override object TargetObject => (Children.LastOrDefault() as LibraryElementPathLinkParts.LibraryElementPart)?.Target;
        #endregion

        /// <summary>
        /// Skips parts whose NameIdentifier is null, so Path can be shorter than Children. Example:
        /// parts named a, (none), b give [a, b].
        /// </summary>
        public IEnumerable<IIdentifier> Path
        {
            get
            {
                var children = m_Children;
                if (children == null || children.Length == 0)
                    return Array.Empty<IIdentifier>();

                var result = new List<IIdentifier>(children.Length);
                for (int i = 0; i < children.Length; i++)
                {
                    if (children[i].NameIdentifier != null)
                        result.Add(children[i].NameIdentifier);
                }
                return result;
            }
        }

        public IEnumerable<LibraryElementPathPart> Children => m_Children ?? Array.Empty<LibraryElementPathPart>();

        public virtual LibraryElement Type => Children.LastOrDefault()?.Type;

        /// <summary>
        /// PathPreview and FullPathPreview both show this identifier's Value.
        /// </summary>
        public IIdentifier FullPath
        {
            get { return CasePreservingCompoundIdentifier.Create(Path, false); }
        }

        /// <summary>
        /// Disposes the per-part subscriptions and drops the part array.
        /// </summary>
        ~LibraryElementPathLink()
        {
            if (m_ChildSubscriptions != null)
            {
                for (int i = 0; i < m_ChildSubscriptions.Length; i++)
                {
                    var subscription = m_ChildSubscriptions[i];
                    subscription?.Dispose();
                    m_ChildSubscriptions[i] = null;
                }
                m_ChildSubscriptions = null;
            }

            m_Children = null;
        }

        /// <summary>
        /// The other constructor chains to this one, so every instance goes through the
        /// registration.
        /// </summary>
        public LibraryElementPathLink()
        {
            HmiLinkRefactorManager.Current.RegisterLink(this);
        }

        /// <summary>
        /// The wrappers are enumerated once. Subscriptions are built only after m_Children is set.
        /// </summary>
        public LibraryElementPathLink(IEnumerable<LibraryElementPathPart> wrappers, bool tryAutoResolve = false)
            : this()
        {
            m_TryAutoResolve = tryAutoResolve;

            var children = wrappers.ToArray();
            if (children.Length == 0)
                m_Children = null;
            else
            {
                m_Children = children;
            }

            UpdateSubscriptions();
        }

        /// <summary>
        /// Must run after every replacement of m_Children, or handlers stay on old parts. The last
        /// part gets OnReferencePropertyChanged and earlier parts get
        /// OnParentReferencePropertyChanged; both raise PathPreview only when NameIdentifier
        /// changes.
        /// </summary>
        protected void UpdateSubscriptions()
        {
            if (m_ChildSubscriptions != null)
            {
                for (int i = 0; i < m_ChildSubscriptions.Length; i++)
                {
                    var subscription = m_ChildSubscriptions[i];
                    subscription?.Dispose();
                    m_ChildSubscriptions[i] = null;
                }
            }

            if (m_Children == null)
            {
                m_ChildSubscriptions = null;
            }
            else
            {
                m_ChildSubscriptions = new IDisposable[m_Children.Length];
                for (int i = 0; i < m_Children.Length; i++)
                {
                    if (i == m_Children.Length - 1)
                        m_ChildSubscriptions[i] = m_Children[i].AddPropertyChangedHandler(OnReferencePropertyChanged, string.Empty);
                    else
                        m_ChildSubscriptions[i] = m_Children[i].AddPropertyChangedHandler(OnParentReferencePropertyChanged, string.Empty);
                }
            }
        }

        private void OnReferencePropertyChanged(LibraryElementPathPart obj, string propertyName)
        {
            if (propertyName.Equals(nameof(LibraryElementPathPart.NameIdentifier)))
            {
                RaisePropertyChanged(nameof(PathPreview));
            }
        }


        #region IHmiDeferredLink

        /// <summary>
        /// A deferred reference exists only for a single-part chain whose part is a
        /// LibraryElementPart; longer chains return null.
        /// </summary>
        IDeferredReference IHmiDeferredLink.Reference
        {
            get
            {
                if (m_Children != null && m_Children.Length == 1 && m_Children[0] is LibraryElementPathLinkParts.LibraryElementPart target)
                    return target.TargetReference;
                else
                    return null;
            }
        }
        #endregion

        #region IHmiPathLink (public)
        public override string PathPreview => FullPath.Value;
        public override string FullPathPreview => PathPreview;
        #endregion

        private void OnParentReferencePropertyChanged(LibraryElementPathPart obj, string propertyName)
        {
            if (propertyName.Equals(nameof(LibraryElementPathPart.NameIdentifier)))
            {
                RaisePropertyChanged(nameof(PathPreview));
            }
        }

        /// <summary>
        /// Does nothing unless auto-resolve is on and a target is given. It builds the function
        /// block's variable tree, finds the dialog item matching this link and turns that item back
        /// into a link. The new parts are adopted only if every one is an array index part or a
        /// library element part. Any miss leaves the link unchanged with auto-resolve still on, so
        /// a later call can retry.
        /// </summary>
        public void TryResolve(FunctionBlockType resolveTarget)
        {
            if (!m_TryAutoResolve || resolveTarget == null)
                return;

            var wrapper = VariableDialogManager.Current.BuildVariableTreeForFunctionBlock(resolveTarget, null);

            if (wrapper != null)
            {
                var preselected = SelectHmiVariableDialog.FindPreselected(this, wrapper.Children, out var nearest);

                if (preselected != null)
                {
                    var newLink = SelectHmiVariableDialog.GetHmiLinkFromDialogItem(preselected) as LibraryElementPathLink;
                    if (newLink != null)
                    {
                        bool isSuitePath = newLink.Children.All(ch => ch is LibraryElementPathLinkParts.ArrayIndexPart || ch is LibraryElementPathLinkParts.LibraryElementPart);

                        if (isSuitePath)
                        {
                            m_TryAutoResolve = false;
                            m_Children = newLink.Children.ToArray();
                            UpdateSubscriptions();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each part is cloned and the auto-resolve flag is kept. The copy registers and subscribes
        /// on its own through the constructor.
        /// </summary>
        public override object Clone()
        {
            return new LibraryElementPathLink(Children.Select(ch => ch.Clone() as LibraryElementPathPart), m_TryAutoResolve);
        }

        /// <summary>
        /// The attribute is written only when true, and ReadFrom defaults it to false, so a round
        /// trip keeps the flag.
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
            writer.WriteListOfAbstractObjects("http://dev.vendor.example/shark-ide-2", "References", Children);

            if (m_TryAutoResolve)
                writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "TryAutoResolve", true);
        }

        public override void ReadFrom(IReader reader)
        {
            // Objects in the list that are not LibraryElementPathPart are dropped.
            var children = reader.ReadListOfAbstractObjects("http://dev.vendor.example/shark-ide-2", "References")
                .OfType<LibraryElementPathPart>()
                .ToArray();

            if (children.Length != 0)
                m_Children = children;
            else
                m_Children = null;

            m_TryAutoResolve = reader.ReadValueAsAttribute("http://dev.vendor.example/shark-ide-2", "TryAutoResolve", false);

            UpdateSubscriptions();
        }

        /// <summary>
        /// XOR ignores order, so parts [a, b] and [b, a] hash alike even though Equals tells them
        /// apart.
        /// </summary>
        public override int GetHashCode()
        {
            if (m_Children == null || m_Children.Length == 0)
                return 0;

            var hash = m_Children[0].GetHashCode();
            for (int i = 1; i < m_Children.Length; i++)
                hash ^= m_Children[i].GetHashCode();

            return hash;
        }

        public override bool Equals(object obj)
        {
            var objLink = obj as LibraryElementPathLink;
            if (objLink != null)
            {
                // A null part list and an empty one count as equal; either never equals a
                // non-empty list.
                if (m_Children == null || m_Children.Length == 0 || objLink.m_Children == null || objLink.m_Children.Length == 0)
                    return (m_Children == null || m_Children.Length == 0) && (objLink.m_Children == null || objLink.m_Children.Length == 0);
                else
                {
                    if (m_Children.Length != objLink.m_Children.Length)
                        return false;

                    // Compares parts in order, each through its own EqualsImpl.
                    for (int i = 0; i < m_Children.Length; i++)
                    {
                        if (!m_Children[i].Equals(objLink.m_Children[i]))
                            return false;
                    }

                    return true;
                }
            }
            else
                return false;
        }
    }
}
