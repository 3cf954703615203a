/*
 * Backs one editable text-formatter mapping entry in a dialog: its name, pattern, offset,
 * communication value type and library type, either for an existing data point Item or for a new
 * one. Name edits go through NamePrototype, which OnPropertyChanged checks against the naming
 * rules, the enclosing TextFormatterEditorView and the ProcessorTemplateEditorDialog before
 * copying it into Name. Errors surface through INotifyDataErrorInfo. Changing CommValueType swaps
 * in the matching type selector from a caller-supplied dictionary. The CommitType command and
 * proxy activation move the type text between this object and that selector.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Behavior;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser; // VariableView, 419 keeps it there
using VariableType = RALROVO.SharkPLC.ExecutableImage.IOBinaryParsingBaseParameters.VariableType;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class TextFormatterMappingView
        : ViewModelBase, IChild<IViewModel>, IParentInfo<IViewModel>, ILocallyCommandable, IActivableProxyTarget, INotifyDataErrorInfo
    {
        /// <summary>
        /// True only for mappings built by the name-only constructor, because the Item constructor
        /// stores its data point. The CommitType command is enabled only while this holds.
        /// </summary>
        public bool                                                                                        IsNew
        {
            get { return DataPoint == null; }
        }

        public Item                                                                                        DataPoint
        {
            get { return m_DataPoint; }
        }

        public string                                                                                      Name
        {
            get { return m_Name; }
            // Setting Name through the property also copies it into NamePrototype via
            // OnPropertyChanged. Validation runs only on NamePrototype, not here.
            set { ChangeProperty(ref m_Name, value,              "Name"); }
        }

        public string                                                                                      NamePrototype
        {
            get { return m_NamePrototype; }
            // Entry point for editing the name. Each change is validated in OnPropertyChanged, and
            // only a valid value reaches Name, so Name keeps the last accepted text while
            // NameError describes the rejection.
            set { ChangeProperty(ref m_NamePrototype, value,              "NamePrototype"); }
        }

        public string                                                                                      Pattern
        {
            get { return m_Pattern; }
            set { ChangeProperty(ref m_Pattern, value,           "Pattern"); }
        }

        /// <summary>
        /// Backed by m_MatchId; despite the different names, the property and the field hold the
        /// same value.
        /// </summary>
        public int                                                                                         Offset
        
        {
            get { return m_MatchId; }
            set { ChangeProperty(ref m_MatchId, value, "Offset"); }
        }


        /// <summary>
        /// Setting this through the property replaces TypeSelector with the selector registered for
        /// the new value, or with null when the dictionary has no entry for it.
        /// </summary>
        public VariableType                                                                                CommValueType
        {
            get { return m_CommValueType; }
            set {  ChangeProperty(ref m_CommValueType, value,    "CommValueType"); }
        }


        public DummyObservable<VariableType>                                                               CommValueTypes
        {
            get { return m_CommValueTypes; }
        }

        public string                                                                                      TypeString
        {
            get { return m_TypeString; }
            set { ChangeProperty(ref m_TypeString, value,        "TypeString"); }
        }

        public ISelectorView<LibraryElementView>                                                           TypeSelector
        {
            get { return m_TypeSelector; }
            set { ChangeProperty(ref m_TypeSelector, value,      "TypeSelector"); }
        }

        /// <summary>
        /// Set only in the constructor and by the CommitType command. The private setter raises no
        /// change notification, unlike TypeString, which is updated next to it.
        /// </summary>
        public LibraryElementReference                                                                     Type
        {
            get;
            private set;
        }

        public bool                                                                                          TypeError
        {
            get { return m_TypeError; }
            set { ChangeProperty(ref m_TypeError, value,         "TypeError"); }
        }

        bool                                                                                             m_TypeError;

        public ActivableProxy                                                                                SelectorActivationProxy
        {
            get;
        }

        public string                                                                                      NameError
        {
            get { return m_NameError; }
            set { ChangeProperty(ref m_NameError, value,          "NameError"); }
        }


        IParentInfo<IViewModel>                                                                          IChild<IViewModel>.ParentInfo
        {
            // The object serves as its own parent info: it receives its parent through
            // ParentSetter and exposes it through Parent.
            get { return this; }
        }

        object                                                                                           IParentInfo<IViewModel>.ParentSetter
        {
            // Throws InvalidCastException if the value is not an IViewModel.
            set { m_Parent = (IViewModel)value; }
        }

        IViewModel                                                                                       IParentInfo<IViewModel>.Parent
        {
            get { return m_Parent; }
        }


        /// <summary>
        /// True when TypeError is set or NameError holds non-blank text. It is recomputed on each
        /// read and announced by OnPropertyChanged whenever either source changes.
        /// </summary>
        public bool                                                                                        HasErrors
        {
            get
            { return TypeError || !string.IsNullOrWhiteSpace( NameError );}
        }


        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        static DummyObservable<VariableType>                                                             m_CommValueTypes;

        string                                                                                           m_Pattern;
        int                                                                                              m_MatchId;
        Item                                                                                             m_DataPoint;
        string                                                                                           m_Name;
        VariableType                                                                                     m_CommValueType;
        /// <summary>
        /// Lookup from communication value type to its type selector, supplied by the caller. This
        /// class only reads entries from it and never adds any.
        /// </summary>
        IDictionary<VariableType, ISelectorView<LibraryElementView>>                                     m_TypeSelectors;
        ISelectorView<LibraryElementView>                                                                m_TypeSelector;
        string                                                                                           m_TypeString;
        IViewModel                                                                                       m_Parent;
        string                                                                                           m_NameError;
        string                                                                                           m_NamePrototype;


        /// <summary>
        /// Common initialiser for both public constructors. CommValueType and TypeString are
        /// written to their fields directly, so no property logic runs for them. The initial
        /// TypeSelector is therefore fetched explicitly with TryGetValue, which leaves it null when
        /// the value type has no selector. Name, by contrast, goes through its property, which also
        /// seeds NamePrototype.
        /// </summary>
        TextFormatterMappingView( string                                                                                      name,
                                  LibraryElementReference                                                                     typeReference,
                                  VariableType                                                            commValueType,
                                  IDictionary<VariableType, ISelectorView<LibraryElementView>>            typeSelectors )
        {
            Name             = name;
            Type             = typeReference;
            // A null reference gives an empty type text; otherwise the Value of the full name
            // identifier is shown.
            m_TypeString     = typeReference != null ? ((RALROVO.SharkPLC.Compiler.Utilities.IIdentifier)typeReference.FullNameIdentifier).Value : string.Empty;
            m_CommValueType  = commValueType;
            m_TypeSelectors  = typeSelectors;

            m_TypeSelectors.TryGetValue( m_CommValueType, out m_TypeSelector );


            SelectorActivationProxy = new ActivableProxy( this );
            // CommitType resolves the typed selection. A highlighted entry in the selector wins
            // and supplies both the reference and its name. Otherwise the free text in the filter
            // is taken as the type name and looked up with FindType. The command is allowed only
            // while IsNew, so existing data points keep their type.
            CommandList.Add       ( new RoutedCommandModel<object>( ProcessorTemplateEditorCommands.CommitType
                                                                  , x =>
                                                                    {
                                                                        LibraryElementView selectedView = ProcessorTemplateEditorDialog.FindSelectedView<LibraryElementView>( TypeSelector );

                                                                        if( selectedView != null )
                                                                        {
                                                                            Type       = selectedView.WrappedItem;
                                                                            TypeString = selectedView.Name;
                                                                        }
                                                                        else
                                                                        {
                                                                            TypeString = TypeSelector.FilterText;
                                                                            Type       = ProcessorTemplateEditorDialog.FindType( TypeString );
                                                                        }
                                                                    }
                                                                  , new Func<object, bool>( x => IsNew )
                                                                  )
                                  );
        }


        /// <summary>
        /// Edits an existing data point. Name, type and communication value type are read from the
        /// Item, and storing the Item makes IsNew false.
        /// </summary>
        public TextFormatterMappingView( Item 
                                           dp,
                                         IDictionary<VariableType, ISelectorView<LibraryElementView>> 
                                           typeSelectors )
        : this( dp.GetName()
              ,
              DataPointProperties.TypeProperty.Get( dp )
              ,
              DataPointProperties.CommValueTypeProperty.Get( dp )
              ,
              typeSelectors
              )
        {
            m_DataPoint = dp;
        }


        /// <summary>
        /// Creates a new mapping that defaults to the Bool elementary type and communication value
        /// type 0. DataPoint stays null, so IsNew is true.
        /// </summary>
        public TextFormatterMappingView( string name, IDictionary<VariableType, ISelectorView<LibraryElementView>> typeSelectors )
        : this( name, ElementaryType.Bool.GetRef(), 0, typeSelectors )
        {
            m_DataPoint = null;
        }







        /// <summary>
        /// Re-raises NamePrototype so the validation in OnPropertyChanged runs again for the
        /// current text, for example after the editor state or another mapping's name has changed.
        /// </summary>
        internal void InvalidateNameError()
        {
            OnPropertyChanged( "NamePrototype" ) ;
        }

        protected override void OnPropertyChanged( string propertyName )
        {
            base.OnPropertyChanged( propertyName );

            switch(propertyName)
            {
            case "CommValueType":
                ISelectorView<LibraryElementView> sv;
                if(!m_TypeSelectors.TryGetValue( CommValueType, out sv ))
                    sv = null;

                TypeSelector = sv;
                break;

            // Checks run in this order: naming rules first; then, if an editor ancestor exists,
            // whether names can be refactored and whether another mapping already uses the text;
            // then the parent device scope. The duplicate check runs even after the refactor check
            // fails, so with CanRefactorNames false and a clash the user sees "Name is already in
            // use".
            case "NamePrototype":
                string identQ                    = NamePrototype;            
                Tuple<bool, string> ruleResultQ = SolutionRules.ValidateName( null, identQ );

                TextFormatterEditorView tfev = this.GetPredecessor<TextFormatterEditorView>();

                if( ruleResultQ.Item1 && tfev != null )
                {

                    if( ! tfev.CanRefactorNames )
                        ruleResultQ = Tuple.Create( false, GT._( "Fix editor errors before rename" ) );

                    
                    TextFormatterMappingView otherMapping;

                    if( tfev.TryGetDataPointFromName( identQ, out otherMapping) )
                    {
                        // The lookup can return this same mapping, which is not a clash.
                        if( otherMapping != this )
                            ruleResultQ = Tuple.Create( false, GT._( "Name is already in use" ) );
                    }
                }

                ProcessorTemplateEditorDialog ptd = this.GetPredecessor<ProcessorTemplateEditorDialog>();

                if( ruleResultQ.Item1 && ptd != null )
                {
                    if( ptd.IsNameInParentScope( identQ ) )
                        ruleResultQ = Tuple.Create( false, GT._( "Name is already used in parent device" ) );
                }

                // On success, Name is written without going through its setter and NameError is
                // cleared. On failure, Name stays at its last valid value.
                if( ruleResultQ.Item1 )
                {
                    ChangeProperty( ref m_Name, identQ,      "Name" );
                    NameError = null;
                }
                else
                    NameError = ruleResultQ.Item2;

                break;

            case "Name":
                // Keeps the prototype in step when Name is set from code. After a valid
                // NamePrototype edit, the two already match.
                ChangeProperty( ref m_NamePrototype, Name, "NamePrototype" );
                break;

            case "NameError":
            case "TypeError":
                RaisePropertyChanged( "HasErrors" );
                // The keys passed here match the ones GetErrors answers: NameError is reported on
                // NamePrototype and TypeError on Type.
                ErrorsChanged?.Invoke( this, new DataErrorsChangedEventArgs( propertyName == "NameError" ? "NamePrototype" : "Type" ) );
                break;
            }
        }


        /// <summary>
        /// Returns at most one message per key; any other property name yields an empty sequence.
        /// </summary>
        IEnumerable                                                                                   INotifyDataErrorInfo.GetErrors( string propertyName )
        {
            switch( propertyName )
            {
            case "NamePrototype":
                if( !string.IsNullOrEmpty( NameError ) )
                    yield return NameError;
                break;
            
            case "Type":
                if( TypeError )
                    yield return GT._( "Invalid type" );
                break;

            }
        }

        void IActivableProxyTarget.OnProxyActivated( ActivableProxy sender )
        {
            // Only the proxy created in the constructor is handled.
            if( sender != SelectorActivationProxy )
                return;

            ISelectorView<LibraryElementView> typeSelector = TypeSelector;
            if( typeSelector != null )
            {

                // Clears any previous selection and puts the current TypeString in the filter. The
                // selector then opens on the current type text, and CommitType falls back to
                // FindType unless the user picks an entry.
                typeSelector.                        SelectedItemsList.Clear();
                typeSelector.SelectedItem = null;
                typeSelector              .FilterText = TypeString;
            }
        }


        void IActivableProxyTarget.OnProxyDeactivated( ActivableProxy sender )
        {
        }

    }
}
