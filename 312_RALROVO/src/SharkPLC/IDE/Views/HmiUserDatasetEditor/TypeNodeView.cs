/*
 * Represents one type definition as an editor row whose Parts list (members and the like) is
 * produced by an adapter chosen by the type's Kind. Both constructors run InitCommon, build the
 * context and parts through the adapter, and then reset m_PartsChanged, because adding the initial
 * parts goes through OnPartsChanged. Changing Kind swaps the adapter and rebuilds the context and
 * parts. Each part is registered in a name index with a subscription that forwards its change and
 * error state, and it is shown in the editor's flat view while this node is expanded. The node
 * also acts as the scope that rejects duplicate part names and duplicate member values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Microsoft.Practices.Composite.Presentation.Events;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.ApplicationModel.Definitions.Events;
using static RALROVO.Core.Gettext.GT;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor {
    public class TypeNodeView : TypeEditorBaseView, IEntryScopeProvider<ITypeEditorEntryView>, ICommandable {
        /// <summary>
        /// The three subscriptions are disposed and nulled in Dispose.
        /// </summary>
        private IDisposable? m_OnPartsCollectionChanged;
        private IDisposable? m_OnPartChanged;
        private IDisposable? m_TypeParametersContextChanged;
        private string m_Name;
        private TypeKind m_Kind;
        private TypeParametersContext? m_TypeContext;
        private bool m_ExpandAllowed;
        private bool m_IsExpanded;
        /// <summary>
        /// Set by every add or remove in Parts; it is one source of HasChange.
        /// </summary>
        private bool m_PartsChanged;
        /// <summary>
        /// Holds every current part together with its CreatePartSubscription handle;
        /// ValidateInScope uses it for name uniqueness.
        /// </summary>
        private NameIndex<ITypeEditorEntryView> m_NameIndex;

        /// <summary>
        /// A new, unsaved Struct with a translated default name and the adapter's default context
        /// and parts.
        /// </summary>
        public TypeNodeView() {
            InitCommon();
            m_Name = _("New");
            m_Kind = TypeKind.Struct;
            Adapter = TypeKindAdapters.GetAdapter(m_Kind);
            var (ctx, parts) = Adapter.CreateContextAndParts(null, null);
            m_TypeContext = ctx;
            // Each Add runs OnPartsChanged, which registers the part and sets m_PartsChanged; the
            // reset below undoes that flag so a fresh node does not count as changed.
            foreach (var p in parts) Parts.Add(p);
            UpdateSelectableLookup();
            m_PartsChanged = false;
        }

        public TypeNodeView(TypeNode source, bool supportsEditing) {
            InitCommon();
            m_Name = source.Name;
            m_Kind = source.TypeParameters.Kind;
            Adapter = TypeKindAdapters.GetAdapter(m_Kind);
            var (ctx, parts) = Adapter.InitializeContextAndParts(source);
            // The type-specific context is editable only when the caller allows editing.
            ctx.IsEditable = supportsEditing;
            m_TypeContext = ctx;
            foreach (var p in parts) Parts.Add(p);
            UpdateSelectableLookup();
            m_PartsChanged = false;
        }

        private void InitCommon() {
            m_Lookup = GlobalContext.LookupManager.GetLookup(this);
            m_NameIndex = new();
            ContextsList.Add(this);
            Parts = new ObservableCollectionImpl<ITypeEditorEntryView>();
            CommandList.AddRange(
                new RoutedCommandModel<object>(
                    HmiUserDatasetEditorCommands.AddPartEntry,
                    _ => {
                        // Expanding first means OnPartsChanged inserts the new part into the flat
                        // view when it is added.
                        IsExpanded = true; // this adds the new part as visual child (see flat view) 
                        var n = Adapter.CreateNewPartView();
                        Parts.Add(n);
                        // Validating immediately lets a clashing default name show its error
                        // through ValidateInScope at once.
                        n.Validate();
                    },
                    _ => ParentEditor.SupportsEditing && Adapter.CanHostParts)
            );
            // Must be hooked before the constructors add any parts, or those parts would not be
            // registered or parented.
            m_OnPartsCollectionChanged = Parts.AddCollectionChangedHandler(OnPartsChanged);

            // Listen for changes in the TypeParameters (type-specific) sub tree that may or may not implicate a change in the 
            // containing instance, e.g. changing array item type:
            m_TypeParametersContextChanged = ApplicationEvents.PropertyChangedEvent.Subscribe(
                _ => { HasChange = true; },
                ThreadOption.UIThread,
                args => args.Item1 == m_TypeContext
            );
        }

        public override string Name {
            get => m_Name;
            set => ChangeProperty(ref m_Name, value);
        }

        public TypeKind Kind {
            get => m_Kind;
            set => ChangeProperty(ref m_Kind, value);
        }

        public TypeParametersContext? TypeContext {
            get => m_TypeContext; // NOTE this is not a dependency-property. It gets set in the constructor and on a change of Kind
            set => ChangeProperty(ref m_TypeContext, value);
        }

        /// <summary>
        /// This aggregate and the two below are true when the node itself or any direct part is
        /// errored, changed or blocking; part notifications reach them through
        /// CreatePartSubscription.
        /// </summary>
        public override bool HasErrors {
            get => base.HasErrors || Parts.Any(p => p.HasErrors);
        }

        public override bool HasChange {
            get => base.HasChange || m_PartsChanged || Parts.Any(p => p.HasChange);
        }

        public override bool IsBlockingCommit {
            get => base.IsBlockingCommit || Parts.Any(p => p.IsBlockingCommit);
        }

        public override bool IsExpandable {
            // Derived from Parts.Count, which is why OnPartsChanged and a Kind change re-raise it.
            get => Parts.Count > 0;
        }

        public override bool ExpandAllowed {
            get => m_ExpandAllowed;
            set => ChangeProperty(ref m_ExpandAllowed, value);
        }

        public override bool IsExpanded {
            get => m_IsExpanded;
            set => ChangeProperty(ref m_IsExpanded, value);
        }

        public IObservableList<ITypeEditorEntryView> Parts { get; private set; }

        internal ITypeKindViewAdapter Adapter { get; set; }

        // IContainer
        public void TryDeletePart(ITypeEditorEntryView view) {
            Parts.Remove(view);
        }

        /// <summary>
        /// The adapter builds the type-specific parameters from this view's current state.
        /// </summary>
        public TypeNode MakeNode() {
            return new() {
                Name = Name,
                TypeParameters = Adapter.CreateParameters(this)
            };
        }

        // INotifyDataErrorInfo implementation:

        public override IReadOnlyList<ValidationError> ValidateProperty(string propertyName, object candidate) {
            // Name goes through the base checks, which include sibling uniqueness from the parent
            // scope; other properties have no node-level rules.
            if (propertyName == "Name") {
                return base.ValidateProperty(propertyName, candidate);
            }

            return Array.Empty<ValidationError>();
        }

        public override void AddSelfAndVisibleChildren(TypeEditorView root) {
            // The node's own row is added before the rows of its visible parts, recursing only
            // into parts that are themselves expanded; notifications are grouped until the block
            // ends.
            using (root.DeferNotifications()) {
                root.FlatView.Add(this);
                if (IsExpanded && Parts != null) {
                    foreach (var p in Parts) p.AddSelfAndVisibleChildren(root);
                }
            }
        }

        public override void RemoveSelfAndVisibleChildren(TypeEditorView root) {
            using (root.DeferNotifications()) {
                root.FlatView.Remove(this);
                if (IsExpanded && Parts != null) {
                    foreach (var p in Parts) p.RemoveSelfAndVisibleChildren(root);
                }
            }
        }

        public override void Delete() {
            ParentEditor?.Delete(this);
        }

        public override bool CanCopy() {
            // Requires an editable editor and a real adapter.
            return ParentEditor.SupportsEditing
                && Adapter != DummyKindViewAdapter.Instance; // NOTE cannot copy/cut invalid type references (won't serialize anyway).
        }

        public override RALROVO.Core.Persistence.Serialization.IRalrovoSerializable Copy() {
            if (!CanCopy()) { throw new InvalidOperationException(nameof(Copy)); }

            return new TypeNode() { Name = Name, TypeParameters = Adapter.CreateParameters(this) };
        }

        public override bool CanPaste(RALROVO.Core.Persistence.Serialization.IRalrovoSerializable o) {
            return ParentEditor.SupportsEditing
                && Adapter.CanHostParts
                && Adapter.CanCreatePartFor(o, this);
        }

        public override void Paste(RALROVO.Core.Persistence.Serialization.IRalrovoSerializable o) {
            if (!CanPaste(o)) { throw new InvalidOperationException(nameof(Paste)); }
            // Adding the new part registers it, sets its parent and shows it if the node is
            // expanded, all through OnPartsChanged.
            var newPart = Adapter.CreatePartFor(o, this);
            Parts.Add(newPart);
            newPart.Validate();
        }

        // IDisposable

        public override void Dispose() {
            // After the base class detaches the lookup and cell views, the parts are removed one
            // at a time from the end; each removal goes through OnPartsChanged.
            base.Dispose();
            m_NameIndex.Clear();
            while (Parts.Count > 0) { Parts.RemoveAt(Parts.Count - 1); }
            if (m_OnPartsCollectionChanged is not null) {
                m_OnPartsCollectionChanged.Dispose();
                m_OnPartsCollectionChanged = null;
            }
            if (m_OnPartChanged is not null) {
                m_OnPartChanged.Dispose();
                m_OnPartChanged = null;
            }
            if (m_TypeParametersContextChanged is not null) {
                m_TypeParametersContextChanged.Dispose();
                m_TypeParametersContextChanged = null;
            }
        }

        protected override void OnPropertyChanged(string? propertyName) {
            base.OnPropertyChanged(propertyName);
            TypeEditorView? editor;
            switch (propertyName) {
                case "Name":
                    // Sets the field directly and raises HasChange explicitly.
                    m_HasChange = true; RaisePropertyChanged(nameof(HasChange));
                    break;
                // Only the parts' rows are added or removed; the node's own row stays in the flat
                // view.
                case "IsExpanded":
                    editor = ParentEditor;
                    if (IsExpanded) {
                        foreach (var p in Parts) p.AddSelfAndVisibleChildren(editor);
                    }
                    else {
                        foreach (var p in Parts) p.RemoveSelfAndVisibleChildren(editor);
                    }
                    break;
                case "TypeContext":
                    UpdateSelectableLookup();
                    break;
                case "Kind":
                    m_HasChange = true;
                    // The new adapter receives the old context and parts; the old parts are then
                    // removed from the end and the returned ones added, each step going through
                    // OnPartsChanged.
                    Adapter = TypeKindAdapters.GetAdapter(Kind);
                    (m_TypeContext, var newParts) = Adapter.CreateContextAndParts(TypeContext, Parts);
                    while (Parts.Count > 0) { Parts.RemoveAt(Parts.Count - 1); }
                    Parts.AddRange(newParts);
                    RaisePropertyChanged(nameof(TypeContext));
                    RaisePropertyChanged(nameof(IsExpandable));
                    RaisePropertyChanged(nameof(HasChange));
                    break;
            }
        }

        /// <summary>
        /// New parts are registered, parented to this node and shown if expanded; removed parts are
        /// deregistered, disposed and hidden. A Reset carries no old items, so a Reset that leaves
        /// the list empty clears the index directly.
        /// </summary>
        private void OnPartsChanged(INotifyCollectionChanged changed, NotifyCollectionChangedEventArgs args) {
            m_PartsChanged = true;

            // The expansion state is read once and used for both added and removed items.
            var expanded = IsExpanded;
            TypeEditorView editor = ParentEditor;
            if (args.NewItems is not null) {
                foreach (var newItem in args.NewItems.OfType<ITypeEditorEntryView>()) {
                    m_NameIndex.Register(newItem, CreatePartSubscription);
                    newItem.ParentInfo.ParentSetter = this;
                    if (expanded) {
                        newItem.AddSelfAndVisibleChildren(editor);
                    }
                }
            }
            if (args.OldItems is not null) {
                foreach (var oldItem in args.OldItems.OfType<ITypeEditorEntryView>()) {
                    m_NameIndex.Deregister(oldItem);
                    oldItem.Dispose();
                    if (expanded) {
                        oldItem.RemoveSelfAndVisibleChildren(editor);
                    }
                }
            }
            if (args.Action == NotifyCollectionChangedAction.Reset && Parts.Count == 0) {
                m_NameIndex.Clear();
            }
            RaisePropertyChanged(nameof(IsExpandable));
            RaisePropertyChanged(nameof(HasChange));
            RaisePropertyChanged(nameof(HasErrors));
        }

        /// <summary>
        /// Forwards a part's HasChange, and its HasErrors together with IsBlockingCommit, as the
        /// same notifications on this node, so the aggregate getters are re-read.
        /// </summary>
        private IDisposable CreatePartSubscription(ITypeEditorEntryView part) {
            return part.AddPropertyChangedHandler(
                (_, name) => { // OnPartChanged
                    switch (name) {
                        case "HasChange":
                            RaisePropertyChanged(nameof(HasChange));
                            break;
                        case "HasErrors":
                            RaisePropertyChanged(nameof(HasErrors));
                            RaisePropertyChanged(nameof(IsBlockingCommit));
                            break;
                    }
                },
                nameof(HasChange),
                nameof(HasErrors),
                nameof(IsBlockingCommit)
            );
        }

        private void UpdateSelectableLookup() {
            var ctx = m_TypeContext; // A copy just in case a background thread nulls it.
            // With a context present, ISelectable is the pair {node, context}; otherwise it is the
            // node alone.
            m_Lookup.SetValue("ISelectable", m_TypeContext is not null ? new object[] { this, ctx } : this);
        }

        /// <summary>
        /// A name is rejected if the index holds another part with it. A "Value" candidate must be
        /// a boxed decimal for the cast and is compared with every other MemberView part: with
        /// members valued 0 and 1, setting a third member to 1 yields "State is not unique".
        /// </summary>
        public IReadOnlyList<ValidationError> ValidateInScope(ITypeEditorEntryView child, string propertyName, object candidateValue) {
            switch (propertyName) {
                case nameof(Name):
                    string candidateName = candidateValue as string ?? String.Empty;
                    if (m_NameIndex.IsNameTakenByOther(child, candidateName)) {
                        return new[] { new ValidationError() { IsBlockingCommit = true, Message = _("Name is not unique") }};
                    }
                    break;
                case "Value":
                {
                    var members = Parts.OfType<MemberView>().ToArray();
                    decimal candidate = (decimal)candidateValue;
                    for (int i = 0; i < members.Length; i++) {
                        var other = members[i];
                        if (other != child && candidate == other.Value) {
                            return new[] { new ValidationError() { IsBlockingCommit = true, Message = _("State is not unique") } };
                        }
                    }
                    break;
                }
            }
            return Array.Empty<ValidationError>();
        }
    }

    /// <summary>
    /// An error message plus a flag that blocks committing; ToString returns the message.
    /// </summary>
    public struct ValidationError {
        public string Message { get; set; }

        public bool IsBlockingCommit { get; set; }

        public override string ToString() => Message;
    }
}
