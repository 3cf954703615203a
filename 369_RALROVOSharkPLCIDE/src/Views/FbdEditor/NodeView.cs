/*
 * Presents one function block diagram node to the editor as a bindable view model. It exposes
 * display text, icon and status read from the node and from the metadata of the element it calls.
 * It classifies the node as a get/set access, field access, function block call or static call,
 * and tracks whether its references resolve. A lookup with its contexts and commands is built
 * lazily on first selection. In remote debug mode it reports the manual-mode and
 * communication-error flags of the node's variable model, through subscriptions that are dropped
 * and rebuilt when the debug scope, graph version or variable model changes. Changes to the
 * wrapped node re-run the same context, subscription and resolution steps the constructor runs,
 * and Dispose releases every subscription.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Commands;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;
using RALROVO.SharkPLC.IDE.FbdEditor.Commands;
using RALROVO.SharkPLC.IDE.FbdEditor.Resources;
using RALROVO.SharkPLC.IDE.FbdEditor.View;
using System.Windows.Media.Imaging;
using Microsoft.Practices.Composite.Presentation.Events;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using MetadataProperties = RALROVO.SharkPLC.IDE.Definitions.LibraryModel.MetadataProperties;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor
{
    /// <summary>
    /// View model over one FbdNode. Most properties read the node live, so they only need a change
    /// notification to refresh, not cached state.
    /// </summary>
    public class NodeView : ModelViewModel<FbdNode>, INodeView, ICopyPaste, IChild<object>, IDisposable
    {
        /// <summary>
        /// Static, so it is read from DefinitionManager.Current once when the type initializes and
        /// then shared by every NodeView.
        /// </summary>
        private static DefinitionManager m_DefinitionManager = DefinitionManager.Current;
        private readonly ParentInfo m_ParentInfo;
        private IDisposable m_CallMetadataSubscription;
        private IDisposable m_SubscriptionDefRef;
        private IDisposable m_SubscriptionEnValueChanged;
        private IDisposable m_SubscriptionCommErrorValueChanged;
        private IDisposable m_SubscriptionDebugChange;
        /// <summary>
        /// Built on first access to Value, which OnSelected and OnDeselected perform. Building it
        /// fills the contexts and commands, so a node that is never selected never pays that cost.
        /// </summary>
        private Lazy<LookupBase> m_Lookup;
        private MetadataReference m_CallMetadataRef;
        private bool m_IsResolved;
        private LockStatus m_IsInEditMode;
        /// <summary>
        /// Graph version last seen by CheckForDebugScopeChanged. A mismatch with the graph's
        /// current version counts as a scope change even when the scope object is equal.
        /// </summary>
        private long m_FbdGraphVersion = 0;

        private DebugScope m_DebugScope = null;
        internal VariableModel CachedVariableModel => m_VariableModel;
        private VariableModel m_VariableModel = null;
        private VariableModel m_CommandSourceVariableModel = null;
        /// <summary>
        /// -1 means the node's own definition commands have not been added yet. After that it holds
        /// how many leading CommandList entries belong to the node. Entries beyond that count came
        /// from the variable model.
        /// </summary>
        private volatile int m_NodeCommandsCount;
        /// <summary>
        /// Set only at the end of the lazy lookup factory. Outside callers of UpdateVariableModel
        /// and UpdateCommands use it so they don't edit ContextsList or CommandList before the
        /// lookup exists.
        /// </summary>
        private volatile bool m_LookupCreated;

        public string Name => WrappedItem.GetDisplayName();

        public BitmapSource Image => m_CallMetadataRef?.Element?.Get(MetadataProperties.Image);

        /// <summary>
        /// Shows "-" while the call metadata or its element is missing, including for nodes without
        /// a call.
        /// </summary>
        public string Abbreviation => m_CallMetadataRef?.Element == null ? "-" : m_CallMetadataRef.Element.Get(MetadataProperties.Abbreviation);

        public string NameTooltipInfo => WrappedItem.GetDisplayName();

        public string AdditionalTooltipInfo => WrappedItem.GetAdditionalInfo();

        public string TypenameTooltipInfo => WrappedItem.GetFullDisplayTypeName();

        public string Typename => WrappedItem.GetDisplayTypeName();

        /// <summary>
        /// Non-null only for nodes without a call, so call nodes show no get/set label.
        /// </summary>
        public string GetSetName => WrappedItem.Call == null ? WrappedItem.GetDisplayName() : null;

        public LockStatus IsInEditMode
        {
            get { return m_IsInEditMode; }
            set { DoPropertyChange(ref m_IsInEditMode, nameof(IsInEditMode), value); }
        }

        /// <summary>
        /// A node that both gets and sets counts as a get only when its ladder side is Left. For
        /// example, get+set with ladder None gives IsGet false, IsSet false and IsGetSet true,
        /// while ladder Right gives only IsSet true.
        /// </summary>
        public bool IsGet => WrappedItem.GetSet != null && WrappedItem.GetSet.IsGet &&
                             (!WrappedItem.GetSet.IsSet || FbdEditorProperties.Ladder.Get(WrappedItem) == LadderType.Left);

        public bool IsSet => WrappedItem.GetSet != null &&
                             (!WrappedItem.GetSet.IsGet || FbdEditorProperties.Ladder.Get(WrappedItem) == LadderType.Right) && WrappedItem.GetSet.IsSet;

        /// <summary>
        /// True only for a get+set node not placed on a ladder side. IsGet and IsSet are both false
        /// in that case.
        /// </summary>
        public bool IsGetSet => WrappedItem.GetSet != null && WrappedItem.GetSet.IsGet && WrappedItem.GetSet.IsSet && FbdEditorProperties.Ladder.Get(WrappedItem) == LadderType.None;

        public bool IsGetOrSet => WrappedItem.GetSet != null && (WrappedItem.GetSet.IsGet || WrappedItem.GetSet.IsSet);

        public bool IsLocal => WrappedItem.FieldDef != null && WrappedItem.FieldDef.Kind == LocalDefinitionKind.Local;

        public bool IsInput => WrappedItem.FieldDef != null && WrappedItem.FieldDef.Kind == LocalDefinitionKind.Input;

        public bool IsOutput => WrappedItem.FieldDef != null && WrappedItem.FieldDef.Kind == LocalDefinitionKind.Output;

        public bool IsVariableAccess => WrappedItem.VariableRef != null && WrappedItem.Call == null;

        public bool IsFieldAccess => WrappedItem.FieldDef != null && WrappedItem.Call == null;

        public bool IsFunction => WrappedItem.IsFunction;

        public bool IsProgram => WrappedItem.IsProgram;

        public bool IsFunctionBlock => WrappedItem.IsFunctionBlock;

        /// <summary>
        /// A field definition together with a call marks an instance call. A call without a field
        /// definition is a static call, below.
        /// </summary>
        public bool IsFunctionBlockCall => WrappedItem.FieldDef != null && WrappedItem.Call != null;

        public bool IsStaticCall => WrappedItem.Call != null && WrappedItem.FieldDef == null;

        public bool IsResolved
        {
            get { return m_IsResolved; }
            private set { DoPropertyChange(ref m_IsResolved, nameof(IsResolved), value); }
        }

        public bool HasError => FbdModelProperties.HasError.Get(WrappedItem);

        public bool IsCurrentDebugNode => FbdModelProperties.IsCurrentDebugNode.Get(WrappedItem);

        public bool IsBreakpointNode => FbdModelProperties.IsBreakpointNode.Get(WrappedItem);

        public int ComputationOrder => FbdModelProperties.ComputationOrder.Get(WrappedItem);

        public bool WriteOnChange => FbdModelProperties.WriteOnChange.Get(WrappedItem);

        /// <summary>
        /// Null for nodes that are not calls, so bindings get no version for plain accesses.
        /// </summary>
        public CodeVersion Version => WrappedItem.IsCall ? WrappedItem.Call.GetVersion() : null;

        public LibraryElementStatus? Status => WrappedItem.Call == null ? default(LibraryElementStatus?) : WrappedItem.Call.GetStatus();

        public string StatusInfo => WrappedItem.Call?.GetStatusInfo();

        /// <summary>
        /// Outside remote debug it is always false. Otherwise it first syncs the debug scope, then
        /// subscribes to manual-mode changes on the scope's controller the first time it is read,
        /// so later flag changes raise this property again.
        /// </summary>
        public bool IsInManualMode
        {
            get
            {
                if (!EditingModes.RemoteDebug.IsCurrent())
                {
                    return false;
                }

                CheckForDebugScopeChanged();

                if (m_VariableModel != null && m_DebugScope != null)
                {
                    if (m_SubscriptionEnValueChanged == null)
                    {
                        // Created only when the field is null. CheckForDebugScopeChanged and
                        // UpdateVariableModel null it, so the next read after a scope or model
                        // change subscribes again against the current controller.
                        m_SubscriptionEnValueChanged = m_VariableModel.AddOnManualModeChanged(m_DebugScope.Controller, null, () => RaisePropertyChanged(nameof(IsInManualMode)));
                    }
                    return m_VariableModel.HasValueFlag(m_DebugScope.Controller, null, VariableFlags.ManualMode);
                }

                return false;
            }
        }

        /// <summary>
        /// Same pattern as IsInManualMode, for the communication-error flag. It has its own
        /// subscription field so the two flags are reset independently.
        /// </summary>
        public bool IsInCommError
        {
            get
            {
                if (!EditingModes.RemoteDebug.IsCurrent())
                {
                    return false;
                }

                CheckForDebugScopeChanged();

                if (m_VariableModel != null && m_DebugScope != null)
                {
                    if (m_SubscriptionCommErrorValueChanged == null)
                    {
                        m_SubscriptionCommErrorValueChanged = m_VariableModel.AddOnSimpleFlagChanged(m_DebugScope.Controller, null, VariableFlags.CommError, () => RaisePropertyChanged(nameof(IsInCommError)));
                    }
                    return m_VariableModel.HasValueFlag(m_DebugScope.Controller, null, VariableFlags.CommError);
                }

                return false;
            }
        }

        /// <summary>
        /// Compares both the graph's debug scope and the graph version with the last seen values.
        /// On any difference it records the new ones and disposes both flag subscriptions, so the
        /// getter that called it re-subscribes against the new controller.
        /// </summary>
        private void CheckForDebugScopeChanged()
        {
            var currentDebugScope = WatchingProperties.DebugScopeProperty.Get(WrappedItem.Graph);
            var currentGraphVersion = (WrappedItem.Graph as FbdGraph).Version;
            if (EqualityComparer<DebugScope>.Default.Equals(m_DebugScope, currentDebugScope) &&
                currentGraphVersion == m_FbdGraphVersion)
            {
                return;
            }

            m_FbdGraphVersion = currentGraphVersion;
            m_DebugScope = currentDebugScope;

            m_SubscriptionEnValueChanged?.Dispose();
            m_SubscriptionEnValueChanged = null;

            m_SubscriptionCommErrorValueChanged?.Dispose();
            m_SubscriptionCommErrorValueChanged = null;
        }

        /// <summary>
        /// The order matters: the metadata reference must exist before UpdateSubscriptions and
        /// UpdateMetadataSubscriptions read it, and RefreshResolved runs last to set the initial
        /// IsResolved.
        /// </summary>
        public NodeView(FbdNode node) : base("property_provider", node)
        {
            m_ParentInfo = new ParentInfo();
            // Marks the node's own commands as not added yet. UpdateCommands adds them on its
            // first run.
            m_NodeCommandsCount = -1;

            if (node.Call != null)
            {
                m_CallMetadataRef = node.Call.GetModuleScopedRef().GetMetadataRef();
            }

            // Only sets up the lazy factory. No contexts, variable model or commands exist until
            // the node is first selected.
            SetupLookup();
            UpdateSubscriptions();
            UpdateMetadataSubscriptions();
            RefreshResolved();

            // Only Start passes the filter. The manual-mode subscription is then rebuilt on
            // the UI thread for the current model and scope.
            m_SubscriptionDebugChange = DebugEvents.DebugModeEvent.Subscribe(
                x =>
                {
                    m_SubscriptionEnValueChanged?.Dispose();
                    if (m_VariableModel != null && m_DebugScope != null)
                    {
                        m_SubscriptionEnValueChanged = m_VariableModel.AddOnManualModeChanged(m_DebugScope.Controller, null,
                            () => RaisePropertyChanged(nameof(IsInManualMode)));
                    }
                },
                ThreadOption.UIThread, state =>
                {
                    var mode = state.Item1;

                    return mode == DebugMode.Start;
                });
        }

        /// <summary>
        /// The factory passes true to UpdateVariableModel and UpdateCommands because
        /// m_LookupCreated is still false while it runs. Without that, both would skip their list
        /// edits. It also registers this view and the node together under "ISelectable".
        /// </summary>
        private void SetupLookup()
        {
            m_LookupCreated = false;
            m_Lookup = new Lazy<LookupBase>(() =>
            {
                UpdateContexts();
                ContextsList.Add(WrappedItem);

                UpdateVariableModel(true);
                UpdateCommands(true);

                var lookup = GlobalContext.LookupManager.GetLookup(this, true);
                lookup.SetValue("ISelectable", new object[] { this, WrappedItem });

                // Set last, so updates arriving from outside only act once the contexts and
                // commands lists have been filled.
                m_LookupCreated = true;

                return lookup;
            });
        }

        /// <summary>
        /// Each reference that is present must have a resolved Element, and an absent reference
        /// counts as resolved. For example, a node with only a Call whose Element is null gets
        /// false, and a node with none of the three gets true.
        /// </summary>
        private void RefreshResolved()
        {
            IsResolved = (WrappedItem.VariableRef == null || WrappedItem.VariableRef.Element != null)
                         && (WrappedItem.FieldDef == null || WrappedItem.FieldDef.Type.Element != null)
                         && (WrappedItem.Call == null || WrappedItem.Call.Element != null);
        }

        /// <summary>
        /// Replaces any previous subscription on the call metadata element and forwards its
        /// property names to OnMetadataPropertyChanged. Nothing is subscribed while the reference
        /// or its element is null.
        /// </summary>
        private void UpdateMetadataSubscriptions()
        {
            if (m_CallMetadataSubscription != null)
            {
                m_CallMetadataSubscription.Dispose();
                m_CallMetadataSubscription = null;
            }

            if (m_CallMetadataRef != null && m_CallMetadataRef.Element != null)
            {
                m_CallMetadataSubscription = m_CallMetadataRef.Element.AddPropertyChangedHandler(
                    (x, propName) => OnMetadataPropertyChanged(propName),
                    string.Empty);
            }
        }

        /// <summary>
        /// Removes earlier VariableModel contexts, resolves the variable model for the graph's
        /// current debug scope and adds it as a context. The context list is edited only when
        /// forced or once the lookup exists. The final notifications make the flag getters run
        /// again and re-subscribe.
        /// </summary>
        internal void UpdateVariableModel(bool skipLookupCheck = false)
        {
            if (skipLookupCheck || (!skipLookupCheck && m_LookupCreated))
            {
                // Remove any variable model defined deferred references
                for (var i = 0; i < ContextsList.Count; ++i)
                {
                    if (ContextsList[i] is VariableModel)
                    {
                        ContextsList.RemoveAt(i);
                    }
                }
            }

            var debugScope = WatchingProperties.DebugScopeProperty.Get(WrappedItem.Graph);

            // Without a debug scope the default scope reference is passed, so a model can still be
            // looked up.
            var variableRef = WrappedItem.GetVariableModel(debugScope == null ? default(VariableModelReference) : debugScope.ScopeRef);
            if (variableRef == null)
            {
                // With no model, both flag getters return false.
                m_VariableModel = null;
            }
            else
            {
                m_VariableModel = variableRef.Element;
                if (m_VariableModel != null)
                {
                    // The flag subscriptions belong to the previous model. They are dropped
                    // here, and the flag getters re-create them for the new model on their
                    // next read.
                    m_SubscriptionEnValueChanged?.Dispose();
                    m_SubscriptionEnValueChanged = null;
                    m_SubscriptionCommErrorValueChanged?.Dispose();
                    m_SubscriptionCommErrorValueChanged = null;

                    if (skipLookupCheck || (!skipLookupCheck && m_LookupCreated))
                    {
                        ContextsList.Add(m_VariableModel);                        
                    }
                }
            }

            RaisePropertyChanged(nameof(IsInManualMode));
            RaisePropertyChanged(nameof(IsInCommError));
        }

        /// <summary>
        /// The first run appends the node definition's commands and records their count. Later runs
        /// rebuild only the tail when the variable model instance changes. For example, 3 node
        /// commands plus 2 model commands gives 5 entries; switching to a model with 4 commands
        /// trims back to 3 and then gives 7; a null model leaves 3.
        /// </summary>
        internal void UpdateCommands(bool skipLookupCheck = false)
        {
            if (!skipLookupCheck && !m_LookupCreated)
            {
                return;
            }

            if (m_NodeCommandsCount == -1)
            {
                var addedCommandsToNode = m_DefinitionManager.GetDefinition(WrappedItem)
                    .AssignedCommands
                    .Select(cmd => cmd.GetCommandInstance(WrappedItem))
                    .ToList();

                CommandList.AddRange(addedCommandsToNode);
                m_NodeCommandsCount = addedCommandsToNode.Count;
            }

            // Compared by reference, so an unchanged instance, or null both times, leaves the tail
            // untouched.
            if (ReferenceEquals(m_CommandSourceVariableModel, m_VariableModel))
            {
                return;
            }

            var varModelCommandSource = m_CommandSourceVariableModel = m_VariableModel;
            while (CommandList.Count > m_NodeCommandsCount)
            {
                CommandList.RemoveAt(CommandList.Count - 1);
            }

            if (varModelCommandSource != null)
            {
                CommandList.AddRange(m_DefinitionManager.GetDefinition(varModelCommandSource)
                    .AssignedCommands
                    .Select(cmd => cmd.GetCommandInstance(varModelCommandSource)));
            }
        }

        /// <summary>
        /// Drops DeferredReference contexts, then adds the variable reference or, for field nodes,
        /// a library element reference. It also copies the call's help path onto the node, or
        /// unsets it when there is no call.
        /// </summary>
        private void UpdateContexts()
        {
            for (var i = 0; i < ContextsList.Count; ++i)
            {
                if (ContextsList[i] is DeferredReference)
                {
                    ContextsList.RemoveAt(i);
                }
            }

            if (WrappedItem.VariableRef != null)
            {
                ContextsList.Add(WrappedItem.VariableRef);
            }
            else if (WrappedItem.FieldDef != null)
            {
                if (WrappedItem.Graph is FbdGraph fbdGraph)
                {
                    var projectItem = fbdGraph.ParentProject;

                    if (projectItem != null)
                    {
                        var moduleName = CompilationProperties.ModuleNameProperty.Get(projectItem);
                        var identifier = IdentifierHelpers.Parse(WrappedItem.GetFullNameEscaped());
                        // Built from the node's escaped full name parsed as a compound identifier,
                        // scoped to the owning project's module name. Nothing is added when the
                        // graph is not an FbdGraph or has no parent project.
                        ContextsList.Add(LibraryElementReference.Create(identifier.AsCompound(), moduleName));
                    }
                }
            }

            if (WrappedItem.Call != null)
            {
                var helpPath = RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.HelpPath.Get(WrappedItem.Call);
                
                // A blank help path on the call leaves whatever help path the node already had.
                if (!string.IsNullOrWhiteSpace(helpPath))
                {
                    RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.HelpPath.Set(WrappedItem, helpPath);
                }
            }
            else
            {
                ((PropertyDefinitionBase)RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.HelpPath).Set(WrappedItem, PropertyDefinitionBase.UnsetValue);
            }
        }

        /// <summary>
        /// What to watch depends on the node kind. A call watches the resolution of both the call
        /// and its metadata reference. A pure variable access watches its variable reference. A
        /// pure field watches its type for IsResolved and the field definition itself for contexts.
        /// A node with both a variable reference and a field definition but no call gets no
        /// subscription.
        /// </summary>
        private void UpdateSubscriptions()
        {
            if (m_SubscriptionDefRef != null)
            {
                m_SubscriptionDefRef.Dispose();
                m_SubscriptionDefRef = null;
            }

            if (WrappedItem.GetIsCall())
            {
                m_SubscriptionDefRef = CompoundDisposable.Create(
                    WrappedItem.Call.AddPropertyChangedHandler(
                        x => RefreshResolved(), "IsResolved"),
                    m_CallMetadataRef?.AddPropertyChangedHandler(
                        x =>
                        {
                            // Once the metadata reference resolves, its element can be a new
                            // object. So the element subscription is rebuilt, and every
                            // metadata-derived property is raised.
                            UpdateMetadataSubscriptions();
                            OnMetadataPropertyChanged(string.Empty);
                        }, "IsResolved"));
            }
            else if (WrappedItem.VariableRef != null && WrappedItem.FieldDef == null)
            {
                m_SubscriptionDefRef = WrappedItem.VariableRef.AddPropertyChangedHandler(x => RefreshResolved(), "IsResolved");
            }
            else if (WrappedItem.VariableRef == null && WrappedItem.FieldDef != null)
            {
                m_SubscriptionDefRef = CompoundDisposable.Create(
                    WrappedItem.FieldDef.Type.AddPropertyChangedHandler(x => RefreshResolved(), "IsResolved"),
                    WrappedItem.FieldDef.AddPropertyChangedHandler(x => UpdateContexts(), "IsResolved"));
            }
        }

        /// <summary>
        /// Turns changes on the wrapped node into notifications for the view properties derived
        /// from them. Reference changes also rebuild contexts, subscriptions and resolution state.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            if (propertyName.Equals(FbdEditorProperties.Translation.Name))
            {
                RaisePropertyChanged("Translation");
            }

            if (propertyName.Equals(FbdEditorProperties.Rotation.Name))
            {
                RaisePropertyChanged("Rotation");
            }

            if (propertyName.Equals(FbdModelProperties.ComputationOrder.Name))
            {
                RaisePropertyChanged("ComputationOrder");
            }

            if (propertyName.Equals(FbdModelProperties.HasError.Name))
            {
                RaisePropertyChanged("HasError");
            }

            if (propertyName.Equals(FbdModelProperties.IsCurrentDebugNode.Name))
            {
                RaisePropertyChanged("IsCurrentDebugNode");
            }

            if (propertyName.Equals(FbdModelProperties.IsBreakpointNode.Name))
            {
                RaisePropertyChanged("IsBreakpointNode");
            }

            if (propertyName.Equals(FbdModelProperties.WriteOnChange.Name))
            {
                RaisePropertyChanged("WriteOnChange");
            }

            // The ladder side decides between get, set and get+set display, so all three are
            // raised together.
            if (propertyName.Equals(FbdEditorProperties.Ladder.Name))
            {
                RaisePropertyChanged("IsSet");
                RaisePropertyChanged("IsGet");
                RaisePropertyChanged("IsGetSet");
            }

            // Recomputes the metadata reference for the new call. Metadata-derived properties are
            // raised only when the new reference differs from the old one by Equals.
            if (propertyName == "Call")
            {
                var oldRef = m_CallMetadataRef;
                if (WrappedItem.Call != null)
                {
                    m_CallMetadataRef = WrappedItem.Call.GetModuleScopedRef().GetMetadataRef();
                }
                else
                {
                    m_CallMetadataRef = null;
                }

                if (!Equals(oldRef, m_CallMetadataRef))
                {
                    OnMetadataPropertyChanged(string.Empty);
                }

                RaisePropertyChanged(nameof(Version));
                RaisePropertyChanged(nameof(IsVariableAccess));
            }

            if (propertyName == "VariableRef")
            {
                RaisePropertyChanged(nameof(IsVariableAccess));
            }

            if (propertyName == "FieldDef")
            {
                RaisePropertyChanged(nameof(IsLocal));
                RaisePropertyChanged(nameof(IsInput));
                RaisePropertyChanged(nameof(IsOutput));
            }

            // Any reference change rebuilds contexts and both subscription sets against the new
            // references before recomputing IsResolved, so later resolution events come from the
            // current references.
            if (propertyName == "VariableRef" || propertyName == "Call" || propertyName == "FieldDef")
            {
                UpdateContexts();
                UpdateSubscriptions();
                UpdateMetadataSubscriptions();
                RaisePropertyChanged(nameof(Name));
                RaisePropertyChanged(nameof(Typename));
                RaisePropertyChanged(nameof(GetSetName));

                RefreshResolved();
            }

            // The debug scope is read from the graph, so a new graph refreshes contexts and makes
            // both flag getters re-check the scope.
            if (propertyName == "Graph")
            {
                UpdateContexts();
                RaisePropertyChanged(nameof(IsInManualMode));
                RaisePropertyChanged(nameof(IsInCommError));
            }

            if (propertyName == nameof(Name))
            {
                UpdateContexts();
                RaisePropertyChanged(nameof(Name));
                RaisePropertyChanged(nameof(Typename));
                RaisePropertyChanged(nameof(GetSetName));
            }
        }

        /// <summary>
        /// An empty name stands for any change and raises all four metadata-derived properties. A
        /// specific name raises only the matching one.
        /// </summary>
        private void OnMetadataPropertyChanged(string propertyName)
        {
            if (propertyName == string.Empty)
            {
                RaisePropertyChanged(nameof(Abbreviation));
                RaisePropertyChanged(nameof(Image));
                RaisePropertyChanged(nameof(Status));
                RaisePropertyChanged(nameof(StatusInfo));
            }
            else
            {
                if (propertyName.Equals(MetadataProperties.Image.Name))
                {
                    RaisePropertyChanged("Image");
                }

                if (propertyName.Equals(MetadataProperties.Abbreviation.Name))
                {
                    RaisePropertyChanged("Abbreviation");
                }

                if (propertyName.Equals(MetadataProperties.StatusInfo.Name))
                {
                    RaisePropertyChanged("StatusInfo");
                }

                if (propertyName.Equals(MetadataProperties.Status.Name))
                {
                    RaisePropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// The first selection creates the lazy lookup, with its contexts and commands, and
        /// attaches it as a child of the parent's lookup. OnDeselected detaches the same instance.
        /// </summary>
        protected override void OnSelected()
        {
            GlobalContext.LookupManager.GetLookup(ParentInfo.Parent, true).AddChild(m_Lookup.Value);
        }

        protected override void OnDeselected()
        {
            GlobalContext.LookupManager.GetLookup(ParentInfo.Parent, true).RemoveChild(m_Lookup.Value);
        }

        public double Rotation
        {
            get { return FbdEditorProperties.Rotation.Get(WrappedItem); }
            set { FbdEditorProperties.Rotation.Set(WrappedItem, value); }
        }

        public Vector Translation
        {
            get
            {
                return FbdEditorProperties.Translation.Get(WrappedItem);
            }
            set { FbdEditorProperties.Translation.Set(WrappedItem, value); }
        }

        /// <summary>
        /// Copying is allowed only in the default editing mode. Pasting onto a node is never
        /// accepted, and Paste does nothing.
        /// </summary>
        public bool CanCopy()
        {
            return EditingModes.Default.IsCurrent();
        }

        public bool CanPaste(Core.Persistence.Serialization.IRalrovoSerializable o)
        {
            return false;
        }

        /// <summary>
        /// Nodes copied in one command share the workspace entry "copy_top_left", which keeps the
        /// smallest X and Y seen so far. For example, a node at (40,10) stores (40,10); a second
        /// node at (20,30) then stores (20,10). The node itself is returned as the serialized item.
        /// </summary>
        public Core.Persistence.Serialization.IRalrovoSerializable Copy()
        {
            var workSpace = CommandContext.Current.Workspace;
            object topLeft = null;
            workSpace.TryGetValue("copy_top_left", out topLeft);

            var currentTranslation = WrappedItem.Get(FbdEditorProperties.Translation);
            // With no entry yet, this node's own translation is the starting corner.
            var persistentVector = (Core.Persistence.SerializationHelpers.PersistentVector)topLeft ?? new Core.Persistence.SerializationHelpers.PersistentVector
            {
                X = currentTranslation.X, Y = currentTranslation.Y
            };

            workSpace["copy_top_left"] = new Core.Persistence.SerializationHelpers.PersistentVector
            {
                X = Math.Min(currentTranslation.X, persistentVector.X),
                Y = Math.Min(currentTranslation.Y, persistentVector.Y)
            };

            return WrappedItem;
        }

        public void Paste(Core.Persistence.Serialization.IRalrovoSerializable o)
        {
        }

        public IParentInfo<object> ParentInfo => m_ParentInfo;

        /// <summary>
        /// Explicit implementation, so it runs only through IDisposable. It releases all five
        /// subscriptions and forgets the debug scope; the lookup and the command and context lists
        /// are left as they are.
        /// </summary>
        void IDisposable.Dispose()
        {
            m_CallMetadataSubscription?.Dispose();
            m_CallMetadataSubscription = null;

            m_SubscriptionDefRef?.Dispose();
            m_SubscriptionDefRef = null;

            m_SubscriptionEnValueChanged?.Dispose();
            m_SubscriptionEnValueChanged = null;

            m_SubscriptionCommErrorValueChanged?.Dispose();
            m_SubscriptionCommErrorValueChanged = null;

            m_SubscriptionDebugChange?.Dispose();
            m_SubscriptionDebugChange = null;

            m_DebugScope = null;
        }
    }
}
