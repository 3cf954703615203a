/*
 * Supplies the BACnet part of the property grid for PLC variables and the variable predicates tied
 * to BACnet settings, all as composition exports. For each selection, a cached generator lambda
 * returns three per-controller properties (visibility, assigned device, notification class) for
 * every controller in the global "controllers" lookup. Two rules generators then attach getters,
 * setters, option lists, validation, change sensitivity, visibility and views to those properties
 * and to four fixed ones. The cache fields are shared with InvalidatePropertiesOnPlcAdded and
 * guarded by m_Locker; a controller-added subscription clears the cache so the next call rebuilds
 * the list for the new controller set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Threading;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Text;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views.BacnetServerEditor;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using Item = RALROVO.ApplicationModel.Infrastructure.Document.Item;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.Core.Utility;
using Microsoft.Practices.Composite.Presentation.Events;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;
using SeverityLevel = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult.Levels;
using ActionOnDispose = RALROVO.Core.Utility.ActionDisposable;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    /// <summary>
    /// Static holder whose fields are picked up by composition through their Export attributes; the
    /// helper methods are also public for other callers.
    /// </summary>
    static class PropertyGridRulesBacnet
    {
        #region Property generator

        /// <summary>
        /// XOR of the hash codes of the targets the cached list was built for; it is compared first
        /// as a cheap check before SameTargets.
        /// </summary>
        static int m_PreviousHash;
        /// <summary>
        /// Copy of the target array behind m_CachedResult, compared as a multiset by SameTargets;
        /// null until the first non-empty selection.
        /// </summary>
        static List<object> m_PreviousTargets;
        /// <summary>
        /// Last returned property list, either EmptyProperties or the per-controller array; set to
        /// null by InvalidatePropertiesOnPlcAdded, which forces a rebuild even when the selection
        /// is unchanged.
        /// </summary>
        static IEnumerable<PropertyDefinitionBase> m_CachedResult;
        /// <summary>
        /// Controller-added subscription; it is non-null only while the cached list is the
        /// per-controller array, because it is created only on that path and disposed on every
        /// cache miss or invalidation.
        /// </summary>
        static IDisposable m_Subscription;

        /// <summary>
        /// Exported for VariableModel under "VariableInstanceProperties"; the lambda returns the
        /// per-controller BACnet properties for the current selection and reuses the cached list
        /// while the selection and controller set stay the same.
        /// </summary>
        [Export("VariableInstanceProperties"), ItemDefinition, Definition(typeof(VariableModel))]
        static SimplePropertyGridPart m_BacnetEntries = SimplePropertyGridEntryGenerator.Create(
            (targetsource, targets) =>
            {
                // An empty selection returns at once and leaves the cache and subscription
                // untouched.
                if (targets.Length == 0)
                    return VariablePropertyManager.EmptyProperties;

                // The cache key XORs the hash codes of all selected targets, so the same set in
                // any order gives the same key. Two different selections can collide (A^A is 0),
                // so the targets themselves are compared too.
                int curHash = targets[0].GetHashCode();
                // Example: selecting A then B gives hash(A)^hash(B), and selecting B then A gives
                // the same key.
                for (int i = 1; i < targets.Length; i++)
                    curHash ^= targets[i].GetHashCode();


                // Stays null unless the cache hits; a null after the lock block means the list
                // must be built.
                IEnumerable<PropertyDefinitionBase> result = null;
                // Held from the cache check to the cache store, so InvalidatePropertiesOnPlcAdded,
                // which takes the same lock, cannot run halfway through.
                Monitor.Enter(m_Locker);
                // A hit needs both the key and the multiset to match; if m_CachedResult was nulled
                // by an invalidation, the hit yields null and the code falls through to rebuild.
                if (curHash == m_PreviousHash && SameTargets(targets, m_PreviousTargets))
                    result = m_CachedResult;
                else if (m_Subscription != null)
                {
                    // The selection changed, so the old subscription is dropped; a new one is made
                    // only if the new list is per-controller.
                    m_Subscription.Dispose();
                    m_Subscription = null;
                }
                // Only a non-null cached list ends here; the lock has to be released on this path
                // because the Exit further down is skipped.
                if (result != null)
                {
                    Monitor.Exit(m_Locker);
                    return result;
                }

                // Each target must be a VariableModel with at least one allowed BACnet data point
                // type; one failing target empties the list for the whole selection. Example: a
                // variable plus a non-variable item gives no BACnet rows.
                for (int i = 0; i < targets.Length; i++)
                    if (!(targets[i] is VariableModel && GetBacnetTypesForVariable(targets[i]).Any()))
                    {
                        result = VariablePropertyManager.EmptyProperties;
                        break;
                    }

                // Every target qualified, so one property triple is built per controller.
                if (result == null)
                {
                    // Subscribes to item-added events filtered by IsItem("controller") and handled
                    // on the publishing thread; adding a controller clears the cache so its rows
                    // appear on the next call.
                    m_Subscription = SolutionEvents.ItemAddedEvent.Subscribe(InvalidatePropertiesOnPlcAdded, ThreadOption.PublisherThread, i => i.IsItem("controller"));

                    // One reference per item currently in the global "controllers" lookup; with no
                    // controllers the result is an empty array, not EmptyProperties.
                    var refs = GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<Item>().Select(plc => plc.GetRef()).ToList();
                    // Three slots per controller. Example: 2 controllers give 6 entries, and the
                    // second controller uses indices 3, 4 and 5.
                    var arrProp = new PropertyDefinitionBase[refs.Count * 3];
                    for (var i = 0; i < refs.Count; i++)
                    {
                        // Fixed order within each triple: visible flag, assigned device,
                        // notification class.
                        arrProp[i * 3] = PropertyGridRulesBacnetProperties.GetBacnetVisible(refs[i]);
                        arrProp[i * 3 + 1] = PropertyGridRulesBacnetProperties.GetBacnetAssignedDevice(refs[i]);
                        arrProp[i * 3 + 2] = PropertyGridRulesBacnetProperties.GetBacnetNotificationClass(refs[i]);
                    }
                    result = arrProp;
                }

                // EmptyProperties is cached too, so a repeated non-BACnet selection skips the
                // validator scan.
                m_CachedResult = result;
                m_PreviousHash = curHash;
                // The array is copied into a new list, so later changes to the caller's array do
                // not change the stored comparison set.
                m_PreviousTargets = new List<object>(targets);
                Monitor.Exit(m_Locker);
                return m_CachedResult;
            });

        /// <summary>
        /// Compares as a multiset using Equals, ignoring order. Example: previous [A,B,A] matches
        /// [A,A,B], but [A,B,B] fails because the second B finds nothing left to remove.
        /// </summary>
        static bool SameTargets(object[] targets, List<object> previous)
        {
            // A null previous set means nothing has been cached yet, which is the first call.
            if (previous == null || targets.Length != previous.Count) return false;
            var rest = new List<object>(previous);
            foreach (var x in targets) if (!rest.Remove(x)) return false;
            return true;
        }

        const int BacnetInstanceDerivedPropertyCount = 3;

        /// <summary>
        /// Builds editing rules for the per-controller properties, matched by name prefix, and for
        /// the four fixed properties, matched with Equals; other properties get empty rules.
        /// </summary>
        class ValuePropertyRulesPropertyGenerator : SimplePropertyGridRulesGenerator
        {

            /// <summary>
            /// The per-controller names are prefix plus controller ItemId, as the sensitivity
            /// handlers below show, so StartsWith catches every controller's copy.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // Rules for the per-controller visibility checkbox.
                if (prop.Name.StartsWith(PropertyGridRulesBacnetProperties.BacnetVisibleTemporaryPropertyName))
                {
                    // One flag per rules instance, captured by the closures: the setter raises it,
                    // and the next PropertyChanged for this property is swallowed once, so the
                    // grid does not refresh the value it just wrote.
                    bool ignoreOwnRefresh = false;
                    return new SimplePropertyGridRules<bool>
                    {
                        Setter = (x, value) => { ignoreOwnRefresh = true; SetBacnetVisible(prop as PropertyDefinitionBase<bool>, x, value); },
                        Sensitivity = (x, action) => { var xt = prop.Metadata; return ((x as INotifyPropertyChanged)?.AddPropertyChangedHandler(_ => { if (ignoreOwnRefresh) { ignoreOwnRefresh = false; return; } action(); }, prop.Name)); },
                        SensitivityRefreshAction = SensitivityRefreshAction.RefreshValue,
                        Validation = (x, value) =>
                        {
                            // Validation runs only when switching on. Turning off always passes.
                            if (value && x is VariableModel model)
                            {
                                // Metadata holds the controller reference; item is null if
                                // Metadata is not an ItemReference or its Element is null.
                                var item = prop.Metadata is ItemReference refs ? refs.Element : null;
                                var variableExists = false;
                                // An unresolved controller or a failed check gives a
                                // WarningException; a confirmed missing variable gives a plain
                                // Exception.
                                if (item == null || !CodeModelExtensions.TryCheckIfExistsOnController(model, item, out variableExists))
                                    return new WarningException(GT._("Unable to check if variable exists"));
                                if (!variableExists)
                                    return new Exception(GT._("Variable doesn't exist on this PLC"));
                            }
                            return null;
                        },
                        View =
                            new ValidatedPropertyViewWrapper<bool>(
                                new EditablePropertyViewWrapper<bool>(
                                    new SimplePropertyView<bool>(target, prop),
                                    null,
                                    null))
                    };
                }

                // Rules for the per-controller assigned device, wrapped in ItemView for the
                // dropdown.
                if (prop.Name.StartsWith(PropertyGridRulesBacnetProperties.BacnetAssignedDeviceTemporaryPropertyName))
                {
                    bool ignoreOwnRefresh = false;
                    return new SimplePropertyGridRules<ItemView>
                    {
                        Getter = x => prop.Get(x) is ItemReference value ? new ItemView(value) : null,
                        Setter = (x, value) =>
                        {
                            ignoreOwnRefresh = true;
                            // Choosing no entry writes a null reference, which clears the
                            // assignment.
                            SetAssignedDevice(prop as PropertyDefinitionBase<ItemReference>, x, value == null ? null : value.WrappedItem);
                        },
                        OptionGenerator = x =>
                        {
                            // Options exist only when the controller reference resolves; otherwise
                            // an empty array is returned.
                            var itemReference = prop.Metadata as ItemReference;
                            // Walks controller children with TypeId "hw.server.channel" whose
                            // protocol type is exactly BacnetServerProtocol (a subclass would not
                            // match), then takes their "hw.server.device" children.
                            return itemReference.IsResolved ? itemReference.Element.Children.OfType<Item>().Where(r => r.TypeId == "hw.server.channel" && ChannelProperties.CommunicationProtocol.Get(r).GetType() == typeof(BacnetServerProtocol)).SelectMany(y => y.Children.OfType<Item>()).Where(t => t.TypeId == "hw.server.device").Select(y => new ItemView(y.GetRef())) : new ItemView[0];
                        },
                        SensitivityRefreshAction = SensitivityRefreshAction.RefreshValue,
                        Sensitivity = (x, action) => { var xt = prop.Metadata; return ((x as INotifyPropertyChanged)?.AddPropertyChangedHandler((_notify, propertyName) => { if (ignoreOwnRefresh) { ignoreOwnRefresh = false; return; }; action(); }, prop.Name)); },
                        View =
                            new EditablePropertyViewWrapper<ItemView>(
                                new EnumeratedPropertyViewWrapper<ItemView>(
                                    new SimplePropertyView<ItemView>(target, prop)),
                                null,
                                null),
                    };
                }

                // Rules for the per-controller notification class, shown as a wrapper that pairs
                // the stored byte with the assigned device.
                if (prop.Name.StartsWith(PropertyGridRulesBacnetProperties.BacnetNotificationClassTemporaryPropertyName))
                {
                    bool ignoreOwnRefresh = false;
                    return new SimplePropertyGridRules<NotificationClassWrapper>
                    {
                        Getter = x =>
                        {
                            // Reads the assigned device of the same controller; with no device the
                            // getter returns null, so no class is shown until a device is picked.
                            var serverRef = PropertyGridRulesBacnetProperties.GetBacnetAssignedDevice(prop.Metadata as ItemReference).Get(x);
                            var classId = (prop as PropertyDefinitionBase<byte>).Get(x);
                            return serverRef != null ? new NotificationClassWrapper(serverRef, classId) : null;
                        },
                        Setter = (x, value) =>
                        {
                            // Choosing no entry stores class 0.
                            ignoreOwnRefresh = true; SetNotificationClass(prop as PropertyDefinitionBase<byte>, x, value == null ? (byte)0 : value.ClassId);
                        },
                        OptionGenerator = x => GetNotificationClasses(x, prop),
                        OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.ConcatDistinct,
                        VisibilityPredicate = x => PropertyGridRulesBacnetProperties.DataPointTypeTemp.Get(x) == BacnetDataPointType.AlarmAsMultistate || !PropertyGridRulesBacnetProperties.AlarmPointTemp.HasDefaultValue(x),
                        SensitivityRefreshAction = SensitivityRefreshAction.DefaultRefresh,
                        Sensitivity = (x, action) =>
                        {
                            // Listens to this property, the same controller's assigned device, the
                            // alarm point and the data point type. Only changes to this property
                            // can be swallowed by ignoreOwnRefresh; for example, switching the
                            // device always refreshes the class options.
                            ItemReference itemReference = prop.Metadata as ItemReference;
                            return (x as INotifyPropertyChanged)?.AddPropertyChangedHandler((_notify, propName) =>
                            {
                                // propName is checked so that a device or type change arriving
                                // while the flag is up does not consume it.
                                if (propName.Equals(prop.Name) && ignoreOwnRefresh)
                                {
                                    ignoreOwnRefresh = false;
                                    return;
                                }
                                action();
                            }, prop.Name, PropertyGridRulesBacnetProperties.BacnetAssignedDeviceTemporaryPropertyName + itemReference.ItemId, PropertyGridRulesBacnetProperties.AlarmPointTemp.Name, PropertyGridRulesBacnetProperties.DataPointTypeTemp.Name);
                        },
                        View =
                            new EditablePropertyViewWrapper<NotificationClassWrapper>(
                                new EnumeratedPropertyViewWrapper<NotificationClassWrapper>(
                                    new SimplePropertyView<NotificationClassWrapper>(target, prop)),
                                null,
                                null)
                    };
                }

                // Data point type rules. Options come from GetBacnetTypesForVariable and are
                // merged across the selection with ConcatDistinct; reset writes DefaultValue
                // through the Setter, so it is recorded for undo like an edit.
                if (prop.Equals(PropertyGridRulesBacnetProperties.DataPointTypeTemp))
                    return new SimplePropertyGridRules<BacnetDataPointType>
                    {
                        Setter = (x, value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(PropertyGridRulesBacnetProperties.DataPointTypeTemp, x, value),
                        OptionGenerator = x => GetBacnetTypesForVariable(x as VariableModel),
                        OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.ConcatDistinct,
                        View =
                            ResetPropertyViewWrapper.CreateWithRules<BacnetDataPointType>(
                                new EditablePropertyViewWrapper<BacnetDataPointType>(
                                    new EnumeratedPropertyViewWrapper<BacnetDataPointType>(
                                        new SimplePropertyView<BacnetDataPointType>(target, prop)),
                                    null,
                                    null),
                                (x, rules) => rules.Setter(x, PropertyGridRulesBacnetProperties.DataPointTypeTemp.DefaultValue))
                    };

                // Alarm point rules. When the data point type is AlarmAsMultistate, the getter
                // shows the variable itself and the field is read-only; otherwise it shows the
                // stored alarm point. Watching the type name refreshes this when the type
                // switches.
                if (prop.Equals(PropertyGridRulesBacnetProperties.AlarmPointTemp))
                    return new SimplePropertyGridRules<VariableModelReference>
                    {
                        Setter = (x, value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(PropertyGridRulesBacnetProperties.AlarmPointTemp, x, value, true, false),
                        Getter = x => PropertyGridRulesBacnetProperties.DataPointTypeTemp.Get(x) != BacnetDataPointType.AlarmAsMultistate ? PropertyGridRulesBacnetProperties.AlarmPointTemp.Get(x) : (x as VariableModel).GetRefSafe(),
                        WriteabilityPredicate = x => PropertyGridRulesBacnetProperties.DataPointTypeTemp.Get(x) != BacnetDataPointType.AlarmAsMultistate,
                        Sensitivity = (x, action) => (x as INotifyPropertyChanged)?.AddPropertyChangedHandler(_ => { action(); }, PropertyGridRulesBacnetProperties.DataPointTypeTemp.Name),
                    View =
                            ResetPropertyViewWrapper.CreateWithRules<VariableModelReference>(
                                new OpenDialogPropertyViewWrapper<VariableModelReference, IEnumerable<Tuple<VariableModelReference, LibraryElementReference>>>(
                                    new SimplePropertyView<VariableModelReference>(target, prop),
                                    false,
                                    (x, rules) => null,
                                    (x, rules, result) =>
                                    {
                                        // Only the first picked variable is used; an empty result
                                        // leaves the value unchanged.
                                        var r = result.FirstOrDefault();
                                        if (r == null) return;
                                        rules.Setter(x, r.Item1);
                                    },
                                    (o, rules) => { },
                                    GT._("Select Variable"),
                                    null,
                                    null),
                                (x, rules) => rules.Setter(x, PropertyGridRulesBacnetProperties.AlarmPointTemp.DefaultValue))
                };

                // Data point name is a plain editable string whose writes go through the undo
                // helper.
                if (prop.Equals(PropertyGridRulesBacnetProperties.DataPointNameTemp))
                    return new SimplePropertyGridRules<string>
                    {
                        Setter = (obj, value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(PropertyGridRulesBacnetProperties.DataPointNameTemp, obj, value),
                        View =
                            new EditablePropertyViewWrapper<string>(
                                new SimplePropertyView<string>(target, prop),
                                null,
                                null)
                    };

                // State mappings are edited in a dialog built from the whole unwrapped selection;
                // reset writes the default through the Setter.
                if (prop.Equals(PropertyGridRulesBacnetProperties.StateMappingsTemp))
                    return new SimplePropertyGridRules<StateMappings>
                    {
                        Setter = (obj, value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(PropertyGridRulesBacnetProperties.StateMappingsTemp, obj, value),
                        View = ResetPropertyViewWrapper.CreateWithRules<StateMappings>(
                            new OpenDialogPropertyViewWrapper<StateMappings>(
                                new SimplePropertyView<StateMappings>(target, prop),
                                (x, rules) =>
                                {
                                    // A multi-selection is unwrapped to individual targets; the
                                    // dialog starts from the first non-null mapping among them.
                                    var unwrapped = SimplePropertyGrid.UnwrapTarget(x);
                                    var value = unwrapped.Select(ut => PropertyGridRulesBacnetProperties.StateMappingsTemp.Get(ut)).FirstOrDefault(val => val != null);
                                    // Numeric ranges of the selected variables' types are passed
                                    // in, so the dialog can check mapped values against them.
                                    var rangeInfos = GetRangeInfos(unwrapped);
                                    // Passed to the dialog as its only mapping type.
                                    StateMappingType[] stateMappingTypes = { StateMappingType.Value };
                                    // Null when no validator applies; the ?. in the callback then
                                    // hands the dialog null for every candidate.
                                    var validation = ValidationManager.Current.BuildMultiValidation<StateMappings>(unwrapped, PropertyGridRulesBacnetProperties.StateMappingsTemp, ValidatorGroups.DefaultValidatorGroup);

                                    // For each candidate mapping, the dialog receives the
                                    // highest-priority validation result over all targets.
                                    return new StateMappingsDialog(value, rangeInfos, stateMappingTypes, m => validation?.Invoke(m).PickHighestPriorityResult(), false, false);
                                },
                                (obj, rules, result) => rules.Setter(obj, result),
                                (obj, rules) => { },
                                GT._("States mapping"),
                                null,
                                null,
                                false),
                            (x, rules) => rules.Setter(x, PropertyGridRulesBacnetProperties.StateMappingsTemp.DefaultValue))
                    };

                // Any other property gets empty rules from this generator.
                return SimplePropertyGridRulesGenerator.EmptyRules<T>();
            }

            /// <summary>
            /// Returns one entry per distinct STLib type among the targets that has a numeric
            /// range. Example: three variables of one type and one of another give at most two
            /// entries; types without a range give none.
            /// </summary>
            private TypeNumberRangeInfo[] GetRangeInfos(object[] unwrappedTargets)
            {
                HashSet<RALROVO.SharkPLC.Compiler.STLib.Type> allUniqueUnderlyingTypes = new HashSet<RALROVO.SharkPLC.Compiler.STLib.Type>();
                List<TypeNumberRangeInfo> rangeInfoList = new List<TypeNumberRangeInfo>();

                for (int i = 0; i < unwrappedTargets.Length; i++)
                {
                    VariableModel variable = null;
                    if (unwrappedTargets[i] is VariableModel)
                    {
                        variable = (VariableModel)unwrappedTargets[i];
                        // For an AlarmAsMultistate variable, the type of its ".$State$" member is
                        // used instead.
                        if (PropertyGridRulesBacnetProperties.DataPointTypeTemp.Get(variable) == BacnetDataPointType.AlarmAsMultistate)
                            variable = VariableModelReference.Create(variable, ".$State$").Element;
                    }
                    if (variable != null)
                    {
                        // Types that are not STLib types give null and are skipped.
                        RALROVO.SharkPLC.Compiler.STLib.Type type = variable.Type as RALROVO.SharkPLC.Compiler.STLib.Type;
                        if (type != null)
                            if (allUniqueUnderlyingTypes.Add(type))
                            {
                                Tuple<double, double> rangeInfo = null;
                                bool isInteger = false;
                                // The range tuple and IsInteger flag come from the type; a failed
                                // lookup adds nothing.
                                if (TypeExtensions.TryGetVariableNumberRange(type, out rangeInfo, out isInteger))
                                    rangeInfoList.Add(new TypeNumberRangeInfo { TypeName = type.FullNameIdentifier, Range = rangeInfo, IsInteger = isInteger });
                            }
                    }
                }
                return rangeInfoList.ToArray();
            }

            /// <summary>
            /// Lazy iterator, so the device is read only when the grid enumerates options; it
            /// yields nothing when Metadata is not an ItemReference.
            /// </summary>
            private IEnumerable<NotificationClassWrapper> GetNotificationClasses(object x, PropertyDefinitionBase prop)
            {
                if (prop.Metadata is ItemReference itemRef)
                {
                    // Notification classes come from the device assigned for this same controller.
                    var assignedDevice = PropertyGridRulesBacnetProperties.GetBacnetAssignedDevice(itemRef).Get(x);

                    foreach (var wrapper in NotificationClassWrapper.CreateWrappersFromDevice(assignedDevice))
                    {
                        yield return wrapper;
                    }
                }
            }

            /// <summary>
            /// Routes the byte write through the undo helper, like the fixed properties.
            /// </summary>
            private void SetNotificationClass(PropertyDefinitionBase<byte> prop, object x, byte value)
            {
                VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(prop, x, value);
            }



            /// <summary>
            /// Records one undo item per VariableModel target, then writes newValue to the grid
            /// target x. With no active variable browser context, no undo item is made, but the
            /// value is still written.
            /// </summary>
            void SetBacnetVisible(PropertyDefinitionBase<bool> visibleProp, object x, bool newValue)
            {
                IDocumentContext context = VariableBrowserUndoHelpers.GetActiveVariableBrowserContext();
                if (visibleProp.Metadata is ItemReference itemRef && context != null)
                {
                    var targets = SimplePropertyGrid.UnwrapTarget(x);
                    var assignedProp = PropertyGridRulesBacnetProperties.GetBacnetAssignedDevice(itemRef);
                    var notifyClassProp = PropertyGridRulesBacnetProperties.GetBacnetNotificationClass(itemRef);

                    foreach (var target in targets)
                    {
                        if (target is VariableModel variable)
                        {
                            variable.GetRef();
                            if (itemRef != null && context != null)
                            {
                                // Device and class are read before the change, so undoing a
                                // switch-off can put them back.
                                var previousDevice = assignedProp.Get(variable);
                                var oldNotifyClass = notifyClassProp.Get(variable);
                                // Contexts with transaction support get TransactionTreatment
                                // before each undo item is added.
                                if (context is IUndoTransactionDocumentContext txContext)
                                    txContext.TransactionTreatment();
                                // The first action reverts and the second reapplies newValue for
                                // that variable.
                                context.UndoManager.AddUndoItem(VariableBrowserUndoHelpers.CreateWeakUndoItem(variable, v =>
                                {
                                    bool currentValue = visibleProp.Get(v);
                                    // Flips only if the value still equals newValue. Example:
                                    // newValue true and current true gives false; if current is
                                    // already false it is left alone.
                                    if (newValue == currentValue)
                                        visibleProp.Set(v, !newValue);
                                    // Undoing a switch-off also restores the device and
                                    // notification class read before the change.
                                    if (!newValue)
                                    {
                                        assignedProp.Set(v, previousDevice);
                                        notifyClassProp.Set(v, oldNotifyClass);
                                    }
                                }, v => visibleProp.Set(v, newValue)));
                            }
                        }
                    }
                }
                // Written for the whole target x after all undo items are recorded.
                visibleProp.Set(x, newValue);
            }

            /// <summary>
            /// Registers an undo/redo action only for variables whose device actually changes, then
            /// writes the new device to the grid target x.
            /// </summary>
            void SetAssignedDevice(PropertyDefinitionBase<ItemReference> assignedProp, object x, ItemReference newDeviceRef)
            {
                var targets = SimplePropertyGrid.UnwrapTarget(x);
                var context = VariableBrowserUndoHelpers.GetActiveVariableBrowserContext();
                var itemRef = assignedProp.Metadata as ItemReference;
                var visibleProp = PropertyGridRulesBacnetProperties.GetBacnetVisible(itemRef);
                var notifyClassProp = PropertyGridRulesBacnetProperties.GetBacnetNotificationClass(itemRef);

                foreach (var target in targets)
                {
                    if (target is VariableModel variable && itemRef != null && context != null)
                    {
                        var previousDevice = assignedProp.Get(target);
                        // The static Equals also handles a null on either side, so clearing an
                        // already empty assignment records nothing.
                        if (!Equals(previousDevice, newDeviceRef))
                        {
                            var notifyClass = notifyClassProp.Get(target);
                            BacnetServerVariablesEditor.RegisterVariableAddUndoRedoAction(visibleProp, assignedProp, notifyClassProp, context, variable, newDeviceRef, previousDevice, notifyClass, notifyClass, true); // it's OK by default, since we don't change anything there
                        }
                    }
                }

                assignedProp.Set(x, newDeviceRef);
            }
        }

        /// <summary>
        /// Exports the value rules generator under the same contract and definition as the property
        /// generator.
        /// </summary>
        [Export("VariableInstanceProperties"), ItemDefinition, Definition(typeof(VariableModel))]
        static SimplePropertyGridPart m_ValuePropertyRules = new ValuePropertyRulesPropertyGenerator();

        /// <summary>
        /// Guards the four cache fields shared by the generator lambda and
        /// InvalidatePropertiesOnPlcAdded.
        /// </summary>
        static readonly object m_Locker = new object();

        #endregion

        #region Property visibility generator

        /// <summary>
        /// Shows a controller's device and notification class rows only when the variable's
        /// metadata holds an instance for that controller.
        /// </summary>
        class VisibilityPropertyRulesPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // Visible only if the controller resolves, the variable has metadata and
                // TryGetInstance finds that controller's instance.
                if (prop.Name.StartsWith(PropertyGridRulesBacnetProperties.BacnetAssignedDeviceTemporaryPropertyName))
                    return new SimplePropertyGridRules<ItemView>
                    {
                        VisibilityPredicate = x =>
                        {
                            var itemReference = prop.Metadata as ItemReference;
                            // An unresolved controller hides the row without reading metadata.
                            if (itemReference.IsResolved)
                            {
                                Metadata meta;
                                if (!PropertyGridRulesBacnetProperties.TryGetMetadata(x as VariableModel, out meta))
                                    return false;
                                BacnetVariableInstance instance;
                                int instanceIndex;
                                if (PropertyGridRulesBacnetProperties.TryGetInstance(meta, itemReference, out instance, out instanceIndex))
                                    return true;
                            }
                            return false;
                        },
                        SensitivityRefreshAction = SensitivityRefreshAction.RefreshVisual,
                        Sensitivity = (x, action) => { var itemReference = prop.Metadata as ItemReference; return ((x as INotifyPropertyChanged)?.AddPropertyChangedHandler((_notify, propertyName) => action(), PropertyGridRulesBacnetProperties.BacnetVisibleTemporaryPropertyName + itemReference.ItemId)); },
                    };

                // Same visibility test for the notification class; its sensitivity also
                // re-evaluates when the alarm point changes.
                if (prop.Name.StartsWith(PropertyGridRulesBacnetProperties.BacnetNotificationClassTemporaryPropertyName))
                    return new SimplePropertyGridRules<byte>
                    {
                        VisibilityPredicate = x =>
                        {
                            var itemReference = prop.Metadata as ItemReference;
                            if (itemReference.IsResolved) {
                                Metadata meta;
                                if (!PropertyGridRulesBacnetProperties.TryGetMetadata(x as VariableModel, out meta))
                                    return false;
                                BacnetVariableInstance instance;
                                int instanceIndex;
                                if (PropertyGridRulesBacnetProperties.TryGetInstance(meta, itemReference, out instance, out instanceIndex))
                                    return true;
                            }
                            return false;
                        },
                        SensitivityRefreshAction = SensitivityRefreshAction.RefreshVisual,
                        Sensitivity = (x, action) => { var itemReference = prop.Metadata as ItemReference; return ((x as INotifyPropertyChanged)?.AddPropertyChangedHandler((_notify, propertyName) => action(), PropertyGridRulesBacnetProperties.BacnetVisibleTemporaryPropertyName + itemReference.ItemId, PropertyGridRulesBacnetProperties.AlarmPointTemp.Name)); },
                    };


                // Properties not matched above get empty visibility rules.
                return SimplePropertyGridRulesGenerator.EmptyRules<T>();
            }
        }

        /// <summary>
        /// Exports the visibility generator under the same contract.
        /// </summary>
        [Export("VariableInstanceProperties"), ItemDefinition, Definition(typeof(VariableModel))]
        static SimplePropertyGridPart m_VisibilityRules = new VisibilityPropertyRulesPropertyGenerator();

        #endregion

        #region Additional functions

        /// <summary>
        /// True only if the variable's metadata has an instance whose ControllerReference equals a
        /// controller currently in the global lookup. Example: instances only for a removed
        /// controller give false.
        /// </summary>
        public static bool IsBacnetVisible(VariableModel variableModel)
        {
            Metadata metadata;
            if (PropertyGridRulesBacnetProperties.TryGetMetadata(variableModel, out metadata))
            {
                var instances = MetadataPropertiesBacnet.BacnetVariableInstancesProperty.Get(metadata);
                // Missing or empty instance data ends the search before scanning controllers.
                if (instances == null || instances.Length == 0)
                    return false;
                // Nested scan over controllers and instances; the first match returns.
                foreach (var item in GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<Item>())
                {
                    ItemReference id = item.GetRef();
                    for (var i = 0; i < instances.Length; i++)
                        if (id.Equals(instances[i].ControllerReference))
                            return true;
                }
            }
            return false;
        }

        #endregion

        #region Bacnet visible predicates

        /// <summary>
        /// Exported predicate; its third lambda returns the current value and a metadata
        /// subscription that fires when the metadata resolves or its instances property changes.
        /// </summary>
        [Export(typeof(VariablePredicate))]
        static readonly VariablePredicate m_BacnetVisiblePredicate = new VariableGenericPredicate(BacnetVisiblePredicateKey, IsBacnetVisible, null, (vm, action) => Tuple.Create(IsBacnetVisible(vm), CreateMetadataSubscription(vm, action, MetadataPropertiesBacnet.BacnetVariableInstancesProperty)));

        #endregion

        #region Link dialog rules for Bacnet hardware

        /// <summary>
        /// Runs on the publishing thread. It clears the cache only while a subscription is live and
        /// disposes it, so each built list is invalidated once. Example: after a third controller
        /// is added, the same two-variable selection misses the null cache and rebuilds 9 entries.
        /// </summary>
        static void InvalidatePropertiesOnPlcAdded(Item obj)
        {
            Monitor.Enter(m_Locker);
            if (m_Subscription != null)
            {
                m_CachedResult = null;
                m_Subscription.Dispose();
                m_Subscription = null;
            }
            Monitor.Exit(m_Locker);
        }

        /// <summary>
        /// Returns null when no validation is registered for LinkDialogTargetKey; otherwise an item
        /// passes unless any result is Error or higher, so warnings still pass.
        /// </summary>
        public static Func<IDialogItemWrapper, bool> CreateDialogFilter(object[] targets, PropertyDefinitionBase prop)
        {
            var multiValidation = ValidationManager.Current.BuildMultiValidation<IDialogItemWrapper>(targets, prop, LinkDialogTargetKey);
            if (multiValidation == null)
                return null;
            else
                return obj =>
                {
                    foreach (var r in multiValidation(obj))
                        if (r.Level >= SeverityLevel.Error)
                            return false;
                    return true;
                };
        }
        /// <summary>
        /// Null is treated as empty and fails. Every comma becomes a dot before invariant parsing.
        /// Example: "3,5" gives 3.5, while "1,234" gives 1.234.
        /// </summary>
        public static bool TryParseDouble(string s, out double d)
        {
            s = s ?? string.Empty;
            s = s.Replace(',', '.');
            return double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
        }

        /// <summary>
        /// Lazily tries each enum value against every validator registered for the dummy
        /// ObjectTypeProperty on the target. A null target or no validators yields nothing.
        /// </summary>
        public static IEnumerable<BacnetDataPointType> GetBacnetTypesForVariable(object target)
        {
            if (target == null)
                yield break;

            var validators = ValidationManager.Current.GetPropertyValidatorsForTarget(BacnetDataPointDummyProperties.ObjectTypeProperty, target, ValidatorGroups.DefaultValidatorGroup).ToArray();
            if (validators.Length == 0)
                yield break;

            var allPaths = Enum.GetValues(typeof(BacnetDataPointType)).Cast<BacnetDataPointType>();

            foreach (var asgn in allPaths)
            {
                var anyIgnored = false;
                var anyFails = false;
                foreach (var v in validators)
                {
                    // The candidate type is passed as the value under validation; the first Error
                    // or worse stops the loop for that type.
                    var res = v.Validate(target, asgn);
                    if (res.Level >= SeverityLevel.Error)
                    {
                        anyFails = true;
                        break;
                    }
                    else if (res != ValidationResult.Ignored)
                    {
                        // Set when a validator returns something other than Ignored; a type that
                        // every validator ignores is not offered.
                        anyIgnored = true;
                    }
                }
                // Yielded only with no failing validator and at least one non-ignored result.
                if (!anyFails && anyIgnored)
                    yield return asgn;
            }
        }

        /// <summary>
        /// Validator group key used by CreateDialogFilter.
        /// </summary>
        public const string LinkDialogTargetKey = "RALROVO.SharkPLC.IDE.Definitions.View.Bacnet.LinkDialogTarget";

        #endregion

    #region Bacnet data source predicates

        /// <summary>
        /// Key under which the BACnet-visible predicate is exported.
        /// </summary>
        public const string BacnetVisiblePredicateKey = "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.BacnetVisible";

        /// <summary>
        /// Keys for the exported object-type and alarm-point predicates below.
        /// </summary>
        public const string BinaryInputObjectTypeSetKey = "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.BinaryInputObjectTypeSet";
        public const string BinaryOutputObjectTypeSetKey = "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.BinaryOutputObjectTypeSet";
        public const string MultiStateObjectTypeSetKey = "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.MultiStateObjectTypeSet";
        public const string AnalogObjectTypeSetKey = "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.AnalogObjectTypeSet";
        public const string NotAlarmObjectTypeSetKey = "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.NotAlarmObjectTypeSet";
        public const string AlarmObjectTypeSetKey = "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.AlarmObjectTypeSet";
        public const string AlarmPointNotEmpty = "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.AlarmPointSet";
        public const string ScheduleObjectTypeSetKey = "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.ScheduleObjectTypeSet";
        /// <summary>
        /// Compares the variable's data point type with each listed type by equality. Example:
        /// AnalogOutput against [AnalogInput, AnalogOutput, AnalogValue] gives index 1, so true.
        /// </summary>
        static bool IsAnyObjectTypeOf(VariableModel variableModel, params BacnetDataPointType[] types)
        {
            var refValue = PropertyGridRulesBacnetProperties.DataPointTypeTemp.Get(variableModel);
            var idx = Array.IndexOf(types, refValue);
            return idx != -1;
        }
        /// <summary>
        /// Two-level subscription: one on the metadata reference's IsResolved, one on the named
        /// property of the current metadata element. It returns null for a null variable or a
        /// missing metadata reference.
        /// </summary>
        static IDisposable CreateMetadataSubscription(VariableModel variableModel, Action action, RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase metadataProperty)
        {
            if (variableModel == null)
                return null;
            var metadataRef = variableModel.GetRef().GetMetadataRef();
            if (metadataRef == null)
                return null;

            // Declared before the handler so the closure sees later assignments.
            IDisposable metaPropertySubscription = null;
            IDisposable metaResolvedSubscription = null;
            metaResolvedSubscription = metadataRef.AddPropertyChangedHandler(_metaDataRef =>
            {
                // When resolution changes, the old element's subscription is dropped, action runs,
                // and the handler attaches to the new element if there is one.
                if (metaPropertySubscription != null)
                {
                    metaPropertySubscription.Dispose();
                    metaPropertySubscription = null;
                }
                action();

                var metadata = _metaDataRef.Element;
                if (metadata != null)
                    metaPropertySubscription = metadata.AddPropertyChangedHandler(_ => action(), metadataProperty.Name);
            }, "IsResolved");

            {
                // Attaches to an already resolved element without calling action; callers return
                // the initial value separately.
                var metadata = metadataRef.Element;
                if (metadata != null)
                    metaPropertySubscription = metadata.AddPropertyChangedHandler(_ => action(), metadataProperty.Name);
            }

            // Disposing removes both handlers and clears the captured reference.
            var subscription = new ActionOnDispose(() =>
            {
                metadataRef = null;
                if (metaResolvedSubscription != null)
                {
                    metaResolvedSubscription.Dispose();
                    metaResolvedSubscription = null;
                }
                if (metaPropertySubscription != null)
                {
                    metaPropertySubscription.Dispose();
                    metaPropertySubscription = null;
                }
            });
            return subscription;
        }



        // Multi-state object type
        [Export(typeof(VariablePredicate))]
        static readonly VariablePredicate m_MultiStateObjectTypeSetPredicate = new VariableGenericPredicate(MultiStateObjectTypeSetKey,
            vm => IsAnyObjectTypeOf(vm, BacnetDataPointType.MultistateInput, BacnetDataPointType.MultistateOutput, BacnetDataPointType.MultistateValue),
            null,
            (vm, action) => Tuple.Create(IsAnyObjectTypeOf(vm, BacnetDataPointType.MultistateInput, BacnetDataPointType.MultistateOutput, BacnetDataPointType.MultistateValue), vm.AddPropertyChangedHandler(_ => action(), PropertyGridRulesBacnetProperties.DataPointTypeTemp.Name)));

        // Binary output type
        [Export(typeof(VariablePredicate))]
        static readonly VariablePredicate m_BinaryOutputObjectTypeTypeSetPredicate = new VariableGenericPredicate(PropertyGridRulesBacnet.BinaryOutputObjectTypeSetKey,
            vm => IsAnyObjectTypeOf(vm, BacnetDataPointType.BinaryOutput),
            null,
            (vm, action) => Tuple.Create(IsAnyObjectTypeOf(vm, BacnetDataPointType.BinaryOutput), vm.AddPropertyChangedHandler(_ => action(), PropertyGridRulesBacnetProperties.DataPointTypeTemp.Name)));


        // Binary input type
        [Export(typeof(VariablePredicate))]
        static readonly VariablePredicate m_BinaryInputObjectTypeTypeSetPredicate = new VariableGenericPredicate(PropertyGridRulesBacnet.BinaryInputObjectTypeSetKey,
            vm => IsAnyObjectTypeOf(vm, BacnetDataPointType.BinaryInput),
            null,
            (vm, action) => Tuple.Create(IsAnyObjectTypeOf(vm, BacnetDataPointType.BinaryInput), vm.AddPropertyChangedHandler(_ => action(), PropertyGridRulesBacnetProperties.DataPointTypeTemp.Name)));

        // Analog object type
        [Export(typeof(VariablePredicate))]
        static readonly VariablePredicate m_AnalogObjectTypeSetPredicate = new VariableGenericPredicate(AnalogObjectTypeSetKey,
            vm => IsAnyObjectTypeOf(vm, BacnetDataPointType.AnalogInput, BacnetDataPointType.AnalogOutput, BacnetDataPointType.AnalogValue),
            null,
            (vm, action) => Tuple.Create(IsAnyObjectTypeOf(vm, BacnetDataPointType.AnalogInput, BacnetDataPointType.AnalogOutput, BacnetDataPointType.AnalogValue), vm.AddPropertyChangedHandler(_ => action(), PropertyGridRulesBacnetProperties.DataPointTypeTemp.Name)));

        // NOT alarm object type
        [Export(typeof(VariablePredicate))]
        static readonly VariablePredicate m_NotAlarmSetPredicate = new VariableGenericPredicate(NotAlarmObjectTypeSetKey,
            vm => !IsAnyObjectTypeOf(vm, BacnetDataPointType.AlarmAsMultistate),
            null,
            (vm, action) => Tuple.Create(!IsAnyObjectTypeOf(vm, BacnetDataPointType.AlarmAsMultistate), vm.AddPropertyChangedHandler(_ => action(), PropertyGridRulesBacnetProperties.DataPointTypeTemp.Name)));

        // Alarm object type
        [Export(typeof(VariablePredicate))]
        static readonly VariablePredicate m_AlarmSetPredicate = new VariableGenericPredicate(AlarmObjectTypeSetKey,
            vm => IsAnyObjectTypeOf(vm, BacnetDataPointType.AlarmAsMultistate),
            null,
            (vm, action) => Tuple.Create(IsAnyObjectTypeOf(vm, BacnetDataPointType.AlarmAsMultistate), vm.AddPropertyChangedHandler(_ => action(), PropertyGridRulesBacnetProperties.DataPointTypeTemp.Name)));

        // Alarm point assigned
        [Export(typeof(VariablePredicate))]
        static readonly VariablePredicate m_AlarmPointSetPredicate = new VariableGenericPredicate(AlarmPointNotEmpty,
            vm => PropertyGridRulesBacnetProperties.AlarmPointTemp.Get(vm) != null,
            null,
            (vm, action) => Tuple.Create(PropertyGridRulesBacnetProperties.AlarmPointTemp.Get(vm) != null, vm.AddPropertyChangedHandler(_ => action(), PropertyGridRulesBacnetProperties.AlarmPointTemp.Name)));


        // Schedule type
        [Export(typeof(VariablePredicate))]
        static readonly VariablePredicate m_ScheduleObjectTypeSetPredicate = new VariableGenericPredicate(PropertyGridRulesBacnet.ScheduleObjectTypeSetKey,
            vm => IsAnyObjectTypeOf(vm, BacnetDataPointType.Schedule),
            null,
            (vm, action) => Tuple.Create(IsAnyObjectTypeOf(vm, BacnetDataPointType.Schedule), vm.AddPropertyChangedHandler(_ => action(), PropertyGridRulesBacnetProperties.DataPointTypeTemp.Name)));
        #endregion

        #region Properties exported for VB

        /// <summary>
        /// The four fixed properties are exported under the same contract as the generators,
        /// without the item or definition attributes; ValuePropertyRulesPropertyGenerator supplies
        /// their rules.
        /// </summary>
        [Export("VariableInstanceProperties")]
        static readonly RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase m_PropExports1 = PropertyGridRulesBacnetProperties.DataPointTypeTemp;
        [Export("VariableInstanceProperties")]
        static readonly RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase m_PropExports2 = PropertyGridRulesBacnetProperties.AlarmPointTemp;
        [Export("VariableInstanceProperties")]
        static readonly RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase m_PropExports3 = PropertyGridRulesBacnetProperties.DataPointNameTemp;
        [Export("VariableInstanceProperties")]
        static readonly RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase m_PropExports4 = PropertyGridRulesBacnetProperties.StateMappingsTemp;


        #endregion
    }
}
