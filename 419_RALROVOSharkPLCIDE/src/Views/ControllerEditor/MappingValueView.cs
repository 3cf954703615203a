/*
 * Edits a string-list property of an Item as a list of library element references, and ties the
 * first mapped element into the lookup context while the editor has focus. Two lazies hold the
 * state. The mapping list view is built from the property on first access and writes back through
 * CommitMapping. The lookup is created on first access and registers this view as its first
 * context entry. Edits flow list to property through CommitMapping, while external property
 * changes flow back through OnWrappedItemPropertyChanged and UpdateMapping. OnFocused attaches the
 * lookup under the nearest MappingEditor's lookup, and OnUnfocused or OnDetached removes it once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Views.CodeModel;

using ICommand = System.Windows.Input.ICommand;

namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{

    public class MappingValueView
        : ModelViewModel<Item>, IFocusable
        , IGuiContextProvider, IChild<IViewModel>
        , IAdapterBindingAware
        , ICommandable, IDeferredCommands
    {
        private Lazy<StringListView<LibraryElementView, LibraryElementView>> m_MappingView;
        private Lazy<ApplicationModel.Lookup.LookupBase> m_Lookup;
        /// <summary>
        /// Set only during CommitMapping, so a change notification raised by writing the property
        /// does not rebuild the list being edited.
        /// </summary>
        private bool m_SuppressUpdate;
        /// <summary>
        /// True while this view's lookup is attached as a child of the parent MappingEditor's
        /// lookup. OnDetached uses it to remove the lookup only once.
        /// </summary>
        private bool m_ClenupParentLookup;

        public PropertyDefinitionBase<IEnumerable<string>> MappingProperty { get; private set; }

        /// <summary>
        /// The first stored entry as a library element, or null when the property has no entries.
        /// </summary>
        public LibraryElementView Value
        {
            get
            {
                return
                    WrappedItem.Get(MappingProperty)
                        .Select(x => new LibraryElementView(LibraryElementReference.Create(x)))
                        .FirstOrDefault();
            }
        }

        /// <summary>
        /// A fresh single-property editor is generated on each read.
        /// </summary>
        public IViewModel ValueEditor
        {
            get
            {
                return SimplePropertyGrid.GenerateSingle(base.WrappedItem, base.WrappedItem, MappingProperty);
            }
        }

        /// <summary>
        /// Reading this forces creation of the mapping view. It is null when the list has no
        /// entries.
        /// </summary>
        public StringView<LibraryElementView> MappingViewSingle
        {
            get
            {
                return MappingView.Children.FirstOrDefault();
            }
        }

        public StringListView<LibraryElementView, LibraryElementView> MappingView
        {
            get
            {
                return m_MappingView.Value;
            }
        }

        public MappingValueView(IViewModel parent, Item model, PropertyDefinitionBase<IEnumerable<string>> property)
            : base("", model)
        {
            ParentInfo = new ParentInfo<IViewModel>() { Parent = parent };
            MappingProperty = property;

            m_MappingView = new Lazy<StringListView<LibraryElementView, LibraryElementView>>(() =>
            {
                var result = 
                    CreateMappingView(
                        CommitMapping, 
                        () => MappingProperty.Get(WrappedItem));
                result.ParentInfo.ParentSetter = this;

                return result;
            });

            m_Lookup = new Lazy<ApplicationModel.Lookup.LookupBase>(() =>
            {
                // Adds this view as the first context entry before the lookup is obtained.
                // UpdateContext relies on index 0 being this view.
                ContextsList.Add(this);
                return GlobalContext.LookupManager.GetLookup(this);
            });
        }

        /// <summary>
        /// Rebuilds every child from the stored strings. Each child shows FullNamePlain, parses
        /// edited text back into a reference, and commits through CommitMapping.
        /// </summary>
        private void UpdateMapping()
        {
            MappingView.Children.Clear();
            MappingView.Children.AddRange(
                MappingProperty.Get(WrappedItem)
                    .Select(x => StringView.Create(
                        new LibraryElementView(LibraryElementReference.Create(x)),
                        l => l.FullNamePlain,
                        l => new LibraryElementView(LibraryElementReference.Create(l)),
                        () => CommitMapping())
                    ));

            UpdateContext();
        }

        private void CommitMapping()
        {
            m_SuppressUpdate = true;
            // Stores the escaped full names of all children in their current order, replacing the
            // whole property value.
            MappingProperty.Set(
                WrappedItem,
                    MappingView.Children
                        .Select(x => x.WrappedItem.WrappedItem.FullNameEscaped)
                        .ToArray()
            );

            UpdateContext();

            m_SuppressUpdate = false;
        }

        /// <summary>
        /// Runs only after the lookup exists, because only then is this view at index 0. The list
        /// is reset to this view plus the first mapped element, if any. For example, [view, old]
        /// becomes [view, first], or just [view] when the mapping is empty.
        /// </summary>
        private void UpdateContext()
        {
            if (m_Lookup.IsValueCreated)
            {
                if (ContextsList.Count > 1)
                    ContextsList.RemoveAt(1);
                if (MappingViewSingle != null)
                    ContextsList.Add(MappingViewSingle.WrappedItem.WrappedItem);
            }
        }

        private StringListView<LibraryElementView, LibraryElementView> CreateMappingView(
            Action commitChange,
            Func<IEnumerable<string>> originalValueProvider)
        {
            return
                StringListViewFactory.CreateLibraryStringListView(
                    SelectorViewFactory.GlobalVariableViewSelector,
                    commitChange,
                    () => originalValueProvider()
                        .Select(x => LibraryElementReference.Create(x))
                        .ToArray());
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            if (m_SuppressUpdate)
                return;

            // Other properties are ignored. A mapping change rebuilds the list and notifies all
            // three bound properties.
            if (propertyName == MappingProperty.Name)
            {
                UpdateMapping();
                RaisePropertyChanged("Value");

                RaisePropertyChanged("MappingView");
                RaisePropertyChanged("MappingViewSingle");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            MappingEditor parent = this.GetPredecessor<MappingEditor>();
            if (parent != null)
            {
                // Reading Value creates the lookup, adding this view to the contexts, before
                // UpdateContext runs, so the current element is included.
                ApplicationModel.Lookup.LookupBase lookup = m_Lookup.Value;

                UpdateContext();

                GlobalContext.LookupManager.GetLookup(parent).AddChild(lookup);

                m_ClenupParentLookup = true;
            }
        }

        /// <summary>
        /// Instantiates the commands assigned to this view's definition, keeping only those that
        /// are ICommand.
        /// </summary>
        IEnumerable<ICommand> IDeferredCommands.GenerateCommands()
        {
            return 
                DefinitionManager.Current
                    .GetDefinition(this).AssignedCommands
                    .Select(x => x.GetCommandInstance(this))
                    .OfType<ICommand>();
        }

        /// <summary>
        /// Losing focus detaches the lookup exactly as OnDetached does.
        /// </summary>
        protected override void OnUnfocused()
        {
            OnDetached();
        }

        #region IChild<IViewModel> implementation

        public IParentInfo<IViewModel> ParentInfo { get; private set; }

        public void OnAttached()
        {

        }

        public void OnDetached()
        {
            // There is nothing to undo if the lookup was never created or was never attached in
            // OnFocused.
            if (!m_Lookup.IsValueCreated)
                return;

            if (!m_ClenupParentLookup)
                return;

            MappingEditor parent = this.GetPredecessor<MappingEditor>();
            if (parent != null)
            {
                GlobalContext.LookupManager.GetLookup(parent)
                    .RemoveChild(m_Lookup.Value);
            }

            // Cleared even when no MappingEditor is found, so later calls return early.
            m_ClenupParentLookup = false;
        }

        #endregion
    }
}
