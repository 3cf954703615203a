/*
 * Acts as the view model for one row of a BACnet server variable editor. It wraps a reference to a
 * PLC variable and exposes BACnet data point values computed from the variable, its metadata, the
 * enclosing editor and the controller above that editor. Property-grid reads and writes go through
 * Get and Set, which send each dummy data point property either to a computed member or, through a
 * static mapping table, to a real variable property written with undo support. Changes flow back
 * through subscriptions on the variable and its metadata, which turn real property changes into
 * view and application-wide events, while a set of recently written properties keeps the view's
 * own writes from being published again. The packed object identifier and its validity come from
 * the editor once a parent is known, and a replace command swaps in another variable while
 * carrying over its settings, notification class and identifier with undo entries.
 */
namespace RALROVO.SharkPLC.IDE.Views.BacnetServerEditor
{
    #region ===== Using Directives =====

    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Data;
    using RALROVO.ApplicationModel.Definitions.Events;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.Lookup;
    using RALROVO.ApplicationModel.Mvc;
    using RALROVO.ApplicationModel.View;
    using RALROVO.Controls.Wpf;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.Core.UndoRedo;
    using RALROVO.Core.Utility;
    using RALROVO.SharkPLC.ExecutableImage;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
    using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
    using RALROVO.SharkPLC.IDE.Definitions.Commands;
    using RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.Resources;
    using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
    using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.SharkPLC.IDE.Definitions.Validation;
    using RALROVO.SharkPLC.IDE.Definitions.View;
    using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ValidationResult = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult;
    using ValidationLevel = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult.Levels;
    #endregion

    /// <summary>
    /// Each instance holds several subscriptions and a lookup registration until Dispose, so code
    /// that creates a temporary instance, as ReplaceVariableImpl does, must dispose it.
    /// </summary>
    public class BacnetServerEditorVariableItemView : ModelViewModel<VariableModelReference>, IBacnetServerVariablesEditorItemView, IActivable, IViewModel, ISelectable, IGuiContextProvider, ICommandable, IDeletable, IChild<object>, IDisposable, ILocallyCommandable, IPropertyDefinitionOverride, IFocusSelectOnLoad
    {
        /// <summary>
        /// Packed BACnet object identifier: the upper 10 bits hold the object type and the lower 22
        /// bits the instance. UpdateInstance fills it from the enclosing editor, and it stays 0
        /// when no editor is reachable.
        /// </summary>
        private uint m_ObjectIdentifier;
        private bool m_IsObjectIdentifierValid;
        private bool m_HasObjectTypeChange;
        /// <summary>
        /// Lookup for this row. It stores the wrapped reference and the view under "ISelectable"
        /// and is attached to the parent's lookup only while the row is selected.
        /// </summary>
        private LookupBase m_Lookup;
        /// <summary>
        /// Watches the metadata reference until it resolves, after which
        /// m_MetadataPropertyChangedSubscription replaces it. UpdateMetadataSubscriptions recreates
        /// both, and Dispose releases both.
        /// </summary>
        private IDisposable m_MetadataResolvedSubscription;
        private IDisposable m_MetadataPropertyChangedSubscription;
        /// <summary>
        /// Change subscription on the wrapped variable, limited to the real property names that are
        /// keys of m_InvertedVariableProperties.
        /// </summary>
        private IDisposable m_VariableSubscription;
        /// <summary>
        /// Properties written through Set that have not yet come back as a change notification.
        /// PublishPropertyChanges removes an entry so that the view's own write is not published
        /// application-wide.
        /// </summary>
        private HashSet<PropertyDefinitionBase> m_LastSetProperties;
        /// <summary>
        /// Metadata reference taken by the last UpdateMetadataSubscriptions call; Dispose clears
        /// it.
        /// </summary>
        private MetadataReference m_MetadataRef;

        /// <summary>
        /// Starts without a parent. Until one is set, GetPredecessor finds no editor, so
        /// NotificationClass, the identifier and every editor-dependent operation fall back to
        /// defaults or do nothing.
        /// </summary>
        public IParentInfo<object> ParentInfo { get; private set; }

        public uint ObjectIdentifier
        {
            get { return m_ObjectIdentifier; }
            protected set { DoPropertyChange(ref m_ObjectIdentifier, nameof(ObjectIdentifier), value); }
        }

        /// <summary>
        /// Contains the object identifiers 22 least significant bits.
        /// </summary>
        public uint ObjectInstance
        {
            get
            {
                // Example: identifier 0x00400005 gives instance 0x5, because the mask keeps only
                // the low 22 bits.
                return this.ObjectIdentifier & 0x3FFFFFu;
            }
        }

        public bool IsObjectIdentifierValid
        {
            get
            {
                return this.m_IsObjectIdentifierValid;
            }
            protected set { DoPropertyChange(ref m_IsObjectIdentifierValid, nameof(IsObjectIdentifierValid), value); }
        }

        /// <summary>
        /// True when the identifier is invalid or its type bits disagree with the configured
        /// ObjectType; UpdateObjectTypeChange recomputes it.
        /// </summary>
        public bool HasObjectTypeChange
        {
            get
            {
                return this.m_HasObjectTypeChange;
            }
            protected set { DoPropertyChange(ref m_HasObjectTypeChange, nameof(HasObjectTypeChange), value); }
        }

