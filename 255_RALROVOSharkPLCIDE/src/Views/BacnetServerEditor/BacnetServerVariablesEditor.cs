/*
 * Edits which variables a BACnet server device exposes and what object identifier each one has, as
 * an observable list of row views. The constructor builds a local lookup, the commands, and one
 * row for each variable whose BACnet instance under the parent controller is assigned to this
 * device. Variable-model updates, deploy completion, BACnet metadata changes and changes to the
 * device's identifier map add, remove or refresh those rows while the editor lives. Adding,
 * removing and renumbering variables write BACnet properties or the device's persistent identifier
 * map and register undo items in the document's undo manager. Dispose releases the subscriptions
 * and rows and clears the shared references, which the public entry points then treat as a
 * disposed state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Bindable.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Extensions.Documents;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Document.Interfaces;
using RALROVO.ApplicationModel.Infrastructure.Focusing.Manager;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Text;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.IconLibrary;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.SystemModel;
using RALROVO.SharkPLC.IDE.Definitions.Types;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views.BacnetServerEditor.Commands;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser.Commands;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Definitions.Hardware;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
using RALROVO.SharkPLC.IDE.Definitions.View;
using Microsoft.Practices.Composite.Presentation.Events;
using ValidationResult = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult;
using ValidationLevel = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult.Levels;
using Helper = RALROVO.ApplicationModel.View.Sorting.Helper;

namespace RALROVO.SharkPLC.IDE.Views.BacnetServerEditor {
    /// <summary>
    /// Model, který reprezentuje view pro editaci proměnných BACnet serveru
    /// </summary>
    public class BacnetServerVariablesEditor : ListViewModelBase<IBacnetServerVariablesEditorItemView>, IActivable, IColumnProvider, IChild<object>, ICommandable, ILocallyCommandable, IDisposable, IFocusable, IGuiContextProvider {
        #region Variables

        /// <summary>
        /// Key passed to BacnetEditorColumns.Create in GetColumns to identify the grid session for
        /// this editor.
        /// </summary>
        public const string DataGridSessionKey = "BacnetServerVariablesEditor";

        /// <summary>
        /// View key registered in the static constructor and passed to ViewsManager.GetView, so
        /// every row created in AddLazyVariable is a BacnetServerEditorVariableItemView.
        /// </summary>
        public const string DefaultViewKey = "BACNETSERVER_VARIABLES_EDITOR";

        /// <summary>
        /// Values held in m_DisposedState: Dispose moves it from DisposedNone to DisposedInProgress
        /// once, and it is never set back.
        /// </summary>
        private const int DisposedNone = 0;

        private const int DisposedInProgress = 1;

        /// <summary>
        /// Properties whose change events the metadata subscription in InitializeLazyChildren
        /// reacts to; other property changes are filtered out before the handler runs.
        /// </summary>
        private static readonly PropertyDefinitionBase[] m_LazyVariableProperties = {MetadataPropertiesBacnet.BacnetVariableInstancesProperty};

        /// <summary>Item obsahující data pro editaci</summary>
        private Item m_WrappedItem;

        /// <summary>
        /// Lokální lookup
        /// </summary>
        private volatile LookupBase m_Lookup;

        private IDisposable m_ChildrenCollectionSubscription;

        /// <summary>
        /// Disposal callback returned by BacnetEditorColumns.Create, released together with the
        /// grid session in CleanupColumnData.
        /// </summary>
        private IDisposable m_ColumnDisposeCallback;

        /// <summary>
        /// Subscriptions created in the constructor and its helpers; Dispose releases the ones it
        /// knows about and sets them to null.
        /// </summary>
        private IDisposable m_LookupSubscription;
        private IDisposable m_BacnetMetadataChangedSubscription;
        private IDisposable m_VariableModelUpdatedSubscription;
        private IDisposable m_WrappedItemPropertyChangedSubscription;
        private IDisposable m_DeployFinishedSubscription;
        /// <summary>
        /// Guards m_LazyVariables and the matching Children changes; AddLazyVariable and
        /// RemoveLazyVariable take it again while OnVariableModelUpdated holds it, which works
        /// because Monitor locks are reentrant on the same thread.
        /// </summary>
        private readonly object m_LazyVariableLocker = new object();

        /// <summary>
        /// Dispose state, changed only through Interlocked so a second Dispose call returns at once
        /// and the public methods can stop after disposal started.
        /// </summary>
        private int m_DisposedState;

        #endregion

        #region Private data

        /// <summary>
        /// Handlers kept so CleanupColumnData can detach them from CurrentFilter and CurrentSort
        /// before those are dropped.
        /// </summary>
        private PropertyChangedEventHandler m_CurrentFilterPropertyChangedHandler;

        private PropertyChangedEventHandler m_CurrentSortPropertyChangedHandler;

        /// <summary>
        /// Grid session returned by BacnetEditorColumns.Create; a later GetColumns call or Dispose
        /// releases it.
        /// </summary>
        private DataGridSession m_DataGridSession;

        /// <summary>
        /// Row view for each variable reference currently shown; every entry is also in Children,
        /// and AddLazyVariable uses the key to avoid duplicate rows.
        /// </summary>
        private Dictionary<VariableModelReference, IBacnetServerVariablesEditorItemView> m_LazyVariables;

        /// <summary>
        /// Backing field of ScrollIntoView; it holds null again after every assignment.
        /// </summary>
        private BacnetServerEditorVariableItemView m_ScrollIntoView;

        /// <summary>
        /// Backing field of ClearSelection, set to true by DeselectAll.
        /// </summary>
        private bool m_ClearSelection;

        #endregion

        #region Constructors

        /// <summary>
        /// The order matters: commands and children are set up before InitializeLazyChildren fills
        /// Children, and the wrapped item must be stored first because every init step reads it.
        /// </summary>
        public BacnetServerVariablesEditor(Item bacnetServerDevice) : base(true) {
            m_WrappedItem = bacnetServerDevice;
            ParentInfo = new ParentInfo();
            // The lookup must exist before the property-changed subscription below, since
            // OnActivated and the selection handler rely on it.
            InitializeLookup();
            InitializeCommands();
            // Children must exist before InitializeLazyChildren, because AddLazyVariable appends
            // each new row to it.
            InitializeChildren();
            InitializeLazyChildren();

            // Only a change of the persistent object-id map is acted on by the handler; every
            // other property name is ignored there.
            m_WrappedItemPropertyChangedSubscription = WrappedItem.AddPropertyChangedHandler(OnWrappedItemPropertyChanged, string.Empty);
        }

        /// <summary>
        /// Runs once per type, before any instance exists, so the view factory for DefaultViewKey
        /// is in place when the first row is requested.
        /// </summary>
        static BacnetServerVariablesEditor() {
            ViewsManager.RegisterView<VariableModelReference, BacnetServerEditorVariableItemView>(DefaultViewKey);
        }

        #endregion

        #region Init management

        /// <summary>
        /// Creates this editor's lookup, seeds its selection with the device and the editor, and
        /// keeps that selection consistent when it changes.
        /// </summary>
        private void InitializeLookup() {
            // The factory runs only when the lookup manager has no lookup for this editor yet, in
            // which case a CompositeLookup is created.
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, _ => new CompositeLookup());
            m_Lookup.SetValue("ISelectable", new object[] { WrappedItem, this });
            // Runs on every selection change; the volatile field is copied to a local so a
            // concurrent Dispose setting it to null is seen as a plain return.
            m_LookupSubscription = m_Lookup.Subscribe<object>(
                "ISelectable",
                (selected, args) => {
                    var lut = m_Lookup;
                    if (lut == null) return;
                    using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup)) {
                        try {
                            // Nothing selected in the grid and no server device among the
                            // selection: fall back to the device plus this editor, so the
                            // selection is never left empty.
                            if (selected.OfType<IBacnetServerVariablesEditorItemView>().FirstOrDefault() == null) {
                                if (selected.OfType<Item>().WhereIsItem("hw.server.device")
                                        .FirstOrDefault() == null) {
                                    lut.SetValue("ISelectable", new object[] { WrappedItem, this });
                                }
                            } else if (selected.OfType<Item>().WhereIsItem("hw.server.device")
                                           .FirstOrDefault() !=
                                       null) {
                                // A grid row is selected while the server device is still in the
                                // selection, so the selection is cleared instead of mixing the two
                                // kinds.
                                lut.SetValue("ISelectable", new object[0]);
                            }
                        } catch {
                            // Context je odstraňován... prostě ignorujeme
                        }
                    }
                }
            );

            // Registers the editor itself as a context object alongside the lookup.
            ContextsList.Add(this);
        }

        /// <summary>
        /// Registers the sort commands, which only run while UserSort is set, and the add-variable
        /// command, which only runs in the default editing mode.
        /// </summary>
        private void InitializeCommands() {
            // Sorting commands
            CommandList.AddRange(new ICommand[] {
                new RoutedCommandModel<object>(BaseCommands.Sort,
                                               x => Helper.SetSort(UserSort, x as SortBase),
                                               x => UserSort != null),
                new RoutedCommandModel<object>(BaseCommands.SortMultiselect,
                                               x => Helper.SetSortMultiselect(UserSort, x as SortBase),
                                               x => UserSort != null),

                // Bacnet server variables
                new RoutedCommandModel<object>(BacnetServerCommands.AddVariable,
                                               async x => {
                                                   // Clears the current row selection before the dialog
                                                   // opens; ToList takes a snapshot so the loop does
                                                   // not enumerate Children while changing selection.
                                                   foreach (var v in Children.Where(v => ((ISelectable) v).IsSelected).ToList()) {
                                                       ((ISelectable) v).IsSelected = false;
                                                   }

                                                   // The controller owning this device supplies the
                                                   // BACnet property definitions and the variable tree
                                                   // shown in the dialog.
                                                   var controllerRef =
                                                       this.WrappedItem.ParentsFirstOrDefault("controller")
                                                           .GetRefSafe();
                                                   var deviceRef = WrappedItem.GetRef();

                                                   // Validators for the BACnet object-type property in
                                                   // the default group; the filter below runs them once
                                                   // for each data point type.
                                                   var validators = ValidationManager.Current.GetPropertyValidatorsForType(BacnetDataPointDummyProperties.ObjectTypeProperty, typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup").ToArray();
                                                   // A variable is offered only if some
                                                   // BacnetDataPointType passes validation and it is
                                                   // not already assigned to this device. For a type to
                                                   // pass, no validator may report Error or worse, and
                                                   // at least one must return something other than
                                                   // Ignored. Example: for type X, validator A returns
                                                   // Ignored and B returns a level below Error, so X
                                                   // passes; if C then reported Error, X is rejected
                                                   // and the next type is tried.
                                                   Func<IDialogItemWrapper, bool> filter = obj => {
                                                       if (obj is IDialogItemWrapperWithVariableModel vm) {
                                                           var model = vm.Model;
                                                           if (model == null) return false;
                                                           var anyValid = false;

                                                           // Every value of the enum is tried; the loop stops
                                                           // at the first type that passes.
                                                           foreach (BacnetDataPointType type in Enum.GetValues(typeof(BacnetDataPointType)).Cast<BacnetDataPointType>())
                                                           {
                                                               var anyPositive = false;
                                                               var mustReject = false;
                                                               foreach (var validator in validators)
                                                               {
                                                                   var validationResult = validator.Validate(model, type);
                                                                   // One result at Error level or above rejects this
                                                                   // type, whatever the other validators say.
                                                                   if (validationResult.Level >= ValidationLevel.Error)
                                                                   {
                                                                       mustReject = true;
                                                                       break;
                                                                   }
                                                                   // Ignored results do not count as support; a type
                                                                   // where every validator ignores the model does not
                                                                   // pass.
                                                                   if (validationResult != ValidationResult.Ignored) anyPositive = true;
                                                               }
                                                               if(!mustReject){
                                                                   if (anyPositive)
                                                                   {
                                                                       anyValid = true;
                                                                       break;
                                                                   }
                                                               }
                                                           }
                                                           // Variables with no acceptable data point type are
                                                           // hidden from the dialog.
                                                           if (!anyValid) return false;

                                                           // Drops variables whose BACnet instance is already
                                                           // assigned to this device; ones assigned to another
                                                           // device stay selectable and are moved below.
                                                           if (!BacnetUnassignedVariableFilter(model, controllerRef, deviceRef)) return false;

                                                           return true;
                                                       }
                                                       return false;
                                                   };
                                                   // The same filter restricts the tree, the dialog's
                                                   // item filter and its selection filter; the dialog
                                                   // also receives this device's reference.
                                                   var result = await AddDataPointDialog.Create(
                                                                                      ((BaseChildWrapper) VariableDialogManager.Current.BuildCategoricalVariableTreeForController(controllerRef, filter)).Children,
                                                                                      null,
                                                                                      DataGridSelectionMode.Extended,
                                                                                      filter,
                                                                                      filter,
                                                                                      deviceRef).ShowAsync(GT._("Select Variables"));
                                                   // A cancelled dialog has no value and changes
                                                   // nothing.
                                                   if (result.HasValue) {
                                                       var visibleProp = controllerRef.GetBacnetVisible();
                                                       var assignedProp = controllerRef.GetBacnetAssignedDevice();
                                                       var notifyClassProp = controllerRef.GetBacnetNotificationClass();
                                                       var context = WrappedItem.GetContext();
                                                       var deviceParams = DeviceProperties.DeviceParameters.Get(WrappedItem);
                                                       var classes = BacnetDeviceParameters.NotificationClassesProperty.Get(deviceParams);
                                                       // New assignments use the ClassId of the device's
                                                       // first notification class, or 0 when the list is
                                                       // null or empty.
                                                       var notifClassId = classes == null ? (byte)0 : classes.Select(nc => BacnetNotificationClassProperties.ClassIdProperty.Get(nc)).FirstOrDefault();
                                                       foreach (var target in result.Value) {
                                                           var reference = target.Item1;
                                                           if (reference == null) continue;
                                                           var vmodel = reference.Element;
                                                           if (vmodel == null) continue;
                                                           // A variable that is not yet BACnet visible is made
                                                           // visible and assigned here; its undo item records
                                                           // that it did not exist before, so undo hides it
                                                           // again.
                                                           if (!visibleProp.Get(vmodel)) {
                                                               visibleProp.Set(vmodel, true);
                                                               assignedProp.Set(vmodel, deviceRef);
                                                               notifyClassProp.Set(vmodel, notifClassId);
                                                               // Null previous device, old class 0 and wasExisting
                                                               // false tell the undo step to hide the variable
                                                               // instead of restoring an earlier assignment.
                                                               RegisterVariableAddUndoRedoAction(visibleProp, assignedProp, notifyClassProp, context, vmodel, deviceRef, null, notifClassId, 0, false);

                                                           } else {
                                                               // A visible variable is moved only if it belongs to
                                                               // another device; the undo item keeps its previous
                                                               // device and class so undo moves it back.
                                                               var oldNotifyClass = notifyClassProp.Get(vmodel);
                                                               var oldAssigned = assignedProp.Get(vmodel);
                                                               // A visible variable already assigned to this device
                                                               // is left as it is, and no undo item is added.
                                                               if (!Equals(oldAssigned, deviceRef)) {
                                                                   assignedProp.Set(vmodel, deviceRef);
                                                                   notifyClassProp.Set(vmodel, notifClassId);
                                                                   RegisterVariableAddUndoRedoAction(visibleProp, assignedProp, notifyClassProp, context, vmodel, deviceRef, oldAssigned, notifClassId, oldNotifyClass, true);
                                                               }
                                                           }
                                                       }
                                                   }
                                               },
                                               x => EditingModes.Default.IsCurrent())
            });
        }

        /// <summary>
        /// Starts with an empty collection; InitializeLazyChildren fills it.
        /// </summary>
        private void InitializeChildren() {
            Children = new ObservableCollectionImpl<IBacnetServerVariablesEditorItemView>();
        }

        /// <summary>
        /// Fills the row list from the current variables, then subscribes to the three events that
        /// keep it in step with the model.
        /// </summary>
        private void InitializeLazyChildren() {
            m_LazyVariables = new Dictionary<VariableModelReference, IBacnetServerVariablesEditorItemView>();

            // The controller and device references are captured once here and used by the metadata
            // handler below for the editor's lifetime.
            var controllerItem = WrappedItem.Parents().WhereIsItem("controller").FirstOrDefault() as Item;
            var controllerRef = controllerItem.GetRef();
            var deviceRef = WrappedItem.GetRef();

            // nejdriv pouhy vypis variables
            foreach (var varRef in GetLazyDataPoints()) {
                AddLazyVariable(varRef);
            }

            // When the variable model is updated, OnVariableModelUpdated recomputes the full set
            // and adds or removes rows on the UI thread.
            m_VariableModelUpdatedSubscription = CodeModelEvents.VariableModelUpdatedEvent.Subscribe(OnVariableModelUpdated, ThreadOption.UIThread);

            // After a deploy, each row re-reads its BACnet instance, since object identifiers may
            // have changed.
            m_DeployFinishedSubscription = BuildEvents.DeployFinishedEvent.Subscribe(
                _ => {
                    UpdateLazyInstances();
                }, ThreadOption.UIThread);

            // Handles changes to a variable's BACnet instances: the row is added when the instance
            // under this controller is assigned to this device, and removed otherwise.
            m_BacnetMetadataChangedSubscription = ApplicationEvents.PropertyChangedEvent.Subscribe(
                args => {
                    var metadata = args.Item1 as Metadata;
                    var var = metadata.Target as VariableModelReference;
                    if (var == null) return;
                    var belongsHere = false;
                    if (PropertyGridRulesBacnetProperties.TryGetInstance(metadata, controllerRef, out var instance, out _) &&
                        deviceRef.Equals(instance.AssignedDevice)) {
                        belongsHere = true;
                    }

                    // AddLazyVariable ignores references already listed and RemoveLazyVariable
                    // ignores missing ones, so repeated events do not duplicate or fail.
                    if (belongsHere) {
                        AddLazyVariable(var);
                    } else {
                        RemoveLazyVariable(var);
                    }
                },
                ThreadOption.UIThread, args => args.Item1 is Metadata && m_LazyVariableProperties.Contains(args.Item2));
        }

        /// <summary>
        /// Attaches this editor's lookup as a child of the enclosing BacnetServerEditor's lookup;
        /// nothing happens after Dispose or without such an ancestor.
        /// </summary>
        protected override void OnActivated() {
            var lut = m_Lookup;
            if (lut == null) return;
            // The ancestor is looked up on each activation rather than cached.
            var predecessor = this.GetPredecessor<BacnetServerEditor>();
            if (predecessor == null) return;
            var parentLut = GlobalContext.LookupManager.GetLookup(predecessor);
            if (parentLut != null) parentLut.AddChild(lut);
        }

        /// <summary>
        /// Undoes OnActivated by detaching the lookup from the same ancestor's lookup.
        /// </summary>
        protected override void OnDeactivated() {
            var lut = m_Lookup;
            if (lut == null) return;
            var predecessor = this.GetPredecessor<BacnetServerEditor>();
            if (predecessor == null) return;
            var parentLut = GlobalContext.LookupManager.GetLookup(predecessor);
            if (parentLut != null) parentLut.RemoveChild(lut);
        }

        /// <summary>
        /// Reacts only to the persistent object-id map, whose entries the rows display as instance
        /// identifiers.
        /// </summary>
        private void OnWrappedItemPropertyChanged(Item source, string propertyName) {
            if (propertyName.Equals(BacnetDeviceParameters.PersistentObjectIdMapProperty.Name)) {
                UpdateLazyInstances();
            }
        }

        /// <summary>
        /// Asks every row to refresh its BACnet instance data while holding the row lock, so rows
        /// are not added or removed meanwhile.
        /// </summary>
        private void UpdateLazyInstances() {
            Monitor.Enter(m_LazyVariableLocker);

            foreach (var child in m_LazyVariables.Values.OfType<BacnetServerEditorVariableItemView>()) {
                child.UpdateInstance();
            }

            Monitor.Exit(m_LazyVariableLocker);
        }

        /// <summary>
        /// Reconciles the rows with a freshly computed set of assigned variables. Example: rows {a,
        /// b} and a new set {b, c}: a is removed, b stays, and c is added.
        /// </summary>
        private void OnVariableModelUpdated(bool obj) {
            var newItemsRefs = GetLazyDataPoints();
            Monitor.Enter(m_LazyVariableLocker);

            // Keys are copied to an array because RemoveLazyVariable changes the dictionary; each
            // key found in the new set is removed from it, so afterwards the set holds only
            // variables that still need a row.
            foreach (var key in m_LazyVariables.Keys.ToArray()) {
                if (!newItemsRefs.Remove(key)) {
                    RemoveLazyVariable(key);
                }
            }

            // Only references that had no row before are left here.
            foreach (var kvp in newItemsRefs) {
                AddLazyVariable(kvp);
            }

            Monitor.Exit(m_LazyVariableLocker);
        }

        /// <summary>
        /// Collects references of all variables whose BACnet instance under this device's
        /// controller is assigned to this device; variables without an existing reference or
        /// metadata are skipped.
        /// </summary>
        private HashSet<VariableModelReference> GetLazyDataPoints() {
            var lazyDataPoints = new HashSet<VariableModelReference>();
            var controllerItem = WrappedItem.Parents().WhereIsItem("controller").FirstOrDefault() as Item;
            var controllerRef = controllerItem.GetRef();
            var deviceRef = WrappedItem.GetRef();

            var allVariables = GetAllVariables();

            foreach (var variable in allVariables) {
                // TryGetExisting is used so that only references and metadata that already exist
                // are looked at.
                if (VariableModelReference.TryGetExisting(variable, out var varRef) &&
                    MetadataReference.TryGetExisting(varRef, out var metadataRef)) {
                    var metadata = metadataRef.Element;
                    if (metadata != null &&
                        PropertyGridRulesBacnetProperties.TryGetInstance(metadata, controllerRef, out var instance, out _) &&
                        deviceRef.Equals(instance.AssignedDevice)) {
                        lazyDataPoints.Add(varRef);
                    }
                }
            }

            return lazyDataPoints;
        }

        /// <summary>
        /// Returns the row for a reference, or null when it is not listed.
        /// </summary>
        private IBacnetServerVariablesEditorItemView GetLazyVariableView(VariableModelReference varRef) {
            m_LazyVariables.TryGetValue(varRef, out var view);
            return view;
        }

        /// <summary>
        /// Creates and lists a row for the reference, unless it already has one.
        /// </summary>
        private void AddLazyVariable(VariableModelReference varRef) {
            Monitor.Enter(m_LazyVariableLocker);

            var view = GetLazyVariableView(varRef);
            // The lock is released on this early return as well as at the end.
            if (view != null) {
                Monitor.Exit(m_LazyVariableLocker);
                return;
            }

            // The row comes from the factory registered for DefaultViewKey and is stored in the
            // dictionary and in Children together, so the two stay in step.
            view = ViewsManager.GetView<IBacnetServerVariablesEditorItemView>(DefaultViewKey, varRef);
            m_LazyVariables[varRef] = view;
            Children.Add(view);

            Monitor.Exit(m_LazyVariableLocker);
        }

        /// <summary>
        /// Removes the row from both the dictionary and Children; references without a row are
        /// ignored.
        /// </summary>
        private void RemoveLazyVariable(VariableModelReference varRef) {
            Monitor.Enter(m_LazyVariableLocker);

            var view = GetLazyVariableView(varRef);
            if (view != null) {
                m_LazyVariables.Remove(varRef);
                Children.Remove(view);
            }

            Monitor.Exit(m_LazyVariableLocker);
        }

        /// <summary>
        /// Each call takes a new flat snapshot of every variable from the variable manager.
        /// </summary>
        private VariableModel[] GetAllVariables() {
            return VariableManager.Current.GetFlatSnapshot();
        }

        #endregion

        #region Current selection object

        /// <summary>
        /// Selects and scrolls to the row whose variable has the same full path as the given
        /// VariableModel; other argument types and variables without a row are ignored.
        /// </summary>
        internal void SelectVariable(object x) {
            if (x is VariableModel varModel) {
                // Rows are matched by full path string, not by reference identity.
                var child = Children.OfType<BacnetServerEditorVariableItemView>().FirstOrDefault(item =>
                    item.MappedVariable.GetFullPath() == varModel.FullPath);
                if (child == null) return;
                // Any previous selection is cleared first, so only the target row ends up
                // selected.
                foreach (var ch in Children.Where(ch => ((ISelectable) ch).IsSelected)) {
                    ((ISelectable) ch).IsSelected = false;
                }

                // nasypeme selected indikator, jen když se nacházíme v aktivním px
                if (child.IsActive) {
                    // An active row is selected at once; otherwise the row is flagged to select
                    // itself when it loads.
                    child.IsSelected = true;
                } else {
                    child.SelectOnLoad = true;
                }

                // Signals the view to bring the row into view.
                ScrollIntoView = child;
            }
        }

        /// <summary>
        /// Sets ClearSelection, whose change notification tells the view to drop its selection.
        /// </summary>
        private void DeselectAll() {
            ClearSelection = true;
        }

        /// <summary>
        /// Hides a variable from BACnet if it is assigned to this device, and records an undo item
        /// that makes it visible again with the same device and notification class.
        /// </summary>
        public void DeleteVariable(VariableModelReference varRef) {
            // Does nothing once Dispose has started or finished.
            if (Interlocked.CompareExchange(ref m_DisposedState, 0, 0) == DisposedInProgress) return;
            if (varRef == null || !varRef.IsResolved)
                return;
            var varModel = varRef.Element;
            if (varModel == null)
                return;
            // Reads m_WrappedItem through Interlocked; Dispose sets it to null, so null here means
            // the editor is disposed.
            var currentItem = Interlocked.CompareExchange(ref m_WrappedItem, m_WrappedItem, m_WrappedItem);
            if (currentItem == null)
                return; // already disposed

            var controllerRefSafe = currentItem.ParentsFirstOrDefault("controller")
                .GetRefSafe();
            if (controllerRefSafe == null) return;
            var deviceRef = currentItem.GetRef();
            var visibleProp = controllerRefSafe.GetBacnetVisible();
            var assignedProp = controllerRefSafe.GetBacnetAssignedDevice();
            var notifyClassProp = controllerRefSafe.GetBacnetNotificationClass();

            // Only variables assigned to this device are hidden; others are left as they are.
            if (Equals(assignedProp.Get(varModel), deviceRef)) {
                var context = WrappedItem.GetContext();
                if (context != null && context.UndoManager != null) {
                    // A transactional document context gets TransactionTreatment before the undo
                    // item is added.
                    if (context is IUndoTransactionDocumentContext itemContext)
                        itemContext.TransactionTreatment();
                    var oldClass = notifyClassProp.Get(varModel);
                    // Undo makes the variable visible, reassigns it to this device and restores
                    // the class read before the change; redo only hides it again.
                    context.UndoManager.AddUndoItem(VariableBrowserUndoHelpers.CreateWeakUndoItem(varModel,
                        variable => {
                            visibleProp.Set(variable, true);
                            assignedProp.Set(variable, deviceRef);
                            notifyClassProp.Set(variable, oldClass);
                        },
                        variable => { visibleProp.Set(variable, false); }));
                }

                // Only visibility is cleared; the assigned device and notification class keep
                // their values.
                visibleProp.Set(varModel, false);
            }
        }

        /// <summary>
        /// Looks up the persistent object identifier for a variable in this device's map. Result is
        /// 0 and the return is false when the editor is disposed, there is no map, or the variable
        /// has no entry.
        /// </summary>
        public bool TryGetObjectIdentifier(VariableModelReference varRef, out uint result) {
            result = 0;
            if (Interlocked.CompareExchange(ref m_DisposedState, 0, 0) == DisposedInProgress) return false;
            if (varRef == null)
                return false;
            var currentItem = Interlocked.CompareExchange(ref m_WrappedItem, m_WrappedItem, m_WrappedItem);
            if (currentItem == null)
                return false; // already disposed
            // The property value counts only if it is a Dictionary keyed by variable reference;
            // any other value is treated as no map.
            var idMap = BacnetDeviceParameters.PersistentObjectIdMapProperty.Get(currentItem) as
                            Dictionary<VariableModelReference, uint> ??
                        null;
            if (idMap == null) return false;
            if (idMap.TryGetValue(varRef, out var id)) {
                result = id;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The grid's columns (BacnetEditorColumns); a new call drops the previous ones.
        /// </summary>
        public IObservableEnumerable<DataGridColumn> GetColumns(System.Windows.FrameworkElement view) {
            // Releases the previous grid session and detaches filter and sort handlers so only the
            // newest column set stays connected.
            CleanupColumnData();
            // The session and dispose callback are stored so CleanupColumnData can release them
            // later.
            return BacnetEditorColumns.Create(this, view, DataGridSessionKey, TranslateIdataItem, out m_DataGridSession, out m_ColumnDisposeCallback);
        }

        /// <summary>
        /// Releases the grid session and column callback, detaches the stored filter and sort
        /// handlers, and clears CurrentFilter, CurrentSort and UserSort.
        /// </summary>
        private void CleanupColumnData() {
            if (m_DataGridSession != null) {
                m_DataGridSession.Dispose();
                m_DataGridSession = null;
            }

            if (m_ColumnDisposeCallback != null) {
                m_ColumnDisposeCallback.Dispose();
                m_ColumnDisposeCallback = null;
            }

            //  Filter --------------------------
            if (CurrentFilter != null) {
                // The handler is detached before the filter is dropped so the old filter no longer
                // calls into this editor.
                CurrentFilter.PropertyChanged -= m_CurrentFilterPropertyChangedHandler;
                CurrentFilter = null;
            }

            m_CurrentFilterPropertyChangedHandler = null;

            //  Sorting -------------------------
            if (CurrentSort != null) {
                CurrentSort.PropertyChanged -= m_CurrentSortPropertyChangedHandler;
                CurrentSort = null;
            }

            m_CurrentSortPropertyChangedHandler = null;

            // With UserSort null, the two sort commands can no longer run until new columns are
            // created.
            if (UserSort != null) {
                UserSort = null;
            }
        }

        /// <summary>
        /// Gives a variable a new object identifier in the device's map. If another variable
        /// already holds that number, its entry is removed first, so identifiers stay unique in the
        /// map.
        /// </summary>
        internal void UpdateObjectIdentifier(VariableModelReference varRef, uint newIdentifier) {
            if (Interlocked.CompareExchange(ref m_DisposedState, 0, 0) == DisposedInProgress) return;
            if (varRef == null)
                return;
            var currentItem = Interlocked.CompareExchange(ref m_WrappedItem, m_WrappedItem, m_WrappedItem);
            if (currentItem == null)
                return; // already disposed
            // Without a map in the expected dictionary form nothing is changed and no undo item is
            // added.
            var idMap = BacnetDeviceParameters.PersistentObjectIdMapProperty.Get(currentItem) as Dictionary<VariableModelReference, uint> ?? null;
            if (idMap == null)
                return;
            // A variable without an entry gets 0 as its old identifier; undo treats 0 as having
            // had no entry and removes the entry instead of restoring a value.
            if (!idMap.TryGetValue(varRef, out var oldIdentifier)) {
                oldIdentifier = 0;
            }

            // zauram, jestli existuje var s takovym id
            var existingVar = idMap.FirstOrDefault(kvp => kvp.Value == newIdentifier);
            // existingVar is a default pair with a null key when no variable uses the number.
            // Example: map {a: 5, b: 7}, a set to 7: b's entry is removed and a becomes 7; undo
            // gives b 7 and a 5 again.
            if (existingVar.Key != null) {
                SetObjectIdentifierImpl(existingVar.Key, true, 0, idMap);
            }

            // The target's entry is written after any removal, so the map never holds the number
            // twice.
            SetObjectIdentifierImpl(varRef, false, newIdentifier, idMap);

            // The undo context comes from the device captured above, not from the field, so it
            // matches the device whose map was changed.
            var context = currentItem.GetContext();
            if (context is IUndoTransactionDocumentContext itemContext)
                itemContext.TransactionTreatment();
            if (context != null && context.UndoManager != null) {
                // Undo gives newIdentifier back to the variable that held it before the swap. It
                // then restores varRef's old number, or removes its entry if it had none. Redo
                // repeats the swap. Both fetch the device's map again instead of keeping the one
                // captured here, so they still apply after the editor is closed.
                context.UndoManager.AddUndoItem(new DelegatedUndoItem(() => {
                    if (!(BacnetDeviceParameters.PersistentObjectIdMapProperty.Get(currentItem) is Dictionary<VariableModelReference, uint> _idMap)) return;
                    if (existingVar.Key != null) {
                        SetObjectIdentifierImpl(existingVar.Key, false, newIdentifier, _idMap);
                    }

                    SetObjectIdentifierImpl(varRef, oldIdentifier == 0, oldIdentifier, _idMap);
                }, () => {
                    if (!(BacnetDeviceParameters.PersistentObjectIdMapProperty.Get(currentItem) is Dictionary<VariableModelReference, uint> _idMap)) return;
                    if (existingVar.Key != null) {
                        SetObjectIdentifierImpl(existingVar.Key, true, 0, _idMap);
                    }

                    SetObjectIdentifierImpl(varRef, false, newIdentifier, _idMap);
                }));
            }
        }

        /// <summary>
        /// Removes or overwrites one entry directly in the given map, then refreshes that
        /// variable's row if it is listed, so the shown identifier follows the map.
        /// </summary>
        internal void SetObjectIdentifierImpl(VariableModelReference existingVar, bool remove, uint identifier,
                                              Dictionary<VariableModelReference, uint> idMap) {
            if (remove)
                idMap.Remove(existingVar);
            else
                idMap[existingVar] = identifier;
            // Variables without a row in this editor only get their map entry changed.
            var view = GetLazyVariableView(existingVar);
            if (view != null) {
                view.UpdateInstance();
            }
        }

        /// <summary>
        /// Reports whether no variable in the device's map uses the identifier; after disposal, or
        /// with no map, every number counts as free.
        /// </summary>
        internal bool IsObjectIdentifierFree(uint objectIdentifier) {
            if (Interlocked.CompareExchange(ref m_DisposedState, 0, 0) == DisposedInProgress) return true;
            var currentItem = Interlocked.CompareExchange(ref m_WrappedItem, m_WrappedItem, m_WrappedItem);
            if (currentItem == null)
                return true; // already disposed
            var idMap = BacnetDeviceParameters.PersistentObjectIdMapProperty.Get(currentItem) as
                            Dictionary<VariableModelReference, uint> ??
                        null;
            if (idMap == null) return true;
            // Linear scan over the map values; the map is keyed by variable, not by identifier.
            var any = idMap.Any(kvp => kvp.Value == objectIdentifier);
            return !any;
        }


        #endregion

        #region Auxiliary methods

        /// <summary>
        /// Asks the default collection view over Children for a delayed refresh of 200; views that
        /// are not a ListCollectionView are left alone.
        /// </summary>
        private void IssueViewCollRefresh() {
            var view = CollectionViewSource.GetDefaultView(Children);
            (view as ListCollectionView)?.DelayedRefresh(200);
        }

        /// <summary>
        /// Turns a grid row into a pair of the row's wrapped model object and the row itself, as
        /// BacnetEditorColumns expects.
        /// </summary>
        private Tuple<object, IViewModel> TranslateIdataItem(object dataItem) {
            return Tuple.Create(((IBacnetServerVariablesEditorItemView) dataItem).WrappedItem,
                                (IViewModel) dataItem);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases subscriptions, column data and rows, then clears the lookup and wrapped item so
        /// the public methods see the editor as disposed.
        /// </summary>
        public void Dispose() {
            // Moves the state from DisposedNone to DisposedInProgress once; any later call sees
            // DisposedInProgress and returns.
            if (Interlocked.CompareExchange(ref m_DisposedState, DisposedInProgress, DisposedNone) ==
                DisposedInProgress) {
                // Disposing in progress, avoid race-conditions, other call in progress
                return;
            }

            if (m_LookupSubscription != null) {
                m_LookupSubscription.Dispose();
                m_LookupSubscription = null;
            }

            // Column cleanup runs before the rows are disposed, so the grid session is released
            // while the rows still exist.
            CleanupColumnData();

            // ---

            if (m_WrappedItemPropertyChangedSubscription != null) {
                m_WrappedItemPropertyChangedSubscription.Dispose();
                m_WrappedItemPropertyChangedSubscription = null;
            }
            if (m_VariableModelUpdatedSubscription != null) {
                m_VariableModelUpdatedSubscription.Dispose();
                m_VariableModelUpdatedSubscription = null;
            }
            if (m_BacnetMetadataChangedSubscription != null) {
                m_BacnetMetadataChangedSubscription.Dispose();
                m_BacnetMetadataChangedSubscription = null;
            }

            // ---

            if (m_ChildrenCollectionSubscription != null) {
                m_ChildrenCollectionSubscription.Dispose();
                m_ChildrenCollectionSubscription = null;
            }

            // Each row is removed from Children before it is disposed, so observers never see a
            // disposed row still in the list.
            while (Children.Count > 0) {
                var child = Children[0];
                Children.RemoveAt(0);
                child.Dispose();
            }

            // The dictionary only points to rows already disposed above, so it is emptied as well.
            if (m_LazyVariables != null) m_LazyVariables.Clear();

            // ---

            Interlocked.CompareExchange(ref m_Lookup, null, m_Lookup);
            // From here on, the Interlocked reads in the public methods get null and return early.
            Interlocked.CompareExchange(ref m_WrappedItem, null, m_WrappedItem);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Model příslušející odkazu
        /// </summary>
        public IParentInfo<object> ParentInfo { get; private set; }

        /// <summary>
        /// Právě používaný filtr.
        /// </summary>
        public FilterBase CurrentFilter { get; private set; }

        /// <summary>
        /// Právě používané řazení.
        /// </summary>
        public SortBase CurrentSort { get; private set; }

        /// <summary>
        /// Sort chosen by the user through the sort commands; both commands can only run while it
        /// is set.
        /// </summary>
        public SortUnion UserSort { get; private set; }

        /// <summary>
        /// Item obsahující data pro editaci.
        /// </summary>
        public Item WrappedItem {
            get { return m_WrappedItem; }
        }

        /// <summary>
        /// Each assignment raises a change with the given row for the view to scroll to, then sets
        /// the field back to null, so the property reads null afterwards.
        /// </summary>
        public BacnetServerEditorVariableItemView ScrollIntoView {
            get { return m_ScrollIntoView; }
            set {
                // The second DoPropertyChange call clears the value at once, so assigning the same
                // row later still raises a change.
                DoPropertyChange(ref m_ScrollIntoView, "ScrollIntoView", value);
                DoPropertyChange(ref m_ScrollIntoView, "ScrollIntoView", (BacnetServerEditorVariableItemView) null);
            }
        }

        /// <summary>
        /// Flag the view reacts to by clearing its selection; DeselectAll sets it to true.
        /// </summary>
        public bool ClearSelection {
            get { return m_ClearSelection; }
            set { DoPropertyChange(ref m_ClearSelection, "ClearSelection", value); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Adds an undo item for adding or reassigning a variable, through a weak undo item bound
        /// to the variable. wasExisting says whether it was already visible before; for a
        /// reassignment, previousDeviceRef and oldNotificationClass say where it came from.
        /// </summary>
        public static void RegisterVariableAddUndoRedoAction(PropertyDefinitionBase<bool> visibleProp,
                                                             PropertyDefinitionBase<ItemReference> assignedProp,
                                                             PropertyDefinitionBase<byte> notifyClassProp,
                                                             IDocumentContext context, VariableModel target,
                                                             ItemReference newDeviceRef,
                                                             ItemReference previousDeviceRef,
                                                             byte newNotificationClass,
                                                             byte oldNotificationClass,
                                                             bool wasExisting) {
            // Without a context, target or undo manager no undo item is registered.
            if (context == null || target == null) return;
            var man = context.UndoManager;
            if (man == null) return;

            if (context is IUndoTransactionDocumentContext itemContext)
                itemContext.TransactionTreatment();
            man.AddUndoItem(VariableBrowserUndoHelpers.CreateWeakUndoItem(target, variable => {
                                                                              var currVisible = visibleProp.Get(variable);
                                                                              // Undo of a new addition that has already been
                                                                              // hidden again has nothing left to revert.
                                                                              if (!currVisible && !wasExisting) return;
                                                                              // Visibility goes back to its state before the add:
                                                                              // hidden for a new variable, visible for a
                                                                              // reassigned one.
                                                                              if (currVisible != wasExisting) {
                                                                                  visibleProp.Set(variable, wasExisting);
                                                                              }

                                                                              // A reassigned variable goes back to its previous
                                                                              // device and notification class.
                                                                              if (wasExisting) {
                                                                                  assignedProp.Set(variable, previousDeviceRef);
                                                                                  notifyClassProp.Set(variable, oldNotificationClass);
                                                                              }
                                                                          },
                                                                          variable => {
                                                                              // Redo makes the variable visible again if needed,
                                                                              // then applies the new device and class in either
                                                                              // case.
                                                                              if (!visibleProp.Get(variable)) {
                                                                                  visibleProp.Set(variable, true);
                                                                              }

                                                                              assignedProp.Set(variable, newDeviceRef);
                                                                              notifyClassProp.Set(variable, newNotificationClass);
                                                                          }));
        }

        /// <summary>
        /// Returns true when a variable is not assigned to the given device under the controller:
        /// it has no existing reference, no metadata, no instance for the controller, or an
        /// instance assigned to another device.
        /// </summary>
        public static bool BacnetUnassignedVariableFilter(VariableModel model,
                                                          ItemReference controllerRef, ItemReference deviceRef) {
            // A variable with no existing reference has no BACnet data yet, so it counts as
            // unassigned.
            if (!VariableModelReference.TryGetExisting(model, out var varRef)) {
                return true;
            }
            var meta = varRef.GetMetadata();
            // Only an instance under this controller whose AssignedDevice equals deviceRef makes
            // the filter return false.
            return meta == null ||
                   (!PropertyGridRulesBacnetProperties.TryGetInstance(meta, controllerRef,
                                                                      out var bacnetInstance, out var counter) ||
                    !Equals(deviceRef, bacnetInstance.AssignedDevice));
        }

        #endregion
    }
}
