/*
 * Base for the rows of a type editor tree. Each row tracks a change flag, per-property validation
 * errors exposed through INotifyDataErrorInfo, and its order and depth in the tree. It also owns a
 * lookup that is attached to the editor's lookup only while the row is selected, and a lazily
 * created cache of cell view models that is disposed with the row. A Name change runs
 * ValidateProperty, which checks the name locally and then asks the nearest enclosing
 * IEntryScopeProvider for checks such as sibling uniqueness. The result is stored through
 * SetErrors, and RaiseErrorsChanged then announces it. Subclasses supply Name, flat-view insertion
 * and removal, and copy, paste and delete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Core.Extensions;

using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

using static RALROVO.Core.Gettext.GT;


namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor {

    public abstract class TypeEditorBaseView : ViewModelBase, ITypeEditorEntryView {
        protected bool m_HasChange;
        protected LookupBase m_Lookup;
        /// <summary>
        /// Created on the first GetCellView call and set back to null by CleanupCellViews, so null
        /// means nothing is cached yet or the row was disposed.
        /// </summary>
        protected Dictionary<object, IViewModel> m_CellViews;
        
        /// <summary>
        /// Keyed by property name. A key can hold an empty list after SetErrors filters out every
        /// message, which is why HasErrors tests list counts rather than key presence.
        /// </summary>
        protected Dictionary<string, IList<ValidationError>> m_DataErrors;

        protected TypeEditorBaseView() {
            ParentInfo = new ParentInfo<object>();
            // The shared counter is incremented atomically, so each row gets a number one higher
            // than the row constructed before it.
            AbsoluteOrder = Interlocked.Increment(ref TypeEditorView.AbsoluteOrderCounter);
            m_DataErrors = new Dictionary<string, IList<ValidationError>>();
        }

        // IDatasetEntryView implementation:
        public virtual bool HasChange {
            get => m_HasChange;
            set => ChangeProperty(ref m_HasChange, value);
        }

        /// <summary>
        /// True once any stored error of any property is blocking; with no errors stored it is
        /// false.
        /// </summary>
        public virtual bool IsBlockingCommit => m_DataErrors.SelectMany(pair => pair.Value).Any(err => err.IsBlockingCommit);

        public bool IsNameEditable => true;

        protected TypeEditorView ParentEditor => // ok, because all editor parts are created within (tree of) TypeEditorView
            this.GetPredecessor<TypeEditorView>();

        protected LookupBase EditorLookup
            => GlobalContext.LookupManager.GetLookup(ParentEditor);

        /// <summary>
        /// Stores errors only when there are some, so an empty result leaves earlier Name errors in
        /// place; OnPropertyChanged, by contrast, always replaces them.
        /// </summary>
        public virtual void Validate() {
            var errors = ValidateProperty("Name", Name);
            if (errors.Count > 0) {
                SetErrors("Name", errors);
            }
        }

        /// <summary>
        /// Only "Name" is checked; every other property yields an empty list. The reserved-name and
        /// invalid-name checks exclude each other, and scope errors are appended after them, so a
        /// reserved name that also collides with a sibling yields two errors.
        /// </summary>
        public virtual IReadOnlyList<ValidationError> ValidateProperty(string propertyName, object candidate) {
            if (propertyName == "Name") {
                // Name is valid, not reserved and unique amongst siblings
                var errors = new List<ValidationError>(3);
                // A null or non-string candidate is validated as the empty string.
                string newName = candidate as string ?? String.Empty;
                if (NativeTypeNode.IsNativeTypename(newName)) {
                    errors.Add(new() { IsBlockingCommit = true, Message = _("Name is reserved for a native type") });
                }
                else if (!SolutionRules.IsValidStName(newName)) {
                    errors.Add(new() { IsBlockingCommit = true, Message = _("Invalid name") });
                }

                // With no scope-providing ancestor, no scope errors are added.
                var additionalErrors = this.GetPredecessor<IEntryScopeProvider<ITypeEditorEntryView>>()?.ValidateInScope(this, propertyName, candidate) ?? Array.Empty<ValidationError>();
                if (additionalErrors.Count > 0) {
                    errors.AddRange(additionalErrors);
                }

                if (errors.Count > 0) {
                    return errors;
                }
            }

            return Array.Empty<ValidationError>();
        }

        // IViewModel implementation:
        
        public IParentInfo<object> ParentInfo { get; }

        public int AbsoluteOrder { get; }

        /// <summary>
        /// A root row, whose parent is not an ITreeOrder, has depth 0, its child has DepthStep, and
        /// a grandchild has 2 × DepthStep.
        /// </summary>
        public int Depth => 
            ParentInfo.Parent is ITreeOrder<object> parent ? (parent.Depth + TypeEditorView.DepthStep) : 0;

        // IExpandable implementation:

        public virtual bool IsExpandable => false;

        public virtual bool ExpandAllowed { get => false; set { } }

        public virtual bool IsExpanded { get => false; set { } }

        // ISelectable implementation:
        protected override void OnSelected() {
            // While the row is selected, its lookup is a child of the editor's lookup;
            // OnDeselected detaches it again.
            if (m_Lookup is { } lookup) {
                EditorLookup?.AddChild(lookup);
            }
        }

        protected override void OnDeselected() {
            if (m_Lookup is { } lookup) {
                EditorLookup?.RemoveChild(lookup);
            }
        }

        // ICellViewCache implementation:
        public IViewModel? GetCellView(object viewKey, Func<IViewModel?> cellViewFactory) {
            // Views cached here are disposed and dropped by Dispose through CleanupCellViews.
            m_CellViews ??= new Dictionary<object, IViewModel>();
            return m_CellViews.GetCreate(viewKey, cellViewFactory);
        }

        // IDeletable implementation:
        public bool CanDelete() => ParentEditor.SupportsEditing && EditingModes.Default.IsCurrent(); 

        // INotifyDataErrorInfo implementation:
        public virtual bool HasErrors {
            get { return m_DataErrors.Values.Any(e => e.Count > 0); }
        }

        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        public IEnumerable GetErrors(string? propertyName) {
            // A null or empty name, which is a request for entity-level errors, yields an empty
            // sequence.
            if (!String.IsNullOrEmpty(propertyName) &&
                m_DataErrors != null &&
                m_DataErrors.TryGetValue(propertyName, out var errors)) {
                return errors;
            }
            return Enumerable.Empty<ValidationError>();
        }

        protected void ClearErrors(string propertyName) {
            // ErrorsChanged fires only if an entry was actually removed.
            if (m_DataErrors.Remove(propertyName)) { RaiseErrorsChanged(propertyName); }
        }

        protected void SetErrors(string propertyName, IEnumerable<ValidationError>? errors) {
            if (errors == null) {
                ClearErrors(propertyName);
            }
            else {
                // Blank messages are dropped, but the key is kept and the event fires even when
                // nothing remains; a null argument removes the key instead.
                m_DataErrors[propertyName] = errors.Where(e => !String.IsNullOrWhiteSpace(e.Message)).ToList();
                RaiseErrorsChanged(propertyName);
            }
        }

        protected void ClearAllErrors(string propertyName) {
            // The keys are copied first so that each formerly errored property still gets its own
            // notification after the dictionary is emptied.
            var errorPropertyNames = m_DataErrors.Keys.ToList();
            m_DataErrors.Clear();
            foreach (var p in errorPropertyNames) { RaiseErrorsChanged(p); }
        }

        /// <summary>
        /// HasErrors and IsBlockingCommit are both derived from m_DataErrors, so every error change
        /// re-raises them too.
        /// </summary>
        private void RaiseErrorsChanged(string propertyName) {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            RaisePropertyChanged(nameof(HasErrors));
            RaisePropertyChanged(nameof(IsBlockingCommit));
        }

        // IDisposable
        public virtual void Dispose() {
            // Swaps the field to null and returns its previous value, so a repeated Dispose finds
            // null and does not detach the lookup a second time.
            if (Interlocked.CompareExchange(ref m_Lookup, null, m_Lookup) is { } lookup) {
                EditorLookup?.RemoveChild(lookup);
            }
            CleanupCellViews();
        }

        private void CleanupCellViews() {
            if (m_CellViews is null) { return; }
            // Only cached views that implement IDisposable are disposed; the rest are just
            // dropped.
            foreach (IDisposable a in m_CellViews.Values.OfType<IDisposable>()) {
                a.Dispose();
            }
            m_CellViews.Clear();
            m_CellViews = null;
        }

        /// <summary>
        /// Each Name change re-validates the name, replaces its errors and marks the row as
        /// changed.
        /// </summary>
        protected override void OnPropertyChanged(string? propertyName) {
            if (propertyName == "Name") {
                SetErrors("Name", ValidateProperty("Name", Name));
                HasChange = true;
            }
        }

        public abstract string Name { get; set; }

        public abstract void AddSelfAndVisibleChildren(TypeEditorView root);

        public abstract void RemoveSelfAndVisibleChildren(TypeEditorView root);

        public abstract bool CanCopy();

        public abstract RALROVO.Core.Persistence.Serialization.IRalrovoSerializable Copy();

        public abstract bool CanPaste(RALROVO.Core.Persistence.Serialization.IRalrovoSerializable o);

        public abstract void Paste(RALROVO.Core.Persistence.Serialization.IRalrovoSerializable o);

        public abstract void Delete();
    }
}