        /// <summary>
        /// Returns for which bacnet object type the object identifier is defined. 
        /// Only when the Identifier is invalid (and there is a problem with the object instance uniqueness), 
        /// the returned type is <see cref="BacnetDataPointType.NotSet"/>.
        /// </summary>
        public BacnetDataPointType ActualObjectType
        {
            get
            {
                if (this.m_IsObjectIdentifierValid)
                {
                    // The type sits in the upper 10 bits, so a shift by 22 extracts it; for
                    // example 0x00400005 >> 22 = 1. A value not defined in the enum also falls
                    // through to NotSet.
                    var curUintType = ObjectIdentifier >> 22;
                    if (Enum.IsDefined(typeof(BacnetDataPointType), (int)curUintType))
                    {
                        return (BacnetDataPointType)(int)curUintType;
                    }
                }
                return BacnetDataPointType.NotSet;
            }
        }

        /// <summary>
        /// The object type is a property of the BACnet variable. Since it could be changed independent from the objects identifier (casting from AI to BI),
        /// it must not depend directly on the type bits of the identifier
        /// </summary>
        public BacnetDataPointType ObjectType
        {
            get
            {
                // Read from a per-variable property rather than from the identifier bits, so a
                // changed type shows up here before the identifier is reassigned. It is NotSet
                // while the reference is unresolved.
                VariableModel curVar = this.WrappedItem.Element;
                if (curVar != null)
                {
                    return PropertyGridRulesBacnetProperties.DataPointTypeTemp.Get(curVar);
                }
                else
                {
                    return BacnetDataPointType.NotSet;
                }
            }
        }

        /// <summary>
        /// In contrast to the bacnet data point name obtained in <see cref="ExecutableCodeGenerator.GetBacnetObjectName"/>,
        /// this property will always return a string and never null.
        /// </summary>
        public string ObjectName
        {
            get
            {
                Metadata meta = Metadata;
                // A data point name set in metadata wins. Without metadata, or with the name left
                // at its default, the escaped full path identifier of the variable is used, so the
                // result is never null.
                if (meta != null && !MetadataPropertiesBacnet.DataPointNameProperty.HasDefaultValue(meta))
                {
                    return MetadataPropertiesBacnet.DataPointNameProperty.Get(meta);
                }
                else
                {
                    return this.WrappedItem.GetFullPathIdent().OptEscapedValue;
                }
            }
        }

        /// <summary>
        /// Returns the same reference as WrappedItem; its change is raised again whenever the
        /// reference's Element changes.
        /// </summary>
        public VariableModelReference MappedVariable
        {
            get
            {
                return this.WrappedItem;
            }
        }

        /// <summary>
        /// Maps the internal unit values onto a BACnet standard unit string. 
        /// Returns a fixed string for other object types than AI, AO and AV, see <see cref="RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.Resources.Strings.NotApplicable" />.
        /// </summary>
        public string Units
        {
            get
            {
                // Only object types whose numeric value is 0, 1 or 2 carry units; any larger value
                // returns the not-applicable text at once.
                if ((uint)ObjectType > 2u)
                {
                    return Strings.NotApplicable;
                }

                // An unresolved variable passes null to TryGetBacnetUnit, which then decides what
                // to return for a missing unit.
                string internalUnit = null;
                if (this.WrappedItem.IsResolved)
                {
                    internalUnit = PropertyGridRulesTemporaryProperties.Unit.Get(this.WrappedItem.Element);
                }

                return BacnetDataPointDummyProperties.TryGetBacnetUnit(internalUnit);
            }
        }

        public Metadata Metadata
        {
            get
            {
                // May be null; ObjectName, HasDefaultValue, Delete and Set each check for that
                // before using it.
                return this.WrappedItem.GetMetadata();
            }
        }

