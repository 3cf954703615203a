/*
 * Two view models for a parser editor's data points: a mapping view for one data point and a
 * collection view that holds the mapping views for a parent editor. The collection view builds one
 * dictionary of type selectors, keyed by communication value type, and shares it with every
 * mapping view it creates. A mapping view swaps its active selector when its communication value
 * type changes. Name edits land in NamePrototype, are checked against sibling and parent-scope
 * names, and only then are copied into Name. The collection view forwards Name changes and
 * HasErrors changes to the parent editor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;

using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Processors;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser; // VariableView, 419 keeps it there
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using STLibType = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class SimpleJPathMappingView: ViewModelBase, ILocallyCommandable, IChild<IViewModel>, IParentInfo<IViewModel>, INotifyDataErrorInfo, IActivableProxyTarget
    {
        /// <summary>
        /// Static, so every mapping view exposes the same list of communication value types.
        /// </summary>
        private static readonly DummyObservable<IOBinaryParsingBaseParameters.VariableType> m_CommValueTypes = DummyObservable<IOBinaryParsingBaseParameters.VariableType>.Create();

        private string m_Pattern;
        private int m_MatchId;

        /// <summary>
        /// Determines if this data point is new.
        /// </summary>
        public bool IsNew => m_DataPoint == null;
        
        /// <summary>
        /// Null for views built from a plain name; IsNew reads this, and it gates both the
        /// CommitType command and deletion in the collection view.
        /// </summary>
        private Item m_DataPoint;

        /// <summary>
        /// Gets the original missing data point as represented in the datapoint collection.
        /// </summary>
        public Item DataPoint => m_DataPoint;

        /// <summary>
        /// Written both by the Name setter and directly by NamePrototype validation, which commits
        /// only names that pass the checks.
        /// </summary>
        private string m_Name; 
        
        /// <summary>
        /// Gets or sets the name of the data point.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set { ChangeProperty(ref m_Name, value); }
        }

        /// <summary>
        /// The editable, not yet validated name; Name keeps the last accepted value while this may
        /// hold rejected text.
        /// </summary>
        private string m_NamePrototype;
        /// <summary>
        /// Gets or sets the name prototype of the data point
        /// </summary>
        public string NamePrototype
        {
            get { return m_NamePrototype; }
            set { ChangeProperty(ref m_NamePrototype, value); }
        }
        /// <summary>
        /// Gets or sets the pattern of the data point.
        /// </summary>
        public string Pattern
        {
            get { return m_Pattern; }
            set { ChangeProperty(ref m_Pattern, value); }
        }

        /// <summary>
        /// Gets or sets the matching of the pattern.
        /// </summary>
        public int MatchId
        {
            get { return m_MatchId; }
            set { ChangeProperty(ref m_MatchId, value); }
        }

        /// <summary>
        /// Used as the key into m_TypeSelectors to choose the active TypeSelector.
        /// </summary>
        private IOBinaryParsingBaseParameters.VariableType m_CommValueType;

        public IOBinaryParsingBaseParameters.VariableType CommValueType
        {
            get { return m_CommValueType; }
            set { ChangeProperty(ref m_CommValueType, value); }
        }

        public DummyObservable<IOBinaryParsingBaseParameters.VariableType> CommValueTypes => m_CommValueTypes;


        /// <summary>
        /// Gets or sets the type name of the data point.
        /// </summary>
        private string m_TypeString;
        public string TypeString
        {
            get { return m_TypeString; }
            set { ChangeProperty(ref m_TypeString, value); }
        }


        /// <summary>
        /// Supplied by the owning collection view and shared with its other mapping views; a type
        /// without an entry leaves TypeSelector null.
        /// </summary>
        private IDictionary<IOBinaryParsingBaseParameters.VariableType, ISelectorView<LibraryElementView>> m_TypeSelectors;

        private ISelectorView<LibraryElementView> m_TypeSelector;
        /// <summary>
        /// Gets or sets the type editor view for this instance.
        /// </summary>
        public ISelectorView<LibraryElementView> TypeSelector
        {
            get { return m_TypeSelector; }
            set { ChangeProperty(ref m_TypeSelector, value); }
        }

        /// <summary>
        /// Gets or sets the reference to the full type of this instance.
        /// </summary>
        public LibraryElementReference Type
        {
            get;
            private set;
        }

        /// <summary>
        /// Feeds HasErrors and the "Invalid type" entry that GetErrors reports for Type.
        /// </summary>
        private bool m_TypeError;
        /// <summary>
        /// Gets or sets the value indicating whether the input type is erroneous and should not be used.
        /// </summary>
        public bool TypeError
        {
            get { return m_TypeError; }
            set { ChangeProperty(ref m_TypeError, value); }
        }


        /// <summary>
        /// Gets or sets the formatter type string.
        /// </summary>
        private string m_FormatterType;
        public string FormatterType
        {
            get { return m_FormatterType; }
            set { ChangeProperty(ref m_FormatterType, value); }
        }

        private ISelectorView<string> m_FormatterTypeSelector;
        /// <summary>
        /// Gets or sets the selector for the formatter type.
        /// </summary>
        public ISelectorView<string> FormatterTypeSelector
        {
            get { return m_FormatterTypeSelector; }
            set { ChangeProperty(ref m_FormatterTypeSelector, value); }
        }


        /// <summary>
        /// Gets the proxy which provides activation callback support of a view which hosts only one selectable item.
        /// The proxy itself is tied to the activation of the ViewToken.
        /// </summary>
        public ActivableProxy SelectorActivationProxy { get; }

        /// <summary>
        /// Set through the explicit ParentSetter, which the collection view calls when a view is
        /// added.
        /// </summary>
        private IViewModel m_Parent;

        private string m_NameError;
        public string NameError
        {
            get { return m_NameError; }
            set { ChangeProperty(ref m_NameError, value); }
        }

        #region IChild3 Members

        IParentInfo<IViewModel> IChild<IViewModel>.ParentInfo => this;
        /// <summary>
        /// The cast throws InvalidCastException if the assigned parent is not an IViewModel.
        /// </summary>
        object IParentInfo<IViewModel>.ParentSetter { set { m_Parent = (IViewModel)value; } }
        IViewModel IParentInfo<IViewModel>.Parent => m_Parent;

        #endregion

        #region Constructors
        private SimpleJPathMappingView(string name,
            LibraryElementReference typeReference,
            IOBinaryParsingBaseParameters.VariableType commValueType,
            IDictionary<IOBinaryParsingBaseParameters.VariableType, ISelectorView<LibraryElementView>> typeSelectors)
        {
            // Assigned through the setter rather than the field, so the property change handling
            // runs.
            Name = name;

			Type = typeReference;
            // Shows the full name identifier of the type, or an empty string when no type
            // reference is given.
            m_TypeString = (typeReference != null ? ((RALROVO.SharkPLC.Compiler.Utilities.IIdentifier)typeReference.FullNameIdentifier).Value : string.Empty);
            
            m_CommValueType = commValueType;

            m_TypeSelectors = typeSelectors;
            // m_TypeSelectors must be stored before this lookup; if the comm value type has no
            // entry, m_TypeSelector stays null.
            m_TypeSelectors.TryGetValue(m_CommValueType, out m_TypeSelector);

            // The proxy targets this instance, so its activation reaches OnProxyActivated below.
            SelectorActivationProxy =  new ActivableProxy(this);

            // CommitType can execute only for new data points. It prefers the item chosen in the
            // selector; with nothing chosen it takes the typed filter text and resolves it, e.g.
            // typing INT without selecting gives TypeString "INT" and Type = FindType("INT").
            CommandList.Add(new RoutedCommandModel<object>(
	            ProcessorTemplateEditorCommands.CommitType,
	            x => {
					var selectedType = ProcessorTemplateEditorDialog.FindSelectedView<LibraryElementView>(TypeSelector);
		            if (selectedType != null)
		            {
			            Type = selectedType.WrappedItem;
			            TypeString = selectedType.Name;
		            }
					else
		            {
			            TypeString = TypeSelector.FilterText;
			            Type = ProcessorTemplateEditorDialog.FindType(TypeString);
		            }
	            }, x => IsNew));
        }
        
        /// <summary>
        /// Creates a new instance of the <see cref="SimpleJPathMappingView"/> class.
        /// </summary>
        /// <param name="dp">Input data point from which this view is generated.</param>
        /// <param name="typeSelectors">DI: All compatible type selectors.</param>
        public SimpleJPathMappingView(Item dp, IDictionary<IOBinaryParsingBaseParameters.VariableType, ISelectorView<LibraryElementView>> typeSelectors)
            : this(dp.GetName(),
                  DataPointProperties.TypeProperty.Get(dp),
                  DataPointProperties.CommValueTypeProperty.Get(dp),
                  typeSelectors)
        {
            // Set after the chained constructor runs, which marks the view as an existing data
            // point.
            m_DataPoint = dp;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="SimpleJPathMappingView"/> class.
        /// </summary>
        /// <param name="name">Input name from which this view is generated.</param>
        /// <param name="typeSelectors">DI: All compatible type selectors.</param>
        public SimpleJPathMappingView(string name, IDictionary<IOBinaryParsingBaseParameters.VariableType, ISelectorView<LibraryElementView>> typeSelectors)
            : this(name,
            ElementaryType.Bool.GetRef(),
            IOBinaryParsingBaseParameters.VariableType.Bit,
            typeSelectors)
        {
            // New data points start as a Bool type with Bit comm value type, which matches the Bit
            // entry built by CreateSelectors.
            m_DataPoint = null;
        }

        #endregion

        /// <summary>
        /// The base call runs first, so listeners see the change before the dependent properties
        /// below are updated.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                // A new comm value type replaces the active selector with the matching entry, or
                // with null when none exists.
                case nameof(CommValueType):
                    ISelectorView<LibraryElementView> selector;
                    if (!m_TypeSelectors.TryGetValue(CommValueType, out selector))
                    {
                        selector = null;
                    }
                    TypeSelector = selector;
                    break;

                case nameof(NamePrototype):
                    {
                        string actualName = NamePrototype;
                        // Item1 tells whether the name is valid, and Item2 holds the error message
                        // when it is not.
                        Tuple<bool, string> result = SolutionRules.ValidateName(null, actualName);

                        // Check name within parent device

                        SimpleJPathParserEditorView parentEditor = this.GetPredecessor<SimpleJPathParserEditorView>();
                        // The duplicate check ignores this mapping itself, so re-entering a view's
                        // own name is not reported as a clash.
                        if (result.Item1 && parentEditor != null && parentEditor.TryGetDataPointFromName(actualName, out SimpleJPathMappingView mapping) && mapping != this)
                            result = Tuple.Create(false, RALROVO.Core.Gettext.GT._("Name is already in use"));

                        ProcessorTemplateEditorDialog parentProcessor = this.GetPredecessor<ProcessorTemplateEditorDialog>();
                        // Names are also checked against the enclosing processor's scope, but only
                        // when the earlier checks passed.
                        if (result.Item1 && parentProcessor != null && parentProcessor.IsNameInParentScope(actualName))
                            result = Tuple.Create(false, RALROVO.Core.Gettext.GT._("Name is already used in parent device"));


                        if (result.Item1)
                        {
                            // Only a valid name reaches Name, raised under its own property name;
                            // on failure Name keeps its previous value and only NameError changes.
                            this.ChangeProperty(ref m_Name, actualName, nameof(Name));
                            NameError = null;
                        }
                        else
                        {
                            NameError = result.Item2;
                        }
                        break;
                    }

                case nameof(Name):
                    // Mirrors an accepted or programmatic Name back into the editable prototype by
                    // writing the field directly.
                    this.ChangeProperty(ref m_NamePrototype, Name, nameof(NamePrototype));
                    break;

                case nameof(NameError):
                case nameof(TypeError):
                    // HasErrors is computed from these two properties, so its change has to be
                    // raised explicitly.
                    RaisePropertyChanged(nameof(HasErrors));
                    break;
            }
        }
        
        #region INotifyDataErrorInfo Members

        /// <summary>
        /// Name errors are reported under NamePrototype because that is the property the user
        /// edits; properties not handled here yield no errors.
        /// </summary>
        IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName)
        {
            // Inline validators
            switch (propertyName)
            {
                case nameof(NamePrototype):
                    if (!string.IsNullOrEmpty(NameError))
                        yield return NameError;
                    break;

                case nameof(Type):
                    if (TypeError)
                        yield return RALROVO.Core.Gettext.GT._("Invalid type");
                    break;


            }
        }

        /// <summary>
        /// Name errors count only when NameError holds non-whitespace text.
        /// </summary>
        public bool HasErrors => TypeError || !string.IsNullOrWhiteSpace(NameError);

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        #endregion

        #region IActivableProxyTarget Members

        void IActivableProxyTarget.OnProxyDeactivated(ActivableProxy sender)
        {
        }

        /// <summary>
        /// Reacts only to this view's own proxy. It clears any previous selection and puts the
        /// current TypeString into the filter, so the selector opens on the type already in use.
        /// </summary>
        void IActivableProxyTarget.OnProxyActivated(ActivableProxy sender)
        {
            if (sender != SelectorActivationProxy)
                return;

            var selector = TypeSelector;
            if (selector != null)
            {
                selector.SelectedItemsList.Clear();
                selector.SelectedItem = null;
                selector.FilterText = TypeString;
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds the mapping views for a parent editor, wires their change events to it, and provides
    /// the add, link and delete commands.
    /// </summary>
    public class SimpleJPathParserDataPointsView: ViewModelBase, ILocallyCommandable, IFocusable, IDisposable, IChild<SimpleJPathParserEditorView>, IParentInfo<SimpleJPathParserEditorView>
    {
        /// <summary>
        /// Also assigned via ParentSetter; every command and event forward goes to this editor.
        /// </summary>
        private SimpleJPathParserEditorView m_Parent; // in the logical tree!

        
        /// <summary>
        /// Gets the collection of missing data points.
        /// </summary>
        private ObservableCollectionEx<SimpleJPathMappingView> m_DataPoints;
        public ObservableCollectionEx<SimpleJPathMappingView> DataPoints => m_DataPoints;

        /// <summary>
        /// A single dictionary shared by every mapping view in this collection, so views of the
        /// same comm value type use the same selector.
        /// </summary>
        private Dictionary<IOBinaryParsingBaseParameters.VariableType, ISelectorView<LibraryElementView>> m_TypeSelectors;

        #region IChild3 Members

        IParentInfo<SimpleJPathParserEditorView> IChild<SimpleJPathParserEditorView>.ParentInfo => this;
        SimpleJPathParserEditorView IParentInfo<SimpleJPathParserEditorView>.Parent => m_Parent;
        object IParentInfo<SimpleJPathParserEditorView>.ParentSetter { set { m_Parent = (SimpleJPathParserEditorView)value; } }

        #endregion

        public SimpleJPathParserDataPointsView(SimpleJPathTemplate pattern,
            Item[] dataPoints,
            SimpleJPathParserEditorView parent)
        {
            // Must be set before CreateSelectors, because the predecessor lookup for the protocol
            // starts from this view.
            m_Parent = parent;

            // Create data point collection
            m_TypeSelectors = CreateSelectors(ProcessorTemplateEditorDialog.ResolveProtocol(this.GetPredecessor<ProcessorTemplateEditorDialog>()));
            m_DataPoints = new ObservableCollectionEx<SimpleJPathMappingView>();
            foreach (var dp in dataPoints)
            {
                // Views built here are given their parent and handler directly, because the
                // collection-changed handler is not subscribed until after the loop.
                var view = new SimpleJPathMappingView(dp, m_TypeSelectors);
                ((IParentInfo<IViewModel>)view).ParentSetter = this;
                view.PropertyChanged += OnDataPointViewPropertyChanged;
                m_DataPoints.Add(view);
            }
            // From here on, views added to or removed from the collection are wired or unwired by
            // OnDataPointViewsCollecitonChanged.
            m_DataPoints.CollectionChanged += OnDataPointViewsCollecitonChanged;

			CommandList.AddRange(new ICommand[] {
				new RoutedCommandModel<object>(
					ProcessorTemplateEditorCommands.AddDataPoint,
					arg =>
					{
						// Without an enclosing processor dialog no name can be chosen, so the add
						// does nothing.
						var parentDlg = this.GetPredecessor<ProcessorTemplateEditorDialog>();
						if (parentDlg == null)
							return;

						// Picks a new name built from "IO" that avoids every existing name; null
						// names count as empty strings.
						string newName = parentDlg.DetermineNonCollidingNewName("IO", m_DataPoints.Select(v => v.Name ?? string.Empty));
						// The collection-changed handler gives the new view its parent and
						// subscribes to its changes.
						m_DataPoints.Add(new SimpleJPathMappingView(newName, m_TypeSelectors));

                        // The parent editor is refreshed after the add so that names and results
                        // include the new data point.
                        m_Parent.InvalidateDataPointNames();
                        m_Parent.RefreshResults();
					},
					arg => true),

				new RoutedCommandModel<object>(
					ProcessorTemplateEditorCommands.LinkDatapoint,
					arg =>
					{
						// An int argument links the data point at that index, and an index out of
						// range is ignored; any other argument links every selected data point.
						if (arg is int)
						{
							int index = (int)arg;
							if (index >= 0 && index < m_DataPoints.Count)
							{
								m_Parent.LinkDataPoint(m_DataPoints[index]);
							}

						}
						else
						{
							foreach (var dp in m_DataPoints.Where(v => v.IsSelected))
							{
								m_Parent.LinkDataPoint(dp);
							}
						}
					},
					arg =>
					{
						// Enabled for any int argument, or when at least one data point is
						// selected.
						return (arg is int) || m_DataPoints.Any(v => v.IsSelected);
					}),

				new RoutedCommandModel<object>(
					BaseCommands.Delete,
					arg =>
					{
						// Only data points created in this editor (IsNew) are removed; existing
						// ones and non-int arguments are ignored.
						if (arg is int)
						{
							int index = (int)arg;
							if (index >= 0 && index < m_DataPoints.Count)
							{
								SimpleJPathMappingView dp = m_DataPoints[index];
								if (dp.IsNew)
									m_DataPoints.Remove(dp);
							}
						}
					},
					arg =>
					{
						// Mirrors the execute rule, so Delete is enabled only for an in-range
						// index that points at a new data point.
						if (arg is int)
						{
							int index = (int)arg;
							if (index >= 0 && index < m_DataPoints.Count)
							{
								SimpleJPathMappingView dp = m_DataPoints[index];
								return dp.IsNew;
							}
						}
						return false;
					}) });

        }

		/// <summary>
		/// Only Bit and BuiltIn get selectors: Bit lists library types that are boolean variable
		/// types, and BuiltIn lists the types the parent protocol supports. Both are ordered by
		/// LibraryElementTypePriorityNameComparer.
		/// </summary>
		private Dictionary<IOBinaryParsingBaseParameters.VariableType, ISelectorView<LibraryElementView>> CreateSelectors(Protocol parentProtocol)
		{
			return new Dictionary<IOBinaryParsingBaseParameters.VariableType, ISelectorView<LibraryElementView>>()
				{
					{
						IOBinaryParsingBaseParameters.VariableType.Bit, SelectorViewFactory.CreateLibraryElement(el => el is STLibType && ((STLibType)el).IsBoolVariableType(), LibraryElementTypePriorityNameComparer.Instance).ToViewSelector().Value
					},
					{
						IOBinaryParsingBaseParameters.VariableType.BuiltIn, SelectorViewFactory.CreateLibraryElement(el => el is STLibType && parentProtocol.IsSupportedDataType((STLibType)el), LibraryElementTypePriorityNameComparer.Instance).ToViewSelector().Value
					}
				};
		}

		#region Private methods

		/// <summary>
		/// A Name change is passed to the parent editor so it can update the data point name, and a
		/// HasErrors change makes it refresh results.
		/// </summary>
		private void OnDataPointViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SimpleJPathMappingView.Name):
                    m_Parent.UpdateDataPointName(sender as SimpleJPathMappingView);
                    break;

                case nameof(SimpleJPathMappingView.HasErrors):
	                m_Parent.RefreshResults();
	                break;
            }
        }

        private void OnDataPointViewsCollecitonChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Replace counts as both an add and a remove, so new items are wired here and old
            // items are unwired below.
            if ((e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add) ||
                (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace))
            {
                if (e.NewItems != null)
                {
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        var item = e.NewItems[i] as SimpleJPathMappingView;
                        if (item != null)
                        {
                            ((IParentInfo<IViewModel>)item).ParentSetter = this;

                            item.PropertyChanged += OnDataPointViewPropertyChanged;
                        }
                    }
                }
            }

            // Removed views are unsubscribed so they no longer forward changes to the parent.
            if ((e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove) ||
                (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace))
            {
                if (e.OldItems != null)
                {
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        var item = e.OldItems[i] as SimpleJPathMappingView;
                        if (item != null)
                        {
                            item.PropertyChanged -= OnDataPointViewPropertyChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the collection handler first, then unsubscribes every view still in the
        /// collection.
        /// </summary>
        public void Dispose()
        {
            m_DataPoints.CollectionChanged -= OnDataPointViewsCollecitonChanged;

            foreach (var dp in m_DataPoints)
            {
                dp.PropertyChanged -= OnDataPointViewPropertyChanged;
            }
        }
        #endregion
    }
}
