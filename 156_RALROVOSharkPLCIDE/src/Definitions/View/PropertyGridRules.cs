/*
 * Builds the property-grid rules for SCADA-related settings in two places: variables and FBD
 * nodes, which use SCADATemporaryProperties, and data point table items, which use
 * DataPointItemProperties. For variables, each property is listed through a
 * VariablePropertyMetadata attribute together with predicate keys, and the matching predicates are
 * exported through MEF, each with the one property it depends on. For data point items, visibility
 * is computed inline from the item's own values, and PropertyChanged subscriptions trigger a
 * re-check. In both generators a field is writable only while the Default editing mode is current.
 * Most variable edits go through the undo/redo helper, while the variable link of a data point is
 * chosen in a selection dialog and written to every selected item.
 */
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    using SCADA.Data.BasicDPProperties.ValueProperties;
    
    public static class PropertyGridRules
    {
        #region VariablePredicateIds
        /// <summary>
        /// Key of the predicate that holds when a variable is marked for SCADA import; the
        /// VariablePropertyMetadata attributes below refer to it by this string, so it must equal
        /// the key given to the exported predicate.
        /// </summary>
        public const string SCADAImportVariablePredicateKey = "RALROVO.SharkPLC.IDE.Scada.VariablePredicates.SCADAImport";
        /// <summary>
        /// Key of the predicate that checks the temporary data point type for a digital input or
        /// output; it is listed on StateMappings below.
        /// </summary>
        public const string DigitalInOutDpTypePredicateKey = "RALROVO.SharkPLC.IDE.Scada.VariablePredicates.DigitalInOutDpType";
        /// <summary>
        /// Key of the analog-input predicate, listed on CheckAlarmMin and CheckAlarmMax.
        /// </summary>
        public const string AnalogInDpTypePredicateKey = "RALROVO.SharkPLC.IDE.Scada.VariablePredicates.AnalogInDpType";
        /// <summary>
        /// Key of the analog-output predicate, listed on AnalogOutputType and on every property
        /// that depends further on the output type.
        /// </summary>
        public const string AnalogOutDpTypePredicateKey = "RALROVO.SharkPLC.IDE.Scada.VariablePredicates.AnalogOutDpType";
        /// <summary>
        /// Key of the predicate for the PlusMinusInit output type, listed on the limit checks and
        /// on Increment and Decrement.
        /// </summary>
        public const string PlusMinusInitAnalogOutputTypePredicateKey = "RALROVO.SharkPLC.IDE.Scada.VariablePredicates.PlusMinusInitAnalogOutputType";
        /// <summary>
        /// Key of the predicate for the DiscreteValues output type, listed only on AnalogButtons.
        /// </summary>
        public const string DiscreteValuesAnalogOutputTypePredicateKey = "RALROVO.SharkPLC.IDE.Scada.VariablePredicates.DiscreteValuesAnalogOutputType";
        #endregion VariablePredicateIds
        
        #region VariablePredicates
        /// <summary>
        /// Holds only when SCADAImport reads exactly true, so an unset (null) value counts as not
        /// imported. SCADAImport is passed as the sensitivity property because it is the value this
        /// predicate reads.
        /// </summary>
        [Export(typeof(VariablePredicate))]
        private static readonly VariablePredicate m_SCADAImportVariablePredicate 
            = new SimpleVariablePredicate(
                key: SCADAImportVariablePredicateKey,
                vmLibElPredicate: target => SCADATemporaryProperties.SCADAImport.Get(target) == true,
                sensitivityProperty: SCADATemporaryProperties.SCADAImport);
        
        /// <summary>
        /// Reads DataPointType_Temporary and holds for either digital direction, so one predicate
        /// covers both DigitalInput and DigitalOutput.
        /// </summary>
        [Export(typeof(VariablePredicate))]
        private static readonly VariablePredicate m_DigitalInOutDpTypePredicate 
            = new SimpleVariablePredicate(
                key: DigitalInOutDpTypePredicateKey,
                vmLibElPredicate: target => 
                    (SCADATemporaryProperties.DataPointType_Temporary.Get(target) == DataPointType.DigitalInput) ||
                    (SCADATemporaryProperties.DataPointType_Temporary.Get(target) == DataPointType.DigitalOutput),
                sensitivityProperty: SCADATemporaryProperties.DataPointType_Temporary);

        /// <summary>
        /// Unlike the digital predicate, this one reads DataPointType_Internal, and it is sensitive
        /// to that same property.
        /// </summary>
        [Export(typeof(VariablePredicate))]
        private static readonly VariablePredicate m_AnalogInDpTypePredicate
            = new SimpleVariablePredicate(
                key: AnalogInDpTypePredicateKey,
                vmLibElPredicate: target => SCADATemporaryProperties.DataPointType_Internal.Get(target) == DataPointType.AnalogInput,
                sensitivityProperty: SCADATemporaryProperties.DataPointType_Internal);

        /// <summary>
        /// Holds only for AnalogOutput, also read from DataPointType_Internal.
        /// </summary>
        [Export(typeof(VariablePredicate))]
        private static readonly VariablePredicate m_AnalogOutDpTypePredicate
            = new SimpleVariablePredicate(
                key: AnalogOutDpTypePredicateKey,
                vmLibElPredicate: target => SCADATemporaryProperties.DataPointType_Internal.Get(target) == DataPointType.AnalogOutput,
                sensitivityProperty: SCADATemporaryProperties.DataPointType_Internal);

        /// <summary>
        /// Looks only at AnalogOutputType. It does not check the data point type itself, so
        /// properties that need both conditions list this key together with the analog-output key.
        /// </summary>
        [Export(typeof(VariablePredicate))]
        private static readonly VariablePredicate m_PlusMinusInitAnalogOutputTypePredicate
            = new SimpleVariablePredicate(
                key: PlusMinusInitAnalogOutputTypePredicateKey,
                vmLibElPredicate: target => SCADATemporaryProperties.AnalogOutputType.Get(target) == AnalogOutputType.PlusMinusInit,
                sensitivityProperty: SCADATemporaryProperties.AnalogOutputType);

        /// <summary>
        /// Counterpart of the PlusMinusInit predicate for the DiscreteValues output type. It gates
        /// the analog buttons editor.
        /// </summary>
        [Export(typeof(VariablePredicate))]
        private static readonly VariablePredicate m_DiscreteValuesAnalogOutputTypePredicate
            = new SimpleVariablePredicate(
                key: DiscreteValuesAnalogOutputTypePredicateKey,
                vmLibElPredicate: target => SCADATemporaryProperties.AnalogOutputType.Get(target) == AnalogOutputType.DiscreteValues,
                sensitivityProperty: SCADATemporaryProperties.AnalogOutputType);

        #endregion VariablePredicates

        #region Values

        /// <summary>
        /// Supplies per-property grid rules for the SCADA properties of a variable. It tests the
        /// incoming definition against each known property in turn and returns rules typed to that
        /// property's value type. Any property it does not recognise gets plain default rules.
        /// </summary>
        private class SCADARulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// The object argument is ignored. Writability depends only on the global editing mode,
            /// so every field becomes read-only whenever a mode other than Default is current.
            /// </summary>
            private static bool CommonWritabilityPredicate(object obj)
            {
                return ModeManagerExtensions.IsCurrent(EditingModes.Default);
            }
            
            /// <summary>
            /// Finds the rules for a property by comparing it with Equals against each
            /// SCADATemporaryProperties definition. Only the first match returns, so each property
            /// gets exactly one rules object.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(SCADATemporaryProperties.SCADAImport))
                { 
                    // The getter turns a null SCADAImport into false, so the checkbox shows
                    // unchecked for variables that never had the flag set.
                    return new SimplePropertyGridRules<bool>
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        Getter = obj => (SCADATemporaryProperties.SCADAImport.Get(obj)) ?? false,
                        Setter = (obj, value) =>
                                    {
                                        // The write is recorded as an undoable action. Of all the
                                        // setters in this generator, only this one then calls
                                        // Refresh on the property for the same object.
                                        VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction
                                            (SCADATemporaryProperties.SCADAImport, obj, value);
                                        prop.Refresh(obj);
                                    },
                        View = new EditablePropertyViewWrapper<bool>(new SimplePropertyView<bool>())
                    };    
                }
                else if (prop.Equals(SCADATemporaryProperties.DataPointType_Temporary))
                {
                    // Only writability is customised here; the getter, setter and view stay at the
                    // defaults of SimplePropertyGridRules.
                    return new SimplePropertyGridRules<DataPointType>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate
                    };
                }
                else if (prop.Equals(SCADATemporaryProperties.StateMappings))
                {
                    // The view opens a dialog seeded through rules.Getter, which is the default
                    // getter because none is set here. A confirmed result is passed to
                    // rules.Setter, which is the undoable setter defined just above. A cancelled
                    // dialog runs nothing, because onCancel is null.
                    return (new SimplePropertyGridRules<StateMappings>()
                             {
                                 WriteabilityPredicate = CommonWritabilityPredicate,
                                 Setter = (obj, value) => 
                                 {
                                     VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction
                                        (SCADATemporaryProperties.StateMappings, obj, value);
                                 },
                                 View = new OpenDialogPropertyViewWrapper<StateMappings>(
                                                   view: new SimplePropertyView<StateMappings>(
                                                        target: target,
                                                        property: prop), 
                                                   dialogFactory: (wrappedItem, rules) => 
                                                        StateMappingsDialog.Create(rules.Getter(wrappedItem)), 
                                                   onResult: (wrappedItem, rules, result) => rules.Setter(wrappedItem, result), 
                                                   onCancel: null, 
                                                   title: GT._("State mappings"))
                               });
                }
                else if (prop.Equals(SCADATemporaryProperties.CheckAlarmMin))
                {
                    // Only the setter is overridden, so that toggling the minimum alarm check can
                    // be undone; the getter and view stay at their defaults.
                    return new SimplePropertyGridRules<bool>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        Setter = (obj, value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction
                                        (SCADATemporaryProperties.CheckAlarmMin, obj, value),
                    };
                }
                else if (prop.Equals(SCADATemporaryProperties.CheckAlarmMax))
                {
                    // Same pattern as CheckAlarmMin: the value is written through the undo helper
                    // for CheckAlarmMax.
                    return new SimplePropertyGridRules<bool>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        Setter = (obj, value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction
                                            (SCADATemporaryProperties.CheckAlarmMax, obj, value),
                    };
                }
                else if (prop.Equals(SCADATemporaryProperties.AnalogOutputType))
                {
                    // Changing this value through the undoable setter is what the PlusMinusInit
                    // and DiscreteValues predicates react to, since both list AnalogOutputType as
                    // their sensitivity property.
                    return new SimplePropertyGridRules<AnalogOutputType>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        Setter = (obj, value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction
                                            (SCADATemporaryProperties.AnalogOutputType, obj, value),
                    };
                }
                else if (prop.Equals(SCADATemporaryProperties.CheckLowLimit))
                {
                    // The low-limit check is written through the undo helper like the other
                    // boolean flags.
                    return new SimplePropertyGridRules<bool>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        Setter = (obj, value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction
                                            (SCADATemporaryProperties.CheckLowLimit, obj, value),
                    };
                }
                else if (prop.Equals(SCADATemporaryProperties.CheckHighLimit))
                {
                    // The high-limit check is handled exactly like the low-limit check, using its
                    // own property in the undo call.
                    return new SimplePropertyGridRules<bool>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        Setter = (obj, value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction
                                            (SCADATemporaryProperties.CheckHighLimit, obj, value),
                    };
                }
                else if (prop.Equals(SCADATemporaryProperties.Increment))
                {
                    // Increment is typed as double here, so the rules use
                    // SimplePropertyGridRules<double>.
                    return new SimplePropertyGridRules<double>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        Setter = (obj, value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction
                                            (SCADATemporaryProperties.Increment, obj, value),
                    };
                }
                else if (prop.Equals(SCADATemporaryProperties.Decrement))
                {
                    // Decrement mirrors Increment: a double value written through the undo helper.
                    return new SimplePropertyGridRules<double>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        Setter = (obj, value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction
                                            (SCADATemporaryProperties.Decrement, obj, value),
                    };
                }
                else if (prop.Equals(SCADATemporaryProperties.AnalogButtons))
                {
                    // No Setter is assigned in these rules, so onResult's rules.Setter is the
                    // default setter. That differs from StateMappings, whose dialog result goes
                    // through the undo helper.
                    return (new SimplePropertyGridRules<AnalogButtons>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        View = new OpenDialogPropertyViewWrapper<AnalogButtons>(
                                        view: new SimplePropertyView<AnalogButtons>(
                                                target: target,
                                                property: prop),
                                        dialogFactory: (wrappedItem, rules) =>
                                            AnalogButtonsDialog.Create(rules.Getter(wrappedItem)),
                                        onResult: (wrappedItem, rules, result) => rules.Setter(wrappedItem, result),
                                        onCancel: null,
                                        title: GT._("Analog Buttons"))
                                });
                }

                // Fallback for every other property, such as UserFriendlyName: default rules of
                // the property's own type T.
                return new SimplePropertyGridRules<T>();
            }
        }
        
        /// <summary>
        /// Lists SCADAImport for any variable, with no SCADA condition, so the import flag itself
        /// is always available on a variable.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable" })]
        private static readonly PropertyDefinitionBase m_SCADAImport = SCADATemporaryProperties.SCADAImport;
        
        /// <summary>
        /// Adds the SCADA import key to the key list. The data point type is listed only under that
        /// extra condition.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", SCADAImportVariablePredicateKey })]
        private static readonly PropertyDefinitionBase m_DataPointType_Temporary = SCADATemporaryProperties.DataPointType_Temporary;
        
        /// <summary>
        /// Adds the digital-type key on top of the import key, because state mappings apply to
        /// digital data points.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", SCADAImportVariablePredicateKey, DigitalInOutDpTypePredicateKey })]
        private static readonly PropertyDefinitionBase m_StateMappings = SCADATemporaryProperties.StateMappings;
        
        /// <summary>
        /// Uses the same keys as the data point type. UserFriendlyName has no branch in
        /// SCADARulesGenerator, so it is edited with default rules.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", SCADAImportVariablePredicateKey })]
        private static readonly PropertyDefinitionBase m_UserFriendlyName = SCADATemporaryProperties.UserFriendlyName;

        /// <summary>
        /// The minimum alarm check is listed with the analog-input key, matching the AnalogInput
        /// condition used for data point items further down.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", SCADAImportVariablePredicateKey, AnalogInDpTypePredicateKey })]
        private static readonly PropertyDefinitionBase m_CheckAlarmMin = SCADATemporaryProperties.CheckAlarmMin;

        /// <summary>
        /// Same key list as CheckAlarmMin.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", SCADAImportVariablePredicateKey, AnalogInDpTypePredicateKey })]
        private static readonly PropertyDefinitionBase m_CheckAlarmMax = SCADATemporaryProperties.CheckAlarmMax;
        
        /// <summary>
        /// The output type is listed for analog outputs, and its value then drives the two
        /// output-type predicates.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", SCADAImportVariablePredicateKey, AnalogOutDpTypePredicateKey })]
        private static readonly PropertyDefinitionBase m_AnalogOutputType = SCADATemporaryProperties.AnalogOutputType;
        
        /// <summary>
        /// The key lists build on one another: import, then analog output, then the PlusMinusInit
        /// output type, matching the two-part visibility condition used for data point items.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", SCADAImportVariablePredicateKey, AnalogOutDpTypePredicateKey, PlusMinusInitAnalogOutputTypePredicateKey })]
        private static readonly PropertyDefinitionBase m_CheckLowLimit = SCADATemporaryProperties.CheckLowLimit;
        
        /// <summary>
        /// Same three keys as CheckLowLimit.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", SCADAImportVariablePredicateKey, AnalogOutDpTypePredicateKey, PlusMinusInitAnalogOutputTypePredicateKey })]
        private static readonly PropertyDefinitionBase m_CheckHighLimit = SCADATemporaryProperties.CheckHighLimit;
        
        /// <summary>
        /// Decrement shares the PlusMinusInit key list with the limit checks.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", SCADAImportVariablePredicateKey, AnalogOutDpTypePredicateKey, PlusMinusInitAnalogOutputTypePredicateKey })]
        private static readonly PropertyDefinitionBase m_Decrement = SCADATemporaryProperties.Decrement;
        
        /// <summary>
        /// Increment shares the PlusMinusInit key list with Decrement.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", SCADAImportVariablePredicateKey, AnalogOutDpTypePredicateKey, PlusMinusInitAnalogOutputTypePredicateKey })]
        private static readonly PropertyDefinitionBase m_Increment = SCADATemporaryProperties.Increment;
        
        /// <summary>
        /// Uses the DiscreteValues key in place of the PlusMinusInit key, so analog buttons and the
        /// increment and limit settings are listed under different output-type conditions.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", SCADAImportVariablePredicateKey, AnalogOutDpTypePredicateKey, DiscreteValuesAnalogOutputTypePredicateKey })]
        private static readonly PropertyDefinitionBase m_AnalogButtons = SCADATemporaryProperties.AnalogButtons;
        
        /// <summary>
        /// A single SCADARulesGenerator instance is registered for both VariableModel and FbdNode,
        /// so both use the same rules.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(VariableModel))]
        [Definition(typeof(FbdNode))]
        private static SimplePropertyGridPart m_ValueEditorRules = new SCADARulesGenerator();
        #endregion Values
        #region DataPointItem

        /// <summary>
        /// Supplies grid rules for data point table items. Here each visibility condition is
        /// written inline against the item's own properties. A Sensitivity callback subscribes to
        /// the properties each condition reads, so the grid can re-check visibility when one of
        /// them changes.
        /// </summary>
        private class DataPointItemRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Same mode check as the variable rules: editable only while the Default editing mode
            /// is current, whatever the target is.
            /// </summary>
            private static bool CommonWritabilityPredicate(object obj)
            {
                return ModeManagerExtensions.IsCurrent(EditingModes.Default);
            }
            
            /// <summary>
            /// Subscribes the given action to PropertyChanged for the named properties; the handler
            /// ignores the event arguments and only calls the action. If the target does not
            /// implement INotifyPropertyChanged, it returns null and no subscription is made.
            /// </summary>
            private static IDisposable SetSensitivity(object target, Action action, params string[] propertyNames)
            {
                INotifyPropertyChanged notifyPropertyChanged = target as INotifyPropertyChanged;
                
                if (notifyPropertyChanged == null)
                {
                    return null;
                }
                
                return notifyPropertyChanged.AddPropertyChangedHandler(x => action(), propertyNames);
            }

            /// <summary>
            /// Walks up the item tree by recursion and reads ParentTemplate only from the top item.
            /// For example, with an item C under B under root A, the calls go C, then B, then A; A
            /// has no parent, so ParentTemplate of A is returned. If an object is not a DpTableItem
            /// at any step, including a parent, the result is null.
            /// </summary>
            private static DpTableTemplate GetTableTemplate(object obj)
            {
                DpTableItem dpTableItem = obj as DpTableItem;
            
                if (dpTableItem == null)
                {
                    return null;
                }
            
                TreeModelGeneric<DpTableItem> parent = dpTableItem.Parent;
            
                if (parent != null)
                {
                    return GetTableTemplate(parent);
                }
                else
                {
                    return DpTableItemProperties.ParentTemplate.Get(dpTableItem);
                }
            }
            
            /// <summary>
            /// Same Equals-chain dispatch as the variable generator, this time over
            /// DataPointItemProperties. Unmatched properties get default rules.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(DataPointItemProperties.DataPointType))
                {
                    // The data point type only gets the mode-based writability; the other
                    // visibility conditions below read its value.
                    return new SimplePropertyGridRules<DataPointType>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate
                    };
                }
                else if (prop.Equals(DataPointItemProperties.VariableLink))
                {
                    // The link is shown as text: its ToString, or an empty string when there is no
                    // link. The setter does nothing, because the link is written in the dialog's
                    // onResult callback. The view places a reset action around a dialog wrapper of
                    // which only one can be open.
                    return new SimplePropertyGridRules<string>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        Getter = obj =>
                        {
                            var variableLink = DataPointItemProperties.VariableLink.Get(obj);
                            return (variableLink != null ? variableLink.ToString() : "");
                        },
                        Setter = (obj, value) =>
                        {
                            // setting handled in apply callback for select dialog
                        },
                        View = new ResetPropertyViewWrapper<string>(
                                    viewModel: new SingletonOpenDialogPropertyViewWrapper<string, SelectHmiVariableResult>(
                                    view: new EditablePropertyViewWrapper<string>(
                                            view: new SimplePropertyView<string>(
                                                    target: target,
                                                    property: prop)),
                                    isWrappedItemEditable: false,
                                    dialogFactory: (x, rules) =>
                                    {
                                        // The grid target may hold several selected items. The
                                        // link to preselect is the first non-null link among them,
                                        // so a selection where only some items are linked still
                                        // opens on that link.
                                        object[] tagets = SimplePropertyGrid.UnwrapTarget(x);
                                        IHmiDeviceVariableLink variableLink = tagets
                                                                            .Select(unwrappedTarget => DataPointItemProperties.VariableLink.Get(unwrappedTarget))
                                                                            .Where(linkItem => linkItem != null)
                                                                            .FirstOrDefault();

                                        SelectVariableDialog.Wrappers.IDialogItemWrapperWithChildren selectVariableDialogWrapper = null;
                                        // The template is taken from the first selected item only.
                                        // First throws if the unwrapped array is empty.
                                        DpTableTemplate dpTableTemplate = GetTableTemplate(tagets.First());
                                        
                                        // Without a template there is nothing to build a variable
                                        // tree from, so no dialog is created.
                                        if (dpTableTemplate == null)
                                        {
                                            return null;
                                        }

                                        // CategoricalVariable is the only template type handled.
                                        // Every other type throws NotSupportedException when the
                                        // dialog is requested.
                                        switch (dpTableTemplate.TemplateType)
                                        {
                                            case HmiTemplateType.CategoricalVariable:
                                                // Builds the tree of selectable variables for the
                                                // template's associated terminal; its children
                                                // become the dialog's root entries.
                                                selectVariableDialogWrapper = VariableDialogManager.Current.BuildCategoricalVariableTreeForTerminal(dpTableTemplate.AssociatedTerminal, null);
                                                break;

                                            default:
                                                throw new NotSupportedException();
                                        }
                                        
                                        // Accepts every item. The same predicate is passed as both
                                        // the validation filter and the visibility filter.
                                        Func<SelectVariableDialog.Wrappers.IDialogItemWrapper, bool> validationPredicate = di => true;
                                        
                                        // If no tree could be built, an empty dialog is shown,
                                        // with no preselection, no filters and no save object.
                                        if (selectVariableDialogWrapper == null)
                                        {
                                            return SelectHmiVariableDialog.Create(
                                                    rootVariables: Enumerable.Empty<SelectVariableDialog.Wrappers.IDialogItemWrapper>(),
                                                    preselectedItem: null,
                                                    selectionMode: DataGridSelectionMode.Single,
                                                    validationFilter: null,
                                                    visibilityFilter: null,
                                                    saveObject: null);
                                        }
                                        else
                                        {
                                            // Preselects the current link only when it is an
                                            // HmiLinkBase; otherwise the as-cast yields null and
                                            // nothing is preselected. The save object comes from
                                            // the template's parent item through GetRefSafe.
                                            return SelectHmiVariableDialog.CreateWithPreselectedLink(
                                                    rootVariables: selectVariableDialogWrapper.Children,
                                                    preselectedItem: variableLink as HmiLinkBase,
                                                    selectionMode: DataGridSelectionMode.Single,
                                                    validationFilter: validationPredicate,
                                                    visibilityFilter: validationPredicate,
                                                    saveObject: dpTableTemplate.ParentItem.GetRefSafe());
                                        }
                                    },
                                        
                                    onResult: (obj, rules, result) =>
                                    {
                                        // Every link write below happens inside a ChangeContext
                                        // with this name, which is disposed after all selected
                                        // items are updated.
                                        using (new ChangeContext("DpTableEditor-LinkedVariable"))
                                        {
                                            // The dialog runs in single-selection mode, so only
                                            // the first result is used. First throws on an empty
                                            // result, and a null entry leaves the link null.
                                            var tag = result.First();
                                            HmiLinkBase link = null;
                                            if (tag != null)
                                            {
                                                // Turns the chosen dialog entry into the link object
                                                // that gets stored.
                                                link = SelectHmiVariableDialog.GetHmiLinkFromDialogItem(tag);
                                            }
                                            
                                            // Writes the same link, or null, to every item in the
                                            // selection, not just the one the dialog was opened
                                            // from.
                                            foreach (var item in (object[])SimplePropertyGrid.UnwrapTarget(obj))
                                            {
                                                DataPointItemProperties.VariableLink.Set(item, link);
                                            }
                                        }
                                    },
                                    onCancel: null,
                                    title: GT._("Select variable")),
                                    resetAction: obj  => DataPointItemProperties.VariableLink.Set(obj, DataPointItemProperties.VariableLink.DefaultValue),
                                    isPropertyResetEnabled: true)
                    };
                }
                
                // StateMappings
                else if (prop.Equals(DataPointItemProperties.StateMappings))
                {
                    // State mappings are shown for digital data points only, and are hidden when
                    // the linked variable is of an enumerated type. This rule alone subscribes to
                    // both the type and the link, and it asks for a RefreshVisual on change.
                    return new SimplePropertyGridRules<StateMappings>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        VisibilityPredicate = t =>
                        {
                            // Stays false when there is no link, when the inner link is not
                            // deferred, or when the reference is missing or unresolved; in those
                            // cases only the data point type decides.
                            bool isEnumeratedType = false;
                            IHmiDeviceVariableLink variableLink = DataPointItemProperties.VariableLink.Get(t);
                            if (variableLink != null)
                            {
                                // The link is cast directly to IHmiChainLink, so a link of another
                                // kind throws InvalidCastException instead of being skipped.
                                IHmiDeferredLink deferredLink = ((IHmiChainLink)variableLink).InnerLink as IHmiDeferredLink;
                                if (deferredLink != null)
                                {
                                    VariableModelReference variableReference = deferredLink.Reference as VariableModelReference;
                                    // An unresolved reference has no element to inspect, so it is
                                    // treated as not enumerated.
                                    if (variableReference != null && variableReference.IsResolved)
                                    {
                                        isEnumeratedType = variableReference.Element.IsEnumeratedTypeVariableModel();
                                    }
                                }
                            }
                            // For example, a DigitalOutput point linked to an enumerated variable
                            // is hidden, while the same point with no link is shown.
                            return (DataPointItemProperties.DataPointType.Get(t) == DataPointType.DigitalInput
                                    || DataPointItemProperties.DataPointType.Get(t) == DataPointType.DigitalOutput)
                                   && !isEnumeratedType;
                        },
                        Sensitivity = (t, action) => SetSensitivity( t, action, DataPointItemProperties.DataPointType.Name,
                                                                                DataPointItemProperties.VariableLink.Name),
                        SensitivityRefreshAction = SensitivityRefreshAction.RefreshVisual,
                        View = new OpenDialogPropertyViewWrapper<StateMappings>(
                                    view: new SimplePropertyView<StateMappings>(
                                            target: target, 
                                            property: prop), 
                                    dialogFactory: (wrappedItem, rules) => StateMappingsDialog.Create(rules.Getter(wrappedItem)),
                                    onResult: (wrappedItem, rules, result) => rules.Setter(wrappedItem, result),
                                    onCancel: null,
                                    title: GT._("State mappings"))
                    };
                }
                else if (prop.Equals(DataPointItemProperties.CheckAlarmMin))
                {
                    // Shown only for AnalogInput points, and re-checked when DataPointType
                    // changes.
                    return new SimplePropertyGridRules<bool>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        VisibilityPredicate = t => DataPointItemProperties.DataPointType.Get(t) == DataPointType.AnalogInput,
                        Sensitivity = (t, action) => SetSensitivity(t, action, DataPointItemProperties.DataPointType.Name)
                    };
                }
                else if (prop.Equals(DataPointItemProperties.CheckAlarmMax))
                {
                    // Same condition and subscription as CheckAlarmMin.
                    return new SimplePropertyGridRules<bool>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        VisibilityPredicate = t => DataPointItemProperties.DataPointType.Get(t) == DataPointType.AnalogInput,
                        Sensitivity = (t, action) => SetSensitivity(t, action, DataPointItemProperties.DataPointType.Name)
                    };
                }
                else if (prop.Equals(DataPointItemProperties.AnalogOutputType))
                {
                    // The output type is shown for AnalogOutput points. The limit, step and button
                    // rules below read its value in their second condition.
                    return new SimplePropertyGridRules<AnalogOutputType>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        VisibilityPredicate = t => DataPointItemProperties.DataPointType.Get(t) == DataPointType.AnalogOutput,
                        Sensitivity = (t, action) => SetSensitivity(t, action, DataPointItemProperties.DataPointType.Name)
                    };
                }
                else if (prop.Equals(DataPointItemProperties.CheckLowLimit))
                {
                    // Needs both conditions, an AnalogOutput point and the PlusMinusInit output
                    // type, so it subscribes to both properties. A change to either one triggers a
                    // re-check.
                    return new SimplePropertyGridRules<bool>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        VisibilityPredicate = t => DataPointItemProperties.DataPointType.Get(t) == DataPointType.AnalogOutput
                                                && DataPointItemProperties.AnalogOutputType.Get(t) == AnalogOutputType.PlusMinusInit,
                        Sensitivity = (t, action) => SetSensitivity(t, action,  DataPointItemProperties.DataPointType.Name,
                                                                                DataPointItemProperties.AnalogOutputType.Name)
                    };
                }
                else if (prop.Equals(DataPointItemProperties.CheckHighLimit))
                {
                    // Same two-part condition and the same two subscriptions as CheckLowLimit.
                    return new SimplePropertyGridRules<bool>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        VisibilityPredicate = t => DataPointItemProperties.DataPointType.Get(t) == DataPointType.AnalogOutput
                                                && DataPointItemProperties.AnalogOutputType.Get(t) == AnalogOutputType.PlusMinusInit,
                        Sensitivity = (t, action) => SetSensitivity(t, action,  DataPointItemProperties.DataPointType.Name,
                                                                                DataPointItemProperties.AnalogOutputType.Name)
                    };
                }
                else if (prop.Equals(DataPointItemProperties.Decrement))
                {
                    // Here Decrement uses SimplePropertyGridRules<bool>, where the variable rules
                    // use double; visibility follows the PlusMinusInit condition.
                    return new SimplePropertyGridRules<bool>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        VisibilityPredicate = t => DataPointItemProperties.DataPointType.Get(t) == DataPointType.AnalogOutput
                                                    && DataPointItemProperties.AnalogOutputType.Get(t) == AnalogOutputType.PlusMinusInit,
                        Sensitivity = (t, action) => SetSensitivity(t, action,  DataPointItemProperties.DataPointType.Name,
                                                                                DataPointItemProperties.AnalogOutputType.Name)
                    };
                }
                else if (prop.Equals(DataPointItemProperties.Increment))
                {
                    // Same typing and condition as Decrement.
                    return new SimplePropertyGridRules<bool>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        VisibilityPredicate = t => DataPointItemProperties.DataPointType.Get(t) == DataPointType.AnalogOutput
                                                    && DataPointItemProperties.AnalogOutputType.Get(t) == AnalogOutputType.PlusMinusInit,
                        Sensitivity = (t, action) => SetSensitivity(t, action,  DataPointItemProperties.DataPointType.Name,
                                                                                DataPointItemProperties.AnalogOutputType.Name)
                    };
                }
                else if (prop.Equals(DataPointItemProperties.AnalogButtons))
                {
                    // Shown only for analog outputs whose output type is DiscreteValues. No Setter
                    // is assigned, so the dialog result goes through the default setter.
                    return new SimplePropertyGridRules<AnalogButtons>()
                    {
                        WriteabilityPredicate = CommonWritabilityPredicate,
                        VisibilityPredicate = t => DataPointItemProperties.DataPointType.Get(t) == DataPointType.AnalogOutput
                                        && DataPointItemProperties.AnalogOutputType.Get(t) == AnalogOutputType.DiscreteValues,
                        Sensitivity = (t, action) => SetSensitivity(t, action,  DataPointItemProperties.DataPointType.Name,
                                                                                DataPointItemProperties.AnalogOutputType.Name),
                        View = new OpenDialogPropertyViewWrapper<AnalogButtons>(
                                        view: new SimplePropertyView<AnalogButtons>(
                                                target: target,
                                                property: prop),
                                        dialogFactory: (wrappedItem, rules) => AnalogButtonsDialog.Create(rules.Getter(wrappedItem)),
                                        onResult: (wrappedItem, rules, result) => rules.Setter(wrappedItem, result),
                                        onCancel: null,
                                        title: GT._("Analog Buttons"))
                                    
                    };
                }

                // Fallback: default rules of type T for any data point property not matched above.
                return new SimplePropertyGridRules<T>();
            }
        }
        
        /// <summary>
        /// Registers the data point rules for the definition named "dpt_data_point".
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        private static SimplePropertyGridPart m_DataPointItemGridRules = new DataPointItemRulesGenerator();
        #endregion DataPointItem
    }
}