        /// <summary>
        /// <see cref="BacnetServerVariablesEditor.GetNotificationClass"/> for details.
        /// </summary>
        public byte NotificationClass
        {
            get
            {
                // The notification class property is keyed by the controller above the editor's
                // device item, so it is looked up per controller. The result is 0 if the editor,
                // the controller or the resolved variable is missing.
                BacnetServerVariablesEditor beditor = this.GetPredecessor<BacnetServerVariablesEditor>();
                // beditor is accessed via Parent, so it may be null
                if (beditor != null)
                {
                    var controller = beditor.WrappedItem.ParentsAndSelfFirstOrDefault("controller");
                    if (controller != null)
                    {
                        PropertyDefinitionBase<byte> ncProp = PropertyGridRulesBacnetProperties.GetBacnetNotificationClass(controller.GetRef());
                        if (this.WrappedItem.IsResolved)
                        {
                            return ncProp.Get(this.WrappedItem.Element);
                        }
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Explicit interface member that exposes the wrapped reference as a plain object to the
        /// editor's item interface.
        /// </summary>
        object IBacnetServerVariablesEditorItemView.WrappedItem
        {
            get { return WrappedItem; }
        }

        /// <summary>
        /// Get returns this object for ViewToViewModelAdapter.AdapterAllocations, so each row keeps
        /// its own allocation object.
        /// </summary>
        private object m_AdapterAllocations = new AdapterAllocations();

        /// <summary>
        /// Maps MVVM properties of this class to <see cref="PropertyDefinitionBase"/>, which are defined for <see cref="VariableModel"/>, and the
        /// component name strings used for creating <see cref="INotifyPropertyChanged.PropertyChanged"/> updates, if required.
        /// </summary>
        private static readonly Dictionary<PropertyDefinitionBase, Tuple<PropertyDefinitionBase, string>> m_VariableProperties = new Dictionary
            <PropertyDefinitionBase, Tuple<PropertyDefinitionBase, string>>
        {
            {
                BacnetDataPointDummyProperties.ObjectNameProperty,
                new Tuple<PropertyDefinitionBase, string>(
                    PropertyGridRulesBacnetProperties.DataPointNameTemp,
                    nameof(ObjectName)
                )
            },
            {
                BacnetDataPointDummyProperties.ObjectTypeProperty,
                new Tuple<PropertyDefinitionBase, string>(
                    PropertyGridRulesBacnetProperties.DataPointTypeTemp,
                    nameof(ObjectType)
                )
            },
            {
                BacnetDataPointDummyProperties.UnitsProperty,
                new Tuple<PropertyDefinitionBase, string>(
                    PropertyGridRulesTemporaryProperties.Unit,
                    nameof(Units)
                )
            },
            {
                BacnetDataPointDummyProperties.AlarmPointProperty,
                new Tuple<PropertyDefinitionBase, string>(
                    PropertyGridRulesBacnetProperties.AlarmPointTemp,
                    string.Empty
                )
            },
            {
                BacnetDataPointDummyProperties.PolarityProperty,
                new Tuple<PropertyDefinitionBase, string>(
                    PropertyGridRulesBacnetProperties.PolarityTemp,
                    string.Empty
                )
            },
            {
                BacnetDataPointDummyProperties.StateMappingsProperty,
                new Tuple<PropertyDefinitionBase, string>(
                    PropertyGridRulesBacnetProperties.StateMappingsTemp,
                    string.Empty
                )
            },
            {
                BacnetDataPointDummyProperties.MinPresValueProperty,
                new Tuple<PropertyDefinitionBase, string>(
                    RALROVO.SharkPLC.IDE.Definitions.CommonMetadataProperties.MinProperty,
                    string.Empty
                )
            },
            {
                BacnetDataPointDummyProperties.MaxPresValueProperty,
                new Tuple<PropertyDefinitionBase, string>(
                    RALROVO.SharkPLC.IDE.Definitions.CommonMetadataProperties.MaxProperty,
                    string.Empty
                )
            },
            {
                BacnetDataPointDummyProperties.TrueTextProperty,
                new Tuple<PropertyDefinitionBase, string>(
                    RALROVO.SharkPLC.IDE.Definitions.CommonMetadataProperties.TrueTextProperty,
                    string.Empty
                )
            },
            {
                BacnetDataPointDummyProperties.FalseTextProperty,
                new Tuple<PropertyDefinitionBase, string>(
                    RALROVO.SharkPLC.IDE.Definitions.CommonMetadataProperties.FalseTextProperty,
                    string.Empty
                )
            }
        };

        /// <summary>
        /// Reverse map from a real variable property's Name to its dummy data point property, used
        /// to filter and translate variable change events. ToDictionary throws during type
        /// initialization if two mapped real properties share a name.
        /// </summary>
        private static readonly Dictionary<string, PropertyDefinitionBase> m_InvertedVariableProperties =
            m_VariableProperties.ToDictionary(kvp => kvp.Value.Item1.Name, kvp => kvp.Key);


        /// <summary>
        /// Registers the lookup and the subscriptions at once. Values that depend on the editor are
        /// computed only when a parent arrives.
        /// </summary>
        public BacnetServerEditorVariableItemView(VariableModelReference wrappedItem)
            : base("BACNETSERVER_EDITOR", wrappedItem)
        {
            ParentInfo = new ParentInfo();

            this.m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
            this.m_LastSetProperties = new HashSet<PropertyDefinitionBase>();
            // Storing both the wrapped reference and the view under "ISelectable" lets consumers
            // of the lookup reach either one when the row is selected.
            this.m_Lookup.SetValue("ISelectable", new object[] { this.WrappedItem, this });
            // These subscriptions are rebuilt whenever the reference's Element changes; see
            // OnWrappedItemPropertyChanged.
            UpdateVariableSubscriptions();
            UpdateMetadataSubscriptions();


            this.InitializeCommands();

            // The NotificationClass property should always be refreshed as soon as this item gets its parent
            // because it has the dependency on the controller definition (the parent of this item's container)
            IDisposable parentInfoSubscription = null;
            // One-shot handler: the first non-null Parent disposes the subscription, then
            // refreshes the notification class, the identifier and the type-change flag. If the
            // handler runs before AddPropertyChangedHandler returns, the captured variable is
            // still null and the subscription stays active.
            parentInfoSubscription = ParentInfo.AddPropertyChangedHandler(obj =>
            {
                if (obj.Parent != null)
                {
                    if (parentInfoSubscription != null)
                    {
                        parentInfoSubscription.Dispose();
                        parentInfoSubscription = null;
                    }
                    RaisePropertyChanged(nameof(NotificationClass));
                    UpdateInstance();
                    UpdateObjectTypeChange();
                }
            }, nameof(ParentInfo.Parent));
        }

        #region ====== Command Stuff =======

        /// <summary>
        /// The replace command is enabled only in the default editing mode. The contexts list
        /// exposes both the wrapped reference and this view.
        /// </summary>
        private void InitializeCommands()
        {
            this.CommandList.AddRange(new ICommand[] {
                new RoutedCommandModel<object>(
                    BacnetServerCommands.ReplaceVariable,
                    ReplaceVariable,
                    _ => EditingModes.Default.IsCurrent()
                )
            });

            this.ContextsList.AddRange(WrappedItem, this);
        }

        /// <summary>
        /// Async void command handler. It returns quietly when the editor, the resolved variable or
        /// the editor's device item is missing. Otherwise it shows a single-selection dialog of
        /// candidate variables and passes the confirmed choice to ReplaceVariableImpl.
        /// </summary>
        private async void ReplaceVariable(object _arg)
        {
            var oldVariableRef = WrappedItem;
            var oldVariable = oldVariableRef.Element;
            var editor = this.GetPredecessor<BacnetServerVariablesEditor>();
            if (editor == null || oldVariable == null)
            {
                return;
            }
            var sCI = editor.WrappedItem;
            if (sCI == null)
            {
                return;
            }
            // The controller is found among the device item's ancestors; the dialog tree and the
            // unassigned-variable filter are both scoped to it.
            var controllerRef = sCI.ParentsFirstOrDefault("controller").GetRefSafe();
            var deviceRef = sCI.GetRef();
            // Candidates are validated against the current configured object type, so a
            // replacement must be acceptable as the same BACnet type.
            var types = ObjectType;
            var validators = ValidationManager.Current.GetPropertyValidatorsForType(
                BacnetDataPointDummyProperties.ObjectTypeProperty,
                typeof(VariableModel),
                null,
                "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup"
            ).ToArray();
            // A candidate passes only if it wraps a variable model, no validator reports Error or
            // worse, at least one validator returns something other than Ignored, and
            // BacnetUnassignedVariableFilter accepts it. With an empty validator array, every
            // candidate is rejected.
            Func<IDialogItemWrapper, bool> filter = v =>
            {
                if (v is IDialogItemWrapperWithVariableModel wrapperWithVariableModel)
                {
                    VariableModel varModel = wrapperWithVariableModel.Model;
                    if (varModel == null)
                    {
                        return false;
                    }

                    bool atLeastOneValidatorCheck = false;
                    foreach (var validator in validators)
                    {
                        var curVali = validator.Validate(varModel, types);
                        if (curVali.Level >= ValidationLevel.Error)
                        {
                            return false;
                        }
                        else
                        {
                            if (curVali != ValidationResult.Ignored)
                                atLeastOneValidatorCheck = true;
                        }
                    }

                    // Return false if no validator (except Ignored) could be applied, 
                    // to be sure that the given variable may be used for the controller this editor is assigned to
                    if (!atLeastOneValidatorCheck)
                    {
                        return false;
                    }

                    if (!BacnetServerVariablesEditor.BacnetUnassignedVariableFilter(varModel, controllerRef, deviceRef))
                    {
                        return false;
                    }

                    return true;
                }

                return false;
            };
            // The same filter builds the tree and is passed twice to the dialog. A confirmed
            // result carries tuples whose first item is the chosen reference.
            var result = await AddDataPointDialog.Create(
                ((BaseChildWrapper)VariableDialogManager.Current.BuildCategoricalVariableTreeForController(
                    controllerRef,
                    filter
                )).Children,
                null,
                DataGridSelectionMode.Single,
                filter,
                filter,
                editor.WrappedItem.GetRef()
            ).ShowAsync(GT._("Replace Variable"), null, null, false);
            // Contains the variable being chosen if user selected one and pressed ok
            if (result.HasValue)
            {
                // Single selection mode, so only the first entry is used.
                var newVariableRef = result.Value.First().Item1;
                var newVariable = newVariableRef.Element;
                if (newVariable != null)
                {
                    this.ReplaceVariableImpl(oldVariableRef, oldVariable, sCI, controllerRef, deviceRef, newVariableRef, newVariable);
                }
            }
        }

        /// <summary>
        /// Runs in a fixed order: copy settings onto the new variable, move the persistent object
        /// identifier, register undo entries, assign the new variable to the device, then delete
        /// the old row.
        /// </summary>
        private void ReplaceVariableImpl(VariableModelReference oldVariableRef, VariableModel oldVariable, Item device, ItemReference controllerRef, ItemReference deviceRef, VariableModelReference newVariableRef, VariableModel newVariable)
        {
            IDocumentContext context = device.GetContext();

            // These three properties are resolved per controller, the same way NotificationClass
            // reads them and Set writes them.
            var visibleProp = PropertyGridRulesBacnetProperties.GetBacnetVisible(controllerRef);
            var assignedProp = PropertyGridRulesBacnetProperties.GetBacnetAssignedDevice(controllerRef);
            var ncProp = PropertyGridRulesBacnetProperties.GetBacnetNotificationClass(controllerRef);

            // Get all properties, with default values as defined for the *empty* BACnet variable
            // Exclude 'special' readonly properties, which are not relevant for the copy variable 
            //  - Object Instance (via ObjectIdentifier property)
            var allSettableProperties = DefinitionManager.Current.GetDefinition(BacnetDataPointDummyProperties.Empty)
                .AssignedProperties
                .Select(t => t.Value).Where(p => !p.IsReadonly);

            // Get the current notification class, so that it can be applied to the replacing variable.
            byte curNotClass = ncProp.Get(oldVariable);

            // Called before any of the writes below when the context supports undo transactions.
            if (context is IUndoTransactionDocumentContext transactionDocContext)
            {
                transactionDocContext.TransactionTreatment();
            }

            // Make a copy of the 'empty' BACnet variable and set all the settable values from the replaced 
            // variable onto the new variable
            using (var copy = new BacnetServerEditorVariableItemView(newVariableRef))
            {
                // Set parent info so that the view can access the parent document
                copy.ParentInfo.ParentSetter = this.ParentInfo.Parent;
                // Each value is read from this view, which still reflects the old variable, and
                // written through the copy's Set, which reaches the new variable with undo
                // support. The parent is assigned first so the copy can find the editor and its
                // document context.
                foreach (var curProp in allSettableProperties)
                {
                    copy.Set(curProp, curProp.Get(this));
                }
            }

            // Swap mapped variables in controller's object identifier mapping
            SwapObjectIdentifier(deviceRef, oldVariableRef, newVariableRef);
            // Add undo for object identifier mapping swap
            if (context?.UndoManager != null)
            {
                // Undo moves the identifier back to the old variable; redo moves it to the new one
                // again.
                context.UndoManager.AddUndoItem(new DelegatedUndoItem(
                    () => SwapObjectIdentifier(deviceRef, newVariableRef, oldVariableRef),
                    () => SwapObjectIdentifier(deviceRef, oldVariableRef, newVariableRef)
                    ));
                
                // Registers undo and redo for the visibility, device assignment and notification
                // class written just below.
                BacnetServerVariablesEditor.RegisterVariableAddUndoRedoAction(visibleProp, assignedProp, ncProp, context, newVariable, deviceRef, null, curNotClass, 0, false);
            }

            // Set BACnet ports specific properties as well
            visibleProp.Set(newVariable, true);
            assignedProp.Set(newVariable, deviceRef);
            ncProp.Set(newVariable, curNotClass);

            // Delete comes last because the copy above still reads the old values through this
            // view. It removes the old variable only when metadata and an editor exist.
            Delete();
        }

        /// <summary>
        /// Moves the identifier stored under source to target in the device's persistent map; for
        /// example {old: 0x00400005} becomes {new: 0x00400005}, overwriting any entry for target.
        /// It does nothing if the device is unresolved, the map has another shape, or source has no
        /// entry.
        /// </summary>
        private static void SwapObjectIdentifier(ItemReference deviceRef, VariableModelReference source, VariableModelReference target)
        {
            var device = deviceRef.Element;
            if (device != null)
            {
                if (BacnetDeviceParameters.PersistentObjectIdMapProperty.Get(device) is Dictionary<VariableModelReference, uint> objectIdMap && objectIdMap.TryGetValue(source, out uint identifier))
                {
                    objectIdMap.Remove(source);
                    objectIdMap[target] = identifier;
                }
            }
        }

        #endregion

        /// <summary>
        /// Only a change of the BACnet variable instances metadata property affects this view, and
        /// it only refreshes NotificationClass.
        /// </summary>
        private void OnMetadataPropertyChanged(Metadata metadata, string propertyName)
        {
            if (propertyName.Equals(MetadataPropertiesBacnet.BacnetVariableInstancesProperty.Name))
            {
                RaisePropertyChanged(nameof(NotificationClass));
            }
        }

        /// <summary>
        /// Translates a real property change into the view's terms. For example, a Unit change
        /// raises Units and then publishes UnitsProperty, while a PolarityTemp change has no
        /// redirect name and only publishes PolarityProperty.
        /// </summary>
        private void OnVariablePropertyChanged(VariableModel variable, string propertyName)
        {
            if (m_InvertedVariableProperties.TryGetValue(propertyName, out var prop))
            {
                // Trigger the redirecting properties, if there is any
                var redirectProp = m_VariableProperties[prop].Item2;
                if (!string.IsNullOrEmpty(redirectProp))
                {
                    RaisePropertyChanged(redirectProp);
                }
                PublishPropertyChanges(prop);
            }
        }

        /// <summary>
        /// A new Element can change every derived value. So it raises the view members and the real
        /// property names, moves the subscriptions to the new element and its metadata, and
        /// recomputes the identifier state.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            if (propertyName == nameof(DeferredReference<VariableModel>.Element))
            {
                RaisePropertyChanged(nameof(MappedVariable));
                RaisePropertyChanged(nameof(NotificationClass));
                foreach (var curProp in m_InvertedVariableProperties)
                {
                    RaisePropertyChanged(curProp.Key);
                }
                UpdateVariableSubscriptions();
                UpdateMetadataSubscriptions();
                UpdateInstance();
                UpdateObjectTypeChange();
            }
        }

        /// <summary>
        /// Drops the old subscription first so that a rebind never leaves a handler on the previous
        /// element. With no element, no subscription exists.
        /// </summary>
        private void UpdateVariableSubscriptions()
        {
            if (m_VariableSubscription != null)
            {
                m_VariableSubscription.Dispose();
                m_VariableSubscription = null;
            }

            VariableModel element = WrappedItem.Element;
            if (element != null)
            {
                string[] inverseVariablePropKeys = m_InvertedVariableProperties.Keys.ToArray();
                m_VariableSubscription = element.AddPropertyChangedHandler(OnVariablePropertyChanged, inverseVariablePropKeys);
            }
        }

        /// <summary>
        /// Works in two stages. While the metadata reference is unresolved, only its IsResolved is
        /// watched. Once it resolves, the handler calls this method again, which drops that watch
        /// and subscribes to the metadata element itself.
        /// </summary>
        private void UpdateMetadataSubscriptions()
        {
            if (m_MetadataPropertyChangedSubscription != null)
            {
                m_MetadataPropertyChangedSubscription.Dispose();
                m_MetadataPropertyChangedSubscription = null;
            }

            if (m_MetadataResolvedSubscription != null)
            {
                m_MetadataResolvedSubscription.Dispose();
                m_MetadataResolvedSubscription = null;
            }

            var metaRef = m_MetadataRef = WrappedItem.GetMetadataRef();
            if (metaRef != null)
            {
                if (!metaRef.IsResolved)
                {
                    m_MetadataResolvedSubscription = metaRef.AddPropertyChangedHandler((refer) =>
                    {
                        if (refer.IsResolved)
                        {
                            UpdateMetadataSubscriptions();
                            RaisePropertyChanged(nameof(NotificationClass));
                        }
                    }, nameof(DeferredReference<Metadata>.IsResolved));
                }
                else
                {
                    // An empty name is passed as the property filter; OnMetadataPropertyChanged
                    // checks the name itself.
                    m_MetadataPropertyChangedSubscription = metaRef.Element.AddPropertyChangedHandler(OnMetadataPropertyChanged, "");
                }
            }
        }

        #region ===== ISelectable members =====

        /// <summary>
        /// Attaching this lookup to the parent's lookup while selected makes the row's context
        /// visible through the parent; OnDeselected detaches it again.
        /// </summary>
        protected override void OnSelected()
        {
            base.OnSelected();
            var parentLookup = GlobalContext.LookupManager.GetLookup(ParentInfo.Parent, true);
            var myLookup = m_Lookup;
            if (parentLookup != null && myLookup != null)
            {
                parentLookup.AddChild(myLookup);
            }
        }

        protected override void OnDeselected()
        {
            base.OnDeselected();
            var parentLookup = GlobalContext.LookupManager.GetLookup(ParentInfo.Parent, true);
            var myLookup = m_Lookup;
            if (parentLookup != null && myLookup != null)
            {
                parentLookup.RemoveChild(myLookup);
            }
        }
        #endregion

        #region ===== IDeletable members =====

        /// <summary>
        /// Deleting is allowed only in the default editing mode, the same condition as the replace
        /// command.
        /// </summary>
        public bool CanDelete()
        {
            return EditingModes.Default.IsCurrent();
        }

        /// <summary>
        /// Does nothing without metadata or an editor. Otherwise the editor removes the wrapped
        /// variable, and ReplaceVariableImpl uses this to drop the old entry.
        /// </summary>
        public void Delete()
        {
            if (Metadata != null)
            {
                BacnetServerVariablesEditor editor = this.GetPredecessor<BacnetServerVariablesEditor>();
                if (editor == null)
                {
                    return;
                }

                editor.DeleteVariable(WrappedItem);
            }
        }

        #endregion

        #region ===== IPropertyDefinitionOverride memebers =====

        #region ===== Events and Status Information =====

        /// <summary>
        /// Maps view member names to their dummy data point properties and publishes them. An
        /// ObjectIdentifier change also refreshes ObjectInstance, ActualObjectType and the
        /// type-change flag, and an ObjectType change refreshes the flag.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName == nameof(NotificationClass))
            {
                PublishPropertyChanges(BacnetDataPointDummyProperties.NotificationClassProperty);
            }
            if (propertyName == nameof(ObjectIdentifier))
            {
                PublishPropertyChanges(BacnetDataPointDummyProperties.ObjectIdentifierProperty);
                RaisePropertyChanged(nameof(this.ObjectInstance));
                RaisePropertyChanged(nameof(this.ActualObjectType));
                UpdateObjectTypeChange();
            }
            if (propertyName == nameof(ObjectType))
            {
                PublishPropertyChanges(BacnetDataPointDummyProperties.ObjectTypeProperty);
                UpdateObjectTypeChange();
            }
            if (propertyName == nameof(Units))
            {
                PublishPropertyChanges(BacnetDataPointDummyProperties.BacnetUnitProperty);
            }
            if (propertyName == nameof(ObjectInstance))
            {
                PublishPropertyChanges(BacnetDataPointDummyProperties.ObjectInstanceProperty);
            }
            if (propertyName == nameof(IsObjectIdentifierValid))
            {
                PublishPropertyChanges(BacnetDataPointDummyProperties.IsObjectIdentifierValidProperty);
            }
            if (propertyName == nameof(MappedVariable))
            {
                PublishPropertyChanges(BacnetDataPointDummyProperties.MappedVariableProperty);
            }
            if (propertyName == nameof(ObjectName))
            {
                PublishPropertyChanges(BacnetDataPointDummyProperties.ObjectNameProperty);
            }
            if (propertyName == nameof(NotificationClass))
            {
                PublishPropertyChanges(BacnetDataPointDummyProperties.NotificationClassProperty);
            }
        }

        /// <summary>
        /// The application-wide event is skipped once for a property recorded by Set, and that
        /// entry is consumed. An entry stays until a change for that property arrives. The change
        /// on the dummy property name is raised in every case.
        /// </summary>
        private void PublishPropertyChanges(PropertyDefinitionBase prop)
        {
            // Only publish the PropertyChanged event if the change was not caused by the last Set() call
            if (!this.m_LastSetProperties.Remove(prop))
            {
                ApplicationEvents.PropertyChangedEvent.Publish(new ValueTuple<object, PropertyDefinitionBase>(this, prop));
            }
            RaisePropertyChanged(prop.Name);
        }
        #endregion

        /// <summary>
        /// Release mananged and unmanaged resources
        /// </summary>
        public void Dispose()
        {
            m_MetadataRef = null;
            if (m_VariableSubscription != null)
            {
                m_VariableSubscription.Dispose();
                m_VariableSubscription = null;
            }
            if (m_MetadataPropertyChangedSubscription != null)
            {
                m_MetadataPropertyChangedSubscription.Dispose();
                m_MetadataPropertyChangedSubscription = null;
            }
            if (m_MetadataResolvedSubscription != null)
            {
                m_MetadataResolvedSubscription.Dispose();
                m_MetadataResolvedSubscription = null;
            }
            // The lookup is detached from the parent's lookup only if a parent is known.
            // Afterwards m_Lookup is null, which OnSelected and OnDeselected tolerate.
            if (m_Lookup != null)
            {
                if (ParentInfo.Parent != null)
                {
                    LookupBase parentLookup = GlobalContext.LookupManager.GetLookup(ParentInfo.Parent, true);
                    if (parentLookup != null)
                    {
                        parentLookup.RemoveChild(m_Lookup);
                    }
                }
                m_Lookup = null;
            }
        }

        /// <summary>
        /// A property applies to this view when it is defined for the empty BACnet data point
        /// definition.
        /// </summary>
        public bool IsDefinedFor(PropertyDefinitionBase prop)
        {
            return prop.IsDefinedFor(BacnetDataPointDummyProperties.Empty);
        }

        /// <summary>
        /// Remarks:
        /// For some properties, default value is implicitely defined by surrounding document objects, e.g. the Metadata for a variable. 
        /// Thus the returned default value might change by modifications of the document.
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public bool HasDefaultValue(PropertyDefinitionBase prop)
        {
            // Only ObjectName and AlarmPoint can report a non-default value, and only when
            // metadata exists and overrides its default. Every other property, mapped ones
            // included, counts as default.
            if (prop.Equals(BacnetDataPointDummyProperties.ObjectNameProperty))
            {
                Metadata meta = Metadata;
                if (meta != null && !MetadataPropertiesBacnet.DataPointNameProperty.HasDefaultValue(meta))
                {
                    return false;
                }
            }
            if (prop.Equals(BacnetDataPointDummyProperties.AlarmPointProperty))
            {
                Metadata meta = Metadata;
                if (meta != null && !MetadataPropertiesBacnet.AlarmPointProperty.HasDefaultValue(meta))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// value is always filled from Get, even when the method returns false.
        /// </summary>
        public bool TryGetNonDefaultValue(PropertyDefinitionBase prop, out object value)
        {
            value = this.Get(prop);
            return !this.HasDefaultValue(prop);
        }

        /// <summary>
        /// Resolution order: adapter allocations, then the computed view members, then mapped real
        /// properties read from the resolved variable. Anything else, or a mapped property of an
        /// unresolved variable, returns the property's DefaultValue.
        /// </summary>
        public object Get(PropertyDefinitionBase prop)
        {
            if (prop.Equals(ViewToViewModelAdapter.AdapterAllocations))
            {
                return this.m_AdapterAllocations;
            }
            if (prop.Equals(BacnetDataPointDummyProperties.ObjectInstanceProperty))
            {
                return ObjectInstance;
            }
            if (prop.Equals(BacnetDataPointDummyProperties.ObjectNameProperty))
            {
                return ObjectName;
            }
            if (prop.Equals(BacnetDataPointDummyProperties.BacnetUnitProperty))
            {
                return Units;
            }
            if (prop.Equals(BacnetDataPointDummyProperties.ObjectIdentifierProperty))
            {
                return ObjectIdentifier;
            }
            if (prop.Equals(BacnetDataPointDummyProperties.MappedVariableProperty))
            {
                return WrappedItem;
            }
            if (prop.Equals(BacnetDataPointDummyProperties.IsObjectIdentifierValidProperty))
            {
                return IsObjectIdentifierValid;
            }
            if (prop.Equals(BacnetDataPointDummyProperties.NotificationClassProperty))
            {
                return NotificationClass;
            }

            if (m_VariableProperties.TryGetValue(prop, out Tuple<PropertyDefinitionBase, string> realProp))
            {
                VariableModel variable = this.WrappedItem.Element;
                if (variable != null)
                {
                    return realProp.Item1.Get(variable);
                }
            }

            return prop.DefaultValue;
        }

        /// <summary>
        /// Writes reach the real variable through undo-aware helpers. Computed members such as
        /// ObjectInstance or ObjectIdentifier are not written, though they are still recorded in
        /// m_LastSetProperties.
        /// </summary>
        public void Set(PropertyDefinitionBase prop, object value)
        {
            // Save the property to the local collection, to be able to recognize and adapt the situation later when getting PropertyChanged events
            m_LastSetProperties.Add(prop);
            // NotificationClass is not in m_VariableProperties, so this branch is its only write
            // path. It needs metadata, an editor, a controller above the editor's item and a
            // resolved variable.
            if (prop.Equals(BacnetDataPointDummyProperties.NotificationClassProperty) && Metadata != null)
            {
                BacnetServerVariablesEditor beditor = this.GetPredecessor<BacnetServerVariablesEditor>();
                // beditor is accessed via Parent, so it may be null
                if (beditor != null)
                {
                    var controller = beditor.WrappedItem.ParentsAndSelfFirstOrDefault("controller");
                    if (controller != null)
                    {
                        PropertyDefinitionBase<byte> ncProp = PropertyGridRulesBacnetProperties.GetBacnetNotificationClass(controller.GetRef());
                        if (this.WrappedItem.IsResolved)
                        {
                            VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(ncProp, this.WrappedItem.Element, value, GetParentDocumentContext(), true);
                        }
                    }
                }
            }

            // The document context used for undo is null when no editor is found.
            if (m_VariableProperties.TryGetValue(prop, out Tuple<PropertyDefinitionBase, string> realProp)
                && this.WrappedItem.Element != null)
            {
                VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(realProp.Item1, this.WrappedItem.Element, value, GetParentDocumentContext(), true);
            }
        }

        /// <summary>
        /// Combines the configured type with the given instance; for example, type value 2 and
        /// instance 7 give (2 &lt;&lt; 22) | 7 = 0x00800007. Without an editor nothing is written.
        /// </summary>
        internal void ForceSetInstance(uint uintValue)
        {
            uint arg = (((uint)ObjectType) << 22) | uintValue;

            BacnetServerVariablesEditor beditor = this.GetPredecessor<BacnetServerVariablesEditor>();
            if (beditor != null)
            {
                beditor.UpdateObjectIdentifier(this.WrappedItem, arg);
            }
        }

        /// <summary>
        /// Returns true when the instance is unchanged or no editor exists. Otherwise it asks the
        /// editor whether the identifier built from the configured type and the instance is unused.
        /// </summary>
        internal bool IsIdentifierFree(uint uintValue)
        {
            uint expID = ((uint)ObjectType << 22) | uintValue;

            BacnetServerVariablesEditor beditor = this.GetPredecessor<BacnetServerVariablesEditor>();
            if (this.ObjectInstance == uintValue)
            {
                // Always return true if the identifier is not changed
                return true;
            }
            return beditor == null || beditor.IsObjectIdentifierFree(expID);
        }

        /// <summary>
        /// Supplies the context for the undo entries created in Set; null when no editor is found.
        /// </summary>
        private IDocumentContext GetParentDocumentContext()
        {
            BacnetServerVariablesEditor beditor = this.GetPredecessor<BacnetServerVariablesEditor>();
            if (beditor != null)
            {
                return beditor.WrappedItem.GetContext();
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region ===== Object Instance Evaluation ======
        public void Refresh()
        {
        }
        /// <summary>
        /// Validity is set before the identifier, so any recomputation triggered by the identifier
        /// change sees the new validity. Without an editor, the identifier becomes 0 and is marked
        /// invalid.
        /// </summary>
        public void UpdateInstance()
        {
            IsObjectIdentifierValid = TryGetObjectIdentifier(out uint identifier);
            ObjectIdentifier = identifier;
        }

        /// <summary>
        /// For example, configured type value 1 with identifier 0x00000005 (type bits 0) gives
        /// true, and an invalid identifier always gives true.
        /// </summary>
        private void UpdateObjectTypeChange()
        {
            HasObjectTypeChange = (!IsObjectIdentifierValid) || (ObjectType != ActualObjectType);
        }

        /// <summary>
        /// Returns false without an editor, leaving result at 0.
        /// </summary>
        private bool TryGetObjectIdentifier(out uint result)
        {
            result = 0;
            BacnetServerVariablesEditor beditor = this.GetPredecessor<BacnetServerVariablesEditor>();
            return beditor != null && beditor.TryGetObjectIdentifier(this.WrappedItem, out result);
        }

        #endregion

        public bool FocusOnLoad
        {
            get; set;
        }

        public bool SelectOnLoad
        {
            get; set;
        }
    }
}
