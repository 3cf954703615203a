/*
 * Holds shared, lazily built selector views for HMI editors and clears their selection whenever a
 * solution loads. The selectors cover function blocks sorted by name, programs, controller,
 * terminal and user-dataset items. TypeNodeSelector keeps a suggestion list of native types
 * followed by type-editor nodes that pass a predicate, and keeps it in step with the editor's
 * children collection. The suggestion views wrap either a native type or a type node, and the node
 * wrappers relay Name and Kind changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.Terminal.Base;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Views.Utility
{
    public static class SelectorViewFactoryHmi
    {

        /// <summary>
        /// Backs both UserDatasetSelector, which returns its value, and UserDatasetViewSelector,
        /// which is built from it through ToViewSelector.
        /// </summary>
        private static readonly Lazy<ISelectorView<Item>> s_UserDatasetSelector = SelectorViewFactory.CreateItem(item => item.IsItem<Item>("hmi_resources_user_dataset"));

        #region Selectors

        // The selectors of 419's factory the callers named as lazy ones it doesn't have, made from its own
        // (function blocks by name among the library elements, programs, controller and terminal items)
        public static readonly Lazy<ISelectorView<LibraryElementView>> FunctionBlockViewSelector = new Lazy<ISelectorView<RALROVO.SharkPLC.Compiler.STLib.LibraryElement>>(() =>
            SelectorViewFactory.CreateLibraryElement(x => x is RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType,
                Comparer<RALROVO.SharkPLC.Compiler.STLib.LibraryElement>.Create((a, b) => string.Compare(a.NameIdentifier.Value, b.NameIdentifier.Value, StringComparison.OrdinalIgnoreCase)))).ToViewSelector();
        /// <summary>
        /// The lambda reads the factory's ProgramViewSelector only when Value is first requested.
        /// </summary>
        public static readonly Lazy<ISelectorView<LibraryElementView>> ProgramViewSelector = new Lazy<ISelectorView<LibraryElementView>>(() => SelectorViewFactory.ProgramViewSelector);
        /// <summary>
        /// Selects items marked "controller"; the terminal selector below does the same for
        /// "terminal".
        /// </summary>
        public static readonly Lazy<ISelectorView<ItemView>> ControllerViewSelector = SelectorViewFactory.CreateItem(x => x.IsItem("controller")).ToViewSelector();
        public static readonly Lazy<ISelectorView<ItemView>> TerminalViewSelector = SelectorViewFactory.CreateItem(x => x.IsItem("terminal")).ToViewSelector();
        public static readonly Lazy<ISelectorView<ItemView>> UserDatasetViewSelector = s_UserDatasetSelector.ToViewSelector();

        #endregion

        /// <summary>
        /// Kept alive in a static field. On each solution load, on the UI thread, it clears the
        /// selection of only those selectors already created, so loading a solution never forces a
        /// lazy selector to be built.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_SolutionLoaded = SolutionEvents.SolutionLoadedEvent.Subscribe(
            item =>
            {
                if (FunctionBlockViewSelector.IsValueCreated)
                    FunctionBlockViewSelector.Value.SelectedItem = null;

                if (ProgramViewSelector.IsValueCreated)
                    ProgramViewSelector.Value.SelectedItem = null;

                if (ControllerViewSelector.IsValueCreated)
                    ControllerViewSelector.Value.SelectedItem = null;

                if (TerminalViewSelector.IsValueCreated)
                    TerminalViewSelector.Value.SelectedItem = null;

                if (UserDatasetViewSelector.IsValueCreated)
                    UserDatasetViewSelector.Value.SelectedItem = null;
            },
            ThreadOption.UIThread);

        /// <summary>
        /// Reading this creates the underlying user-dataset selector if it does not exist yet.
        /// </summary>
        public static ISelectorView<Item> UserDatasetSelector
        {
            get { return s_UserDatasetSelector.Value; }
        }

        public static TypeNodeSelector CreateTypeNode(TypeEditorView typeEditor, Func<TypeNodeView, bool> predicate, bool includeNativeTypes)
        {
            return new TypeNodeSelector(typeEditor, predicate, includeNativeTypes);
        }
    }

    /// <summary>
    /// m_Types holds native suggestions at indices below m_EditorTypesOffset and editor-node
    /// suggestions from that index on. The offset is fixed at construction, which keeps the native
    /// block untouched by every later change.
    /// </summary>
    public class TypeNodeSelector : SelectorView<TypeSuggestionView>
    {
        #region Members

        private readonly ObservableCollectionEx<TypeSuggestionView> m_Types;
        private readonly Func<TypeNodeView, bool> m_Predicate;
        private readonly int m_EditorTypesOffset;
        /// <summary>
        /// Handle returned when the handler is attached to the editor's children collection.
        /// </summary>
        private IDisposable m_TypeEditorChildrenCollectionChangedSubscription;

        #endregion

        #region Constructors

        /// <summary>
        /// Order matters here. Native types go in first, the offset is recorded, a synthetic Reset
        /// loads the current editor children, and only then is the handler attached and ItemsSource
        /// set. For example, with 5 native types the offset is 5, and an editor with 3 children of
        /// which 2 pass the predicate gives 7 items.
        /// </summary>
        public TypeNodeSelector(TypeEditorView typeEditor, Func<TypeNodeView, bool> predicate, bool includeNativeTypes)
            : base(TypeNodeToName)
        {
            m_Types = new ObservableCollectionEx<TypeSuggestionView>();

            m_Predicate = predicate;

            if (includeNativeTypes)
            {
                m_Types.AddRange(NativeTypeNode.NativeTypes.Select(nativeType => new NativeTypeSuggestionView(nativeType)));
            }

            m_EditorTypesOffset = m_Types.Count;

            // The Reset branch casts the source to IEnumerable<TypeNodeView>, so
            // typeEditor.Children must enumerate TypeNodeView items.
            OnTypeEditorChildrenChanged(typeEditor.Children, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));

            m_TypeEditorChildrenCollectionChangedSubscription = typeEditor.Children.AddCollectionChangedHandler(OnTypeEditorChildrenChanged);

            ItemsSource = m_Types;
        }

        #endregion

        #region Members

        /// <summary>
        /// Name projection handed to the base SelectorView.
        /// </summary>
        private static string TypeNodeToName(TypeSuggestionView node)
        {
            return node.Name;
        }

        /// <summary>
        /// Handles Remove, Replace, Add and Reset on the editor's children. Removals and additions
        /// touch only entries from m_EditorTypesOffset onward. Replace runs both the removal and
        /// the addition pass.
        /// </summary>
        private void OnTypeEditorChildrenChanged(System.Collections.Specialized.INotifyCollectionChanged source, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            if (args.OldItems != null)
            {
                if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove || args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
                {
                    for (int i=0; i<args.OldItems.Count; i++)
                    {
                        TypeNodeView item = args.OldItems[i] as TypeNodeView;
                        if (item != null)
                        {
                            // The search starts at the offset so native entries are never removed.
                            // Only the first suggestion wrapping the node is removed, and a node
                            // that never passed the predicate finds no match and changes nothing.
                            for (int j=m_EditorTypesOffset; j<m_Types.Count; j++)
                            {
                                TypeNodeSuggestionView typeSuggestionView = m_Types[j] as TypeNodeSuggestionView;
                                if (typeSuggestionView != null && typeSuggestionView.WrappedItem == item)
                                {
                                    m_Types.RemoveAt(j);
                                    break;
                                }
                            }
                            
                        }
                    }
                }
            }

            if (args.NewItems != null)
            {
                if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
                {
                    for (int i = 0; i < args.NewItems.Count; i++)
                    {
                        TypeNodeView item = args.NewItems[i] as TypeNodeView;
                        // The predicate is applied once, when a node arrives. Later changes to the
                        // node do not add or remove its suggestion.
                        if (item != null && m_Predicate(item))
                        {
                            // New suggestions are appended at the end, not at the node's position
                            // in the editor collection.
                            m_Types.Add(new TypeNodeSuggestionView(item));
                        }
                    }
                }
            }

            // Reset removes every editor entry from the end back to the offset, then rebuilds them
            // from the whole source filtered by the predicate.
            if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                while (m_Types.Count > m_EditorTypesOffset)
                {
                    m_Types.RemoveAt(m_Types.Count - 1);
                }

                m_Types.AddRange((source as IEnumerable<TypeNodeView>).Where(m_Predicate).Select(view => new TypeNodeSuggestionView(view)));
            }
        }

        #endregion
    }

    /// <summary>
    /// Common shape that the selector displays: a name and a type kind.
    /// </summary>
    public abstract class TypeSuggestionView : ViewModelBase
    {
        #region Properties

        public abstract string Name { get; }

        public abstract TypeKind Kind { get; }

        #endregion
    }

    public class NativeTypeSuggestionView : TypeSuggestionView
    {
        #region Members

        private NativeTypeNode m_WrappedItem;

        #endregion

        #region Properties

        public NativeTypeNode WrappedItem
        {
            get { return m_WrappedItem; }
        }

        public override string Name
        {
            get { return m_WrappedItem.Name; }
        }

        /// <summary>
        /// Native suggestions always report TypeKind.Native, whatever the wrapped node holds.
        /// </summary>
        public override TypeKind Kind
        {
            get { return TypeKind.Native; }
        }

        #endregion

        #region Constructors

        public NativeTypeSuggestionView(NativeTypeNode nativeType)
        {
            m_WrappedItem = nativeType;
        }

        #endregion
    }

    public class TypeNodeSuggestionView : TypeSuggestionView
    {
        #region Members

        private TypeNodeView m_WrappedItem;
        /// <summary>
        /// Keeps the property-changed handler on the wrapped node.
        /// </summary>
        private IDisposable m_WrappedItemPropertyChangedSubscription;

        #endregion

        #region Properties

        public TypeNodeView WrappedItem
        {
            get { return m_WrappedItem; }
        }

        public override string Name
        {
            get { return m_WrappedItem.Name; }
        }

        public override TypeKind Kind
        {
            get { return m_WrappedItem.Kind; }
        }

        #endregion

        #region Constructors

        public TypeNodeSuggestionView(TypeNodeView nodeView)
        {
            m_WrappedItem = nodeView;

            m_WrappedItemPropertyChangedSubscription = nodeView.AddPropertyChangedHandler(OnWrappedItemPropertyChanged);
        }

        /// <summary>
        /// Only Name and Kind are relayed, because they are the only values this wrapper exposes;
        /// other property changes on the node are ignored.
        /// </summary>
        private void OnWrappedItemPropertyChanged(TypeNodeView node, string propertyName)
        {
            switch (propertyName)
            {
                case "Name":
                    RaisePropertyChanged("Name");
                    break;
                case "Kind":
                    RaisePropertyChanged("Kind");
                    break;
            }
        }

        #endregion
    }
}
