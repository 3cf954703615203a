/*
 * Supplies property-grid behaviour for BACnet server data points and BACnet device nodes, plus
 * validators that decide which variable types suit each data-point object type.
 * DataPointRulesGenerator is asked for each property and returns a rules object. Its getter,
 * setter, writeability, visibility and sensitivity lambdas read and write values through
 * BacnetDataPointDummyProperties. Most visibility checks come from CreateObjectTypePredicate and
 * are re-run when the object type changes, through subscriptions made by
 * CreatePropertyChangeSensitivity. The ItemDefinition/Definition fields attach the generators and
 * a hide policy to item kinds, while the Export fields register validators for VariableModel
 * targets. Both device generators replace the stored network address whenever the address type is
 * set.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.Resources;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.BacnetServerEditor;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesDataPointBacnetServer
    {
        public class DataPointRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Properties are compared in turn against the data-point definitions and the first
            /// match returns its rules; target is both the object the rules are built for and what
            /// every SimplePropertyView is bound to.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // The mapped variable is shown as text only: the getter turns the reference into
                // its string form (null when nothing is mapped), and the writeability predicate
                // keeps the row read-only.
                if (prop.Equals(BacnetDataPointDummyProperties.MappedVariableProperty))
                {
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = x =>
                        {
                            var mappedVariable = BacnetDataPointDummyProperties.MappedVariableProperty.Get(x);
                            return mappedVariable?.ToString();
                        },
                        WriteabilityPredicate = obj => false,
                        View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop))
                    };
                }
                else if (prop.Equals(BacnetDataPointDummyProperties.ObjectTypeProperty))
                {
                    // The drop-down is filled by GetObjectTypes for the mapped variable, with the
                    // Replace operation applied to those results, so the offered types depend on
                    // the variable rather than on the whole enum.
                    return new SimplePropertyGridRules<BacnetDataPointType>
                    {
                        Getter = BacnetDataPointDummyProperties.ObjectTypeProperty.Get,
                        OptionGenerator = GetObjectTypes,
                        OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.Replace,
                        View = new EditablePropertyViewWrapper<BacnetDataPointType>(new EnumeratedPropertyViewWrapper<BacnetDataPointType>(new SimplePropertyView<BacnetDataPointType>(target, prop)))
                    };
                }
                else if (prop.Equals(BacnetDataPointDummyProperties.ObjectInstanceProperty))
                {
                    // The instance is edited as text so that input which is not a number can still
                    // reach Validation and be reported. While IsObjectIdentifierValid is false the
                    // getter shows NotApplicable instead of the stored number. The sensitivity
                    // refreshes the row when that flag changes.
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = obj => BacnetDataPointDummyProperties.IsObjectIdentifierValidProperty.Get(obj)
                            ? BacnetDataPointDummyProperties.ObjectInstanceProperty.Get(obj).ToString()
                            : Strings.NotApplicable,
                        Setter = (obj, value) => {
                            // Text that does not parse as a uint is dropped here without a write;
                            // the Validation lambda is where the user sees InvalidValue for it.
                            // For example "12a" and "-1" both fail the parse and change nothing.
                            if (uint.TryParse(value, out uint val))
                            {
                                // Editor item views are written through ForceSetInstance instead
                                // of the property setter; any other target gets a plain property
                                // write.
                                if (obj is BacnetServerEditorVariableItemView view)
                                {
                                    view.ForceSetInstance(val);
                                }
                                else
                                {
                                    BacnetDataPointDummyProperties.ObjectInstanceProperty.Set(obj, val);
                                }
                        }
                        },
                        Validation = (obj, value) =>
                        {
                            // Order matters: if another data point already uses the number, a
                            // WarningException is returned before the default validator group
                            // runs. In that case the group's own checks are never reached.
                            if (uint.TryParse(value, out uint val))
                            {
                                if(obj is BacnetServerEditorVariableItemView view && !view.IsIdentifierFree(val))
                                {
                                    return new WarningException(Strings.UsedObjectInstance);
                                }
                                // For a free number, the outcome comes from the validators
                                // registered in the default group for ObjectInstanceProperty,
                                // turned into an exception by ToException.
                                return ValidationManager.ValidateThroughValidators(obj, val, BacnetDataPointDummyProperties.ObjectInstanceProperty, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup").ToException();
                            }
                            // Reached for empty text, negative numbers or values above
                            // uint.MaxValue, such as "4294967296".
                            return new ValidationException(Strings.InvalidValue);
                        },
                        SensitivityRefreshAction = SensitivityRefreshAction.DefaultRefresh,
                        Sensitivity = CreatePropertyChangeSensitivity(BacnetDataPointDummyProperties.IsObjectIdentifierValidProperty.Name),
                        View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop))
                    };
                }
                else if (prop.Equals(BacnetDataPointDummyProperties.ObjectNameProperty))
                {
                    // The object name is the only row here whose view stacks reset and validated
                    // wrappers around the editable view. No Setter is given in these rules.
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = BacnetDataPointDummyProperties.ObjectNameProperty.Get,
                        View = new ResetPropertyViewWrapper<string>(new ValidatedPropertyViewWrapper<string>(new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop))))
                    };
                }
                else if (prop.Equals(BacnetDataPointDummyProperties.ObjectIdentifierProperty))
                {
                    // The combined identifier is shown read-only. It follows the same
                    // NotApplicable rule and refresh trigger as the instance row, so the two rows
                    // switch together when the validity flag changes.
                    return new SimplePropertyGridRules<string>{
                        Getter = obj => BacnetDataPointDummyProperties.IsObjectIdentifierValidProperty.Get(obj)
                            ? BacnetDataPointDummyProperties.ObjectIdentifierProperty.Get(obj).ToString()
                            : Strings.NotApplicable,
                        WriteabilityPredicate = obj => false,
                        SensitivityRefreshAction = SensitivityRefreshAction.DefaultRefresh,
                        Sensitivity = CreatePropertyChangeSensitivity(BacnetDataPointDummyProperties.IsObjectIdentifierValidProperty.Name),
                        View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop))
                    };
                }
                else if (prop.Equals(BacnetDataPointDummyProperties.BacnetUnitProperty))
                {
                    // Units are read-only and visible only for the three analog types; the
                    // visibility is checked again whenever ObjectType changes. No Getter is given
                    // here.
                    return new SimplePropertyGridRules<string>
                    {
                        WriteabilityPredicate = obj => false,
                        VisibilityPredicate = CreateObjectTypePredicate(true, BacnetDataPointType.AnalogInput, BacnetDataPointType.AnalogOutput, BacnetDataPointType.AnalogValue),
                        Sensitivity = CreatePropertyChangeSensitivity(BacnetDataPointDummyProperties.ObjectTypeProperty.Name),
                        View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop))
                    };
                }
                else if (prop.Equals(BacnetDataPointDummyProperties.AlarmPointProperty))
                {
                    // For AlarmAsMultistate the mapped variable itself serves as the alarm point,
                    // so the getter shows it and the row is locked. For every other type the
                    // stored AlarmPoint is shown and can be picked through a dialog. The
                    // writeability predicate is built with isTrue false, so it is true for all
                    // types except AlarmAsMultistate.
                    return new SimplePropertyGridRules<VariableModelReference>
                    {
                        Getter = x => BacnetDataPointDummyProperties.ObjectTypeProperty.Get(x) == BacnetDataPointType.AlarmAsMultistate
                            ? BacnetDataPointDummyProperties.MappedVariableProperty.Get(x)
                            : BacnetDataPointDummyProperties.AlarmPointProperty.Get(x),
                        WriteabilityPredicate = CreateObjectTypePredicate(false, BacnetDataPointType.AlarmAsMultistate),
                        Sensitivity = CreatePropertyChangeSensitivity(BacnetDataPointDummyProperties.ObjectTypeProperty.Name),
                        View = new ResetPropertyViewWrapper<VariableModelReference>(new OpenDialogPropertyViewWrapper<VariableModelReference, IEnumerable<Tuple<VariableModelReference, LibraryElementReference>>>(new SimplePropertyView<VariableModelReference>(target, prop), false, (x, rules) =>
                        {
                            // UnwrapTarget may yield several objects when more than one data point
                            // is selected, and the dialog is set up from all of them.
                            var objects = SimplePropertyGrid.UnwrapTarget(x);
                            // The elements of every selected object's mapped variable go into
                            // CreateDialogFilter together with AlarmPointTemp. That is the
                            // property m_AlarmPointValidation below is registered for, so it
                            // decides which dialog rows are acceptable.
                            var vars = objects.Select(obj => BacnetDataPointDummyProperties.MappedVariableProperty.Get(obj))
                                .Select(varRef => varRef.Element).ToArray();
                            var dialogFilter = PropertyGridRulesBacnet.CreateDialogFilter(vars, PropertyGridRulesBacnetProperties.AlarmPointTemp);
                            // The editor above the first editor-item view in the selection decides
                            // whose variables are listed; objects of other kinds are skipped by
                            // OfType.
                            var var = objects
                                .OfType<BacnetServerEditorVariableItemView>()
                                .Select(v => v.GetPredecessor<BacnetServerEditor>()).FirstOrDefault();
                            IEnumerable<IDialogItemWrapper> variables = null;
                            if (var != null)
                            {
                                // The tree is built for the "controller" item found by
                                // ParentsAndSelfFirstOrDefault from the editor's wrapped item; if
                                // none is found, variables stays null and is replaced by an empty
                                // sequence below.
                                if (var.WrappedItem.ParentsAndSelfFirstOrDefault("controller") is Item item)
                                {
                                    variables = (VariableDialogManager.Current.BuildCategoricalVariableTreeForController(item, dialogFilter) as BaseChildWrapper).Children;
                                }
                            }

                            //In case of somewhere null etc etc
                            variables = variables ?? Enumerable.Empty<IDialogItemWrapper>();

                            // Preselection uses the first non-null alarm point among the selected
                            // objects, so in a mixed selection the earliest object that has one
                            // wins; FindPreselected then locates it in the tree.
                            var preselected = objects.Select(BacnetDataPointDummyProperties.AlarmPointProperty.Get).FirstOrDefault(refer => refer != null);
                            var preselectedData = AddDataPointDialog.FindPreselected(variables, preselected);

                            // The dialog allows a single row, and the same filter is passed in
                            // both filter positions.
                            return AddDataPointDialog.Create(variables,
                                preselectedData,
                                System.Windows.Controls.DataGridSelectionMode.Single,
                                dialogFilter, dialogFilter, null);

                        }, (x, rules, result) =>
                        {
                            // Only the first returned tuple is used, and its Item1 becomes the
                            // alarm point; an empty result leaves the alarm point unchanged.
                            var selected = result.FirstOrDefault();
                            if (selected == null)
                            {
                                return;
                            }
                            // The write runs inside a ChangeContext named after the property,
                            // which is disposed right after the single Set.
                            using (new ChangeContext(prop.Name))
                            {
                                BacnetDataPointDummyProperties.AlarmPointProperty.Set(x, selected.Item1);
                            }
                        }, (x, rules) => { }, GT._("Select Variable"))),
                    };
                }
                else if (prop.Equals(BacnetDataPointDummyProperties.StateMappingsProperty))
                {
                    // Visible for the three multistate types and AlarmAsMultistate. The dialog
                    // receives the number ranges of every distinct variable type found in the
                    // selection.
                    return new SimplePropertyGridRules<StateMappings>
                    {
                        Getter = BacnetDataPointDummyProperties.StateMappingsProperty.Get,
                        VisibilityPredicate = CreateObjectTypePredicate(true, BacnetDataPointType.MultistateInput, BacnetDataPointType.MultistateOutput, BacnetDataPointType.MultistateValue, BacnetDataPointType.AlarmAsMultistate),
                        Sensitivity = CreatePropertyChangeSensitivity(BacnetDataPointDummyProperties.ObjectTypeProperty.Name),
                        View = new ResetPropertyViewWrapper<StateMappings>(new OpenDialogPropertyViewWrapper<StateMappings>(new SimplePropertyView<StateMappings>(target, prop), (x, rules) =>
                        {
                            var objects = SimplePropertyGrid.UnwrapTarget(x);
                            // The first non-null mapping among the selected objects seeds the
                            // dialog.
                            StateMappings preselected = objects.Select(ut => BacnetDataPointDummyProperties.StateMappingsProperty.Get(ut)).FirstOrDefault(val => val != null);

                            // typeRanges gets one entry per distinct type; resolvedTypes stops two
                            // objects mapped to variables of the same type from adding a second
                            // range.
                            var typeRanges = new List<TypeNumberRangeInfo>();
                            var resolvedTypes = new HashSet<Type>();
                            // info is reused as the out target of TryGetNumberRangeInfo on every
                            // iteration.
                            TypeNumberRangeInfo info = default(TypeNumberRangeInfo);

                            for (int i = 0; i < objects.Length; ++i)
                            {
                                var objType = BacnetDataPointDummyProperties.ObjectTypeProperty.Get(objects[i]);
                                // model can be null, and each later use checks it before touching
                                // it.
                                var model = BacnetDataPointDummyProperties.MappedVariableProperty.Get(objects[i]).GetElementSafe();

                                // For AlarmAsMultistate the range comes from the ".$State$" member
                                // of the mapped variable rather than from the variable itself.
                                if (model != null && objType == BacnetDataPointType.AlarmAsMultistate)
                                {
                                    model = VariableModelReference.Create(model, ".$State$").Element;
                                }

                                // Short-circuit order matters: Add runs only for a non-null model
                                // whose Type is an STLib Type, and TryGetNumberRangeInfo runs only
                                // for a type not seen before. Example: objects mapped to INT, INT
                                // and BOOL variables give at most two entries, because Add returns
                                // false for the second INT.
                                if (model != null && model.Type is Type type &&
                                    resolvedTypes.Add(type) &&
                                    type.TryGetNumberRangeInfo(out info))
                                {
                                    typeRanges.Add(info);
                                }
                            }

                            // A single default StateMappingType is the only mapping type offered
                            // to the dialog.
                            var stateTypes = new StateMappingType[] { default(StateMappingType)
                            };

                            // One validator covers all selected objects for StateMappingsProperty
                            // in the default group. It may be null, in which case the dialog's
                            // callback below returns null through the null-conditional call.
                            var validation = ValidationManager.Current.BuildMultiValidation(objects, BacnetDataPointDummyProperties.StateMappingsProperty, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup");

                            // The callback reduces the multi-object validation of a candidate
                            // mapping m to its highest-priority result.
                            return new StateMappingsDialog(preselected,
                                typeRanges, stateTypes, m =>
                                {
                                    return validation?.Invoke(m).PickHighestPriorityResult();
                                }, false, false);
                        }, (obj, rules, result) => BacnetDataPointDummyProperties.StateMappingsProperty.Set(obj, result), (obj, rules) => { }, GT._("States mapping"))),
                    };
                }
                else if(prop.Equals(BacnetDataPointDummyProperties.PolarityProperty))
                {
                    // Polarity shows only for BinaryInput and BinaryOutput, a narrower set than
                    // the true/false text rows, which also cover BinaryValue.
                    return new SimplePropertyGridRules<BacnetPolarity>
                    {
                        Getter = BacnetDataPointDummyProperties.PolarityProperty.Get,
                        VisibilityPredicate = CreateObjectTypePredicate(true, BacnetDataPointType.BinaryInput, BacnetDataPointType.BinaryOutput),
                        Sensitivity = CreatePropertyChangeSensitivity(BacnetDataPointDummyProperties.ObjectTypeProperty.Name),
                        View = new EditablePropertyViewWrapper<BacnetPolarity>(new EnumeratedPropertyViewWrapper<BacnetPolarity>(new SimplePropertyView<BacnetPolarity>(target, prop)))
                    };
                }
                else if (prop.Equals(BacnetDataPointDummyProperties.NotificationClassProperty))
                {
                    // The stored value is a byte class id that the grid edits as a
                    // NotificationClassWrapper tied to the device. The options come from
                    // GetNotificationClasses, with Replace applied to them.
                    return new SimplePropertyGridRules<NotificationClassWrapper>
                    {
                        Getter = x =>
                        {
                            byte notificationClass = BacnetDataPointDummyProperties.NotificationClassProperty.Get(x);
                            // The device is the editor's wrapped item; when none is found the
                            // getter returns null instead of a wrapper.
                            var reference = GetAssignedDevice(x);

                            // Clearing the selection stores class id 0 through the Setter. The row
                            // is visible for AlarmAsMultistate points and for any point whose
                            // AlarmPoint is not at its default value, and it refreshes when either
                            // of those properties changes.
                            return reference != null ? new NotificationClassWrapper(reference , notificationClass) : null;
                        },
                        Setter = (x, value) => BacnetDataPointDummyProperties.NotificationClassProperty.Set(x, value == null ? (byte)0 : value.ClassId),
                        VisibilityPredicate = x => BacnetDataPointDummyProperties.ObjectTypeProperty.Get(x) == BacnetDataPointType.AlarmAsMultistate || BacnetDataPointDummyProperties.AlarmPointProperty.HasDefaultValue(x) == false,
                        Sensitivity = CreatePropertyChangeSensitivity(BacnetDataPointDummyProperties.AlarmPointProperty.Name, BacnetDataPointDummyProperties.ObjectTypeProperty.Name),
                        OptionGenerator = x => GetNotificationClasses(x),
                        OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.Replace,
                        View = new EditablePropertyViewWrapper<NotificationClassWrapper>(new EnumeratedPropertyViewWrapper<NotificationClassWrapper>(new SimplePropertyView<NotificationClassWrapper>(target, prop)))
                    };
                }
                else if (prop.Equals(BacnetDataPointDummyProperties.MinPresValueProperty) || prop.Equals(BacnetDataPointDummyProperties.MaxPresValueProperty))
                {
                    // Min and max present values share one rule set. The getter calls Get on
                    // whichever of the two definitions was passed in and shows it as read-only
                    // text, for the analog types only.
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = obj => prop.Get(obj).ToString(),
                        WriteabilityPredicate = obj => false,
                        VisibilityPredicate = CreateObjectTypePredicate(true, BacnetDataPointType.AnalogInput, BacnetDataPointType.AnalogOutput, BacnetDataPointType.AnalogValue),
                        Sensitivity = CreatePropertyChangeSensitivity(BacnetDataPointDummyProperties.ObjectTypeProperty.Name),
                        View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop))
                    };
                }
                else if(prop.Equals(BacnetDataPointDummyProperties.TrueTextProperty) || prop.Equals(BacnetDataPointDummyProperties.FalseTextProperty))
                {
                    // The true and false texts are read-only and appear only for the three binary
                    // types; no Getter is given here.
                    return new SimplePropertyGridRules<string>
                    {
                        WriteabilityPredicate = obj => false,
                        VisibilityPredicate = CreateObjectTypePredicate(true, BacnetDataPointType.BinaryInput, BacnetDataPointType.BinaryOutput, BacnetDataPointType.BinaryValue),
                        Sensitivity = CreatePropertyChangeSensitivity(BacnetDataPointDummyProperties.ObjectTypeProperty.Name),
                        View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop))
                    };
                }
                return EmptyRules<T>();
            }

            /// <summary>
            /// Walks from the item view up to its BacnetServerEditor and returns a reference to the
            /// wrapped item. A target that is not an IBacnetServerVariablesEditorItemView, or a
            /// view with no editor above it, gives null.
            /// </summary>
            private SolutionModel.ItemReference GetAssignedDevice(object x)
            {
                return (x as IBacnetServerVariablesEditorItemView)?.GetPredecessor<BacnetServerEditor>()?.WrappedItem.GetRef();
            }

            /// <summary>
            /// Runs lazily: the device is looked up only when enumeration starts. A null reference
            /// is handed on to CreateWrappersFromDevice as it is.
            /// </summary>
            private IEnumerable<NotificationClassWrapper> GetNotificationClasses(object x)
            {
                var deviceRef = GetAssignedDevice(x);
                foreach (var classWrapper in NotificationClassWrapper.CreateWrappersFromDevice(deviceRef))
                {
                    yield return classWrapper;
                }
            }

            /// <summary>
            /// Builds a predicate over the target's object type. With isTrue true it is true only
            /// for the listed types; with isTrue false it is true for every type except them.
            /// Example: with false and AlarmAsMultistate it gives false for an AlarmAsMultistate
            /// point and true for an AnalogInput point.
            /// </summary>
            private Func<object, bool> CreateObjectTypePredicate(bool isTrue, params BacnetDataPointType[] types)
            {
                return (x =>
                {
                    // The type is read on every call, not when the predicate is built, so the
                    // result follows later changes to the object type.
                    var value = BacnetDataPointDummyProperties.ObjectTypeProperty.Get(x);
                    for (int i = 0; i < types.Length; ++i)
                    {
                        if (types[i] == value)
                        {
                            return isTrue;
                        }
                    }
                    // Also reached when types is empty, which gives !isTrue for every value.
                    return !isTrue;
                });
            }

            /// <summary>
            /// Returns a subscription factory. Given a target and a refresh action, it runs the
            /// action when any of the named properties changes and returns the IDisposable from
            /// AddPropertyChangedHandler.
            /// </summary>
            private Func<object, Action, IDisposable> CreatePropertyChangeSensitivity(params string[] propertyNames)
            {
                return (x, action) =>
                {
                    // Targets that do not implement INotifyPropertyChanged get null instead of a
                    // subscription, so their rows get no refresh from this source.
                    if (!(x is INotifyPropertyChanged notifyObj))
                    {
                        return null;
                    }
                    return notifyObj.AddPropertyChangedHandler<INotifyPropertyChanged>((_) => action(), propertyNames);
                };
            }

            /// <summary>
            /// Yields nothing when no variable is mapped or the reference resolves to no element,
            /// which leaves the object-type list empty. Otherwise the allowed types come from
            /// GetBacnetTypesForVariable.
            /// </summary>
            private IEnumerable<BacnetDataPointType> GetObjectTypes(object target)
            {
                var variableReference = BacnetDataPointDummyProperties.MappedVariableProperty.Get(target);

                if (variableReference == null)
                {
                    yield break;
                }

                var variable = variableReference.Element;
                if (variable == null)
                {
                    yield break;
                }

                foreach (var val in PropertyGridRulesBacnet.GetBacnetTypesForVariable(variable))
                {
                    yield return val;
                }
            }
        }

        private const int m_MaxInstance = 4194303;
        private const int m_MaxObjectType = 1023;

        /// <summary>
        /// Succeeds only for a VariableModel whose Type is an STLib Type. Every other case sets
        /// type to null and returns false, and each validator below answers that with Ignored.
        /// </summary>
        private static bool TryGetVariableType(object target, out Type type)
        {
            if (target is VariableModel model)
            {
                type = model.Type as Type;
                return type != null;
            }
            type = null;
            return false;
        }

        /// <summary>
        /// Attaches DataPointRulesGenerator to BacnetServerEditorVariableItemView items.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(BacnetServerEditorVariableItemView))]
        private static SimplePropertyGridPart m_DataPointRules = new DataPointRulesGenerator();

        /// <summary>
        /// Returned whenever the units row should not be added for the current selection.
        /// </summary>
        private static readonly PropertyDefinitionBase[] m_EmptyProperties = new PropertyDefinitionBase[0];

        private static readonly PropertyDefinitionBase[] m_UnitsProperty = new PropertyDefinitionBase[]
        {
            BacnetDataPointDummyProperties.BacnetUnitProperty,
        };
        
        /// <summary>
        /// Adds BacnetUnitProperty only when every target is an editor item view whose object type
        /// is not greater than AnalogValue, so a single other target removes it for the whole
        /// selection. This relies on the order of BacnetDataPointType values. With no targets the
        /// loop does not run and the units row is returned.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(BacnetServerEditorVariableItemView))]
        private static SimplePropertyGridPart m_LazyDataPointPropertyGenerator = SimplePropertyGridEntryGenerator
            .Create((targetSource, targets) =>
            {
                foreach (var target in targets)
                {
                    if (!(target is BacnetServerEditorVariableItemView view))
                    {
                        return m_EmptyProperties;
                    }

                    var type = view.ObjectType;
                    if (type > BacnetDataPointType.AnalogValue)
                    {
                        return m_EmptyProperties;
                    }
                }
                return m_UnitsProperty;
            });

        [ItemDefinition]
        [Definition(typeof(BacnetServerEditorVariableItemView))]
        private static SimplePropertyGridPart m_LazyDataPointNoteHidingPolicy = SimplePropertyGridPart.CreateHide((target,
            property) =>
        {
            // Hides the note property for data-point item views; for every other target or
            // property this policy returns false.
            if (target is BacnetServerEditorVariableItemView && property.Equals(BaseProperties.NoteProperty))
            {
                return true;
            }
            return false;
        });

        /// <summary>
        /// For AlarmAsMultistate the variable's type must carry AlarmHelpers.AlarmPointIdentifier,
        /// otherwise the result is an error. Other object types, and targets without a resolvable
        /// type, are Ignored so that other validators decide.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(VariableModel))]
        private static readonly PropertyValueValidatorBase<BacnetDataPointType> m_AlarmValidation = new ValidatorImplementation<BacnetDataPointType>(BacnetDataPointDummyProperties.ObjectTypeProperty, (target, value) =>
        {
            if (value == BacnetDataPointType.AlarmAsMultistate && TryGetVariableType(target, out Type type))
            {
                return type.FullNameIdentifier.Equals(AlarmHelpers.AlarmPointIdentifier) ? ValidationResult.OK : ValidationResult.CreateError("Invalid type");
            }
            return ValidationResult.Ignored;
        }, true);

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(VariableModel))]
        private static readonly PropertyValueValidatorBase<BacnetDataPointType> m_AnalogValidation = new ValidatorImplementation<BacnetDataPointType>(BacnetDataPointDummyProperties.ObjectTypeProperty, (target, value) =>
        {
            // The analog types accept integer and real kinds after the type is reduced with
            // TryToGetElementaryType. BOOL is tested first and rejected, so it fails even if its
            // generic kind were one of the accepted ones. Any other kind gets an error.
            switch (value)
            {
                case BacnetDataPointType.AnalogInput:
                case BacnetDataPointType.AnalogOutput:
                case BacnetDataPointType.AnalogValue:
                {
                    if (!TryGetVariableType(target, out Type type))
                    {
                        return ValidationResult.Ignored;
                    }
                    type = type.TryToGetElementaryType(false);
                    if (ElementaryType.Bool.Equals(type) == false)
                    {
                        var kind = BackendHelpers.GetTypeGenericType(type).Type;
                        if (kind == GenericType.Kind.ANY_INT || kind == GenericType.Kind.ANY_REAL)
                        {
                            return ValidationResult.OK;
                        }
                    }
                    return ValidationResult.CreateError("Invalid type");
                }
                default: return ValidationResult.Ignored;
            }
        }, true);

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(VariableModel))]
        private static readonly PropertyValueValidatorBase<BacnetDataPointType> m_BinaryValidation = new ValidatorImplementation<BacnetDataPointType>(BacnetDataPointDummyProperties.ObjectTypeProperty, (target, value) =>
        {
            // The binary types accept only BOOL, compared after reducing the type to its
            // elementary form; any other type is an error.
            switch (value)
            {
                case BacnetDataPointType.BinaryInput:
                case BacnetDataPointType.BinaryOutput:
                case BacnetDataPointType.BinaryValue:
                    {
                        if (!TryGetVariableType(target, out Type type))
                        {
                            return ValidationResult.Ignored;
                        }
                        type = type.TryToGetElementaryType(false);
                        if (ElementaryType.Bool.Equals(type) == true)
                        {
                            return ValidationResult.OK;
                        }
                        return ValidationResult.CreateError("Invalid type");
                    }
                default: return ValidationResult.Ignored;
            }
        }, true);

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(VariableModel))]
        private static readonly PropertyValueValidatorBase<BacnetDataPointType> m_MultistateValidation = new ValidatorImplementation<BacnetDataPointType>(BacnetDataPointDummyProperties.ObjectTypeProperty, (target, value) =>
        {
            // The multistate types accept enumerations, BOOL, and integer or real kinds. Unlike
            // the analog and binary checks, the type is used as it is, without
            // TryToGetElementaryType.
            switch (value)
            {
                case BacnetDataPointType.MultistateInput:
                case BacnetDataPointType.MultistateOutput:
                case BacnetDataPointType.MultistateValue:
                    {
                        if (!TryGetVariableType(target, out Type type))
                        {
                            return ValidationResult.Ignored;
                        }
                        if (type is EnumeratedType ||
                            ElementaryType.Bool.Equals(type) == true)
                        {
                            return ValidationResult.OK;
                        }
                        var kind = BackendHelpers.GetTypeGenericType(type).Type;
                        if (kind == GenericType.Kind.ANY_INT || kind == GenericType.Kind.ANY_REAL)
                        {
                            return ValidationResult.OK;
                        }
                        return ValidationResult.CreateError("Invalid type");
                    }
                default: return ValidationResult.Ignored;
            }
        }, true);

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(VariableModel))]
        private static readonly PropertyValueValidatorBase<BacnetDataPointType> m_ScheduleValidation = new ValidatorImplementation<BacnetDataPointType>(BacnetDataPointDummyProperties.ObjectTypeProperty, (target, value) =>
        {
            // Schedule needs a type that has a descriptor from StTypeDescriptorManager and whose
            // full name matches one of BacnetCoreFBExporter.m_TpgIdentifiers. The descriptor is
            // only tested for presence.
            if (value == BacnetDataPointType.Schedule && TryGetVariableType(target, out Type type))
            {
                if (StTypeDescriptorManager.Current.TryGetDescriptor(type, out IStTypeTpgDescriptor descriptor) &&
                    type?.FullNameIdentifier != null &&
                    BacnetCoreFBExporter.m_TpgIdentifiers.Any(identifier => identifier.Equals(type.FullNameIdentifier)))
                {
                    return ValidationResult.OK;
                }
                
                return ValidationResult.CreateError("Invalid type");
            }
            return ValidationResult.Ignored;
        }, true);

        /// <summary>
        /// Checks rows picked in the alarm point dialog through AlarmPointTemp. Only a wrapper
        /// holding a VariableModel whose type is a LibraryElement with the alarm point identifier
        /// passes. Anything else, including rows without a variable, gets an error rather than
        /// Ignored.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.View.Bacnet.LinkDialogTarget")]
        private static readonly PropertyValueValidatorBase<IDialogItemWrapper> m_AlarmPointValidation = new ValidatorImplementation<IDialogItemWrapper>(PropertyGridRulesBacnetProperties.AlarmPointTemp, (target, value) =>
        {
            if (value is IDialogItemWrapperWithVariableModel variableWrapper &&
                variableWrapper.Model is VariableModel model &&
                model.Type is LibraryElement type &&
                type.FullNameIdentifier.Equals(AlarmHelpers.AlarmPointIdentifier))
            {
                return ValidationResult.OK;
            }
            return ValidationResult.CreateError("Invalid type");
        }, false);

        /// <summary>
        /// Attaches BacnetPropertyGenerator to items of the "device" kind.
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        private static SimplePropertyGridPart m_BacnetRules = new BacnetPropertyGenerator();

        /// <summary>
        /// Rules for Hw.BacnetDeviceParameters: only the setter is given for the address type, and
        /// the IP address is edited through an IPAddressValue.
        /// </summary>
        public class BacnetPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(Hw.BacnetDeviceParameters.NetworkAddressTypeProperty))
                {
                    return new SimplePropertyGridRules<NetworkAddressType>
                    {
                        Setter = (x, val) =>
                        {
                            // Setting the type also stores a new BacnetNetworkAddress built from
                            // that type, so a type change made in the grid replaces the old
                            // address object.
                            Hw.BacnetDeviceParameters.NetworkAddressTypeProperty.Set(x, val);
                            Hw.BacnetDeviceParameters.NetworkAddressProperty.Set(x, new BacnetNetworkAddress(val));
                        },
                    };
                }
                else if (prop.Equals(BacnetNetworkAddress.IPAddressProperty))
                {
                    // The getter puts the stored address into EditProperty. The setter writes back
                    // the string form of ValueProperty, or null when ValueProperty is null.
                    return new SimplePropertyGridRules<IPAddressValue>
                    {
                        Setter = (x, value) =>
                        {
                            ((PropertyDefinitionBase)prop).Set(x, value.ValueProperty?.ToString());
                        },
                        Getter = (x) =>
                        {
                            return new IPAddressValue { EditProperty = BacnetNetworkAddress.IPAddressProperty.Get(x) };
                        },
                        View = new EditablePropertyViewWrapper<IPAddressValue>(new SimplePropertyView<IPAddressValue>(target, prop))
                    };
                }
                return EmptyRules<T>();
            }
        }

        /// <summary>
        /// Attaches BacnetServerPropertyGenerator to "hw.server.device" items.
        /// </summary>
        [ItemDefinition]
        [Definition("hw.server.device")]
        private static SimplePropertyGridPart m_BacnetServerRules = new BacnetServerPropertyGenerator();
        /// <summary>
        /// Same two rules as BacnetPropertyGenerator, but against
        /// BacnetServerModel.BacnetDeviceParameters, with an explicit option list and enumerated
        /// view for the address type.
        /// </summary>
        public class BacnetServerPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(BacnetServerModel.BacnetDeviceParameters.NetworkAddressTypeProperty))
                {
                    // The options are every value of NetworkAddressType, in enum order.
                    return new SimplePropertyGridRules<NetworkAddressType>
                    {
                        OptionGenerator = x => Enum.GetValues(typeof(NetworkAddressType)).OfType<NetworkAddressType>(),
                        Setter = (x, val) =>
                        {
                            // As in the hardware device rules, setting the type replaces the
                            // network address with a new one built for that type.
                            BacnetServerModel.BacnetDeviceParameters.NetworkAddressTypeProperty.Set(x, val);
                            BacnetServerModel.BacnetDeviceParameters.NetworkAddressProperty.Set(x, new BacnetNetworkAddress(val));
                        },
                        View = new EditablePropertyViewWrapper<NetworkAddressType>(new EnumeratedPropertyViewWrapper<NetworkAddressType>(new SimplePropertyView<NetworkAddressType>(null, null)))
                    };
                }
                else if (prop.Equals(BacnetNetworkAddress.IPAddressProperty))
                {
                    // IP address editing works as in BacnetPropertyGenerator: the stored string
                    // goes into EditProperty and the string form of ValueProperty is written back.
                    return new SimplePropertyGridRules<IPAddressValue>
                    {
                        Setter = (x, value) =>
                        {
                            ((PropertyDefinitionBase)prop).Set(x, value.ValueProperty?.ToString());
                        },
                        Getter = (x) =>
                        {
                            return new IPAddressValue { EditProperty = BacnetNetworkAddress.IPAddressProperty.Get(x) };
                        },
                        View = new EditablePropertyViewWrapper<IPAddressValue>(new SimplePropertyView<IPAddressValue>(target, prop))
                    };
                }
                return EmptyRules<T>();
            }
        }
    }
}
