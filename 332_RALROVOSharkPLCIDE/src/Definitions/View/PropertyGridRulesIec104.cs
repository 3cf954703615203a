/*
 * Builds the property grid rules for IEC 60870-5-104 server data points ("hw.server.datapoint"),
 * choosing for each parameter property its view chain, getter, setter, options, validation and
 * visibility. Most rules hang on the data point's Type property: their Sensitivity handler
 * subscribes to Type's change notification so the grid can re-evaluate visibility and options when
 * the user changes Type. The four variable-reference properties open a selection dialog, which is
 * only built when the selected data points resolve to exactly one controller, and which hides any
 * variable that fails the default validators for one of the selected types. Threshold is edited as
 * text, then parsed and truncated per type through Iec104Helpers. Properties not matched by any
 * branch get empty rules.
 */
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using static RALROVO.ApplicationModel.Infrastructure.GlobalContext;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesIec104
    {
        /// <summary>
        /// The attributes bind this one generator instance, created by the static initializer, to
        /// the "hw.server.datapoint" definition id.
        /// </summary>
        [ItemDefinition]
        [Definition("hw.server.datapoint")]
        private static SimplePropertyGridPart m_DatapointRules = new Iec104DatapointPropertyGridRuelsGenerator();

        /// <summary>
        /// The generator is queried per property; GenerateRulesFor compares the property against
        /// the known parameter definitions in turn and returns the rules of the first match.
        /// </summary>
        public class Iec104DatapointPropertyGridRuelsGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// T is the property's value type, and each branch returns rules typed to that
            /// property's own value type; anything unmatched falls through to EmptyRules&lt;T&gt;.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // Unlike the other three variable fields, this rule sets no visibility predicate
                // or sensitivity, so its display does not depend on Type.
                if (prop.Equals(Iec608705104DataPointParameters.MappedVariableProperty))
                {
                    // The cast goes through object because T cannot be converted directly to
                    // VariableModelReference; it would throw an InvalidCastException if the
                    // matched property held another value type.
                    var vmProp = (PropertyDefinitionBase<VariableModelReference>)(object)prop;

                    // View chain from the inside out: the plain view binds target and property,
                    // the dialog wrapper replaces direct editing (isWrappedItemEditable is false),
                    // then editable and reset wrappers are layered on; cancelling leaves the
                    // current value untouched.
                    return new SimplePropertyGridRules<VariableModelReference>
                    {
                        View = new ResetPropertyViewWrapper<VariableModelReference>(
                                new EditablePropertyViewWrapper<VariableModelReference>(
                                    new OpenDialogPropertyViewWrapper<VariableModelReference, IEnumerable<Tuple<VariableModelReference, LibraryElementReference>>>(
                                        new SimplePropertyView<VariableModelReference>(target, prop),
                                        isWrappedItemEditable: false,
                                        dialogFactory: (t, rules) => CreateVariableDialog(t,vmProp),
                                        onResult: (t, rules, result) =>
                                        {
                                            // A null or empty dialog result clears the reference
                                            // to null; otherwise only the first selected tuple's
                                            // variable is kept, matching the dialog's
                                            // single-selection mode.
                                            var first = result == null || !result.Any() ? null : result.First().Item1;
                                            vmProp.Set(t, first);
                                        },
                                        onCancel: (a, b) => { },
                                        title: GT._("Select Variable"))))
                    };
                }
                else if (prop.Equals(Iec608705104DataPointParameters.GroupProperty))
                {
                    // Group: the getter normalises the stored reason for the current type, the
                    // option list is replaced by the groups valid for that type, and the field is
                    // visible only for G20 or G37 types.
                    return new SimplePropertyGridRules<Iec104ASDUReason>
                    {
                        Getter = ResolveGroupType,
                        View = new EditablePropertyViewWrapper<Iec104ASDUReason>(
                                 new EnumeratedPropertyViewWrapper<Iec104ASDUReason>(
                                    new SimplePropertyView<Iec104ASDUReason>(target, prop))),
                        OptionGenerator = GetGroups,
                        OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.Replace,
                        VisibilityPredicate = HasG20OrG37Type,
                        SensitivityRefreshAction = SensitivityRefreshAction.DefaultRefresh,
                        Sensitivity = (x, action) => (x as INotifyPropertyChanged)
                           ?.AddPropertyChangedHandler(_ => action(), Iec608705104DataPointParameters.TypeProperty.Name)
                    };
                }
                else if (prop.Equals(Iec608705104DataPointParameters.SpontaneousProperty))
                {
                    // Spontaneous keeps the default view and only adds visibility by Type; the ?.
                    // means a target without INotifyPropertyChanged gets no subscription, so its
                    // visibility is not refreshed on Type changes.
                    return new SimplePropertyGridRules<bool>
                    {
                        VisibilityPredicate = HasSpontaneousType,
                        Sensitivity = (x, action) => (x as INotifyPropertyChanged)?.AddPropertyChangedHandler(_ => action(), Iec608705104DataPointParameters.TypeProperty.Name)
                    };
                }
                else if (prop.Equals(Iec608705104DataPointParameters.TimestampVariableProperty))
                {
                    // Same cast through object as for the mapped variable, valid only because this
                    // branch matched the timestamp property.
                    var vmProp = (PropertyDefinitionBase<VariableModelReference>)(object)prop;

                    // Same dialog-based editor as the mapped variable, but the field is shown only
                    // for time-tagged types and re-evaluated when Type changes.
                    return new SimplePropertyGridRules<VariableModelReference>
                    {
                        View = new ResetPropertyViewWrapper<VariableModelReference>(
                                new EditablePropertyViewWrapper<VariableModelReference>(
                                    new OpenDialogPropertyViewWrapper<VariableModelReference, IEnumerable<Tuple<VariableModelReference, LibraryElementReference>>>(
                                        new SimplePropertyView<VariableModelReference>(target, prop),
                                        isWrappedItemEditable: false,
                                        dialogFactory: (t, rules) => CreateVariableDialog(t, vmProp),
                                        onResult: (t, rules, result) =>
                                        {
                                            // Null or empty selection clears the timestamp
                                            // reference; otherwise the first selected variable is
                                            // stored.
                                            var first = result == null || !result.Any() ? null : result.First().Item1;
                                            vmProp.Set(t, first);
                                        },
                                        onCancel: (a, b) => { },
                                        title: GT._("Select Variable")))),
                        VisibilityPredicate = HasTimeType,
                        Sensitivity = (x, action) => (x as INotifyPropertyChanged)?.AddPropertyChangedHandler(_ => action(), Iec608705104DataPointParameters.TypeProperty.Name)
                    };
                }
                else if (prop.Equals(Iec608705104DataPointParameters.CommErrorVariableProperty))
                {
                    // Same cast through object, valid only because this branch matched the
                    // communication-error property.
                    var vmProp = (PropertyDefinitionBase<VariableModelReference>)(object)prop;

                    // Dialog-based editor for the communication-error variable, visible only when
                    // the type supports it.
                    return new SimplePropertyGridRules<VariableModelReference>
                    {
                        View = new ResetPropertyViewWrapper<VariableModelReference>(
                                new EditablePropertyViewWrapper<VariableModelReference>(
                                    new OpenDialogPropertyViewWrapper<VariableModelReference, IEnumerable<Tuple<VariableModelReference, LibraryElementReference>>>(
                                        new SimplePropertyView<VariableModelReference>(target, prop),
                                        isWrappedItemEditable: false,
                                        dialogFactory: (t, rules) => CreateVariableDialog(t,vmProp),
                                        onResult: (t, rules, result) =>
                                        {
                                            // Null or empty selection clears the
                                            // communication-error reference; otherwise the first
                                            // selected variable is stored.
                                            var first = result == null || !result.Any() ? null : result.First().Item1;
                                            vmProp.Set(t, first);
                                        },
                                        onCancel: (a, b) => { },
                                        title: GT._("Select Variable")))),
                        VisibilityPredicate = HasCommErrorType,
                        Sensitivity = (x, action) => (x as INotifyPropertyChanged)?.AddPropertyChangedHandler(_ => action(), Iec608705104DataPointParameters.TypeProperty.Name)
                    };
                }
                else if (prop.Equals(Iec608705104DataPointParameters.FlagsVariableProperty))
                {
                    // Same cast through object, valid only because this branch matched the flags
                    // property.
                    var vmProp = (PropertyDefinitionBase<VariableModelReference>)(object)prop;

                    // Dialog-based editor for the flags variable, visible only when the type
                    // supports it.
                    return new SimplePropertyGridRules<VariableModelReference>
                    {
                        View = new ResetPropertyViewWrapper<VariableModelReference>(
                                new EditablePropertyViewWrapper<VariableModelReference>(
                                    new OpenDialogPropertyViewWrapper<VariableModelReference, IEnumerable<Tuple<VariableModelReference, LibraryElementReference>>>(
                                        new SimplePropertyView<VariableModelReference>(target, prop),
                                        isWrappedItemEditable: false,
                                        dialogFactory: (t, rules) => CreateVariableDialog(t,vmProp),
                                        onResult: (t, rules, result) =>
                                        {
                                            // Null or empty selection clears the flags reference;
                                            // otherwise the first selected variable is stored.
                                            var first = result == null || !result.Any() ? null : result.First().Item1;
                                            vmProp.Set(t, first);
                                        },
                                        onCancel: (a, b) => { },
                                        title: GT._("Select Variable")))),
                        VisibilityPredicate = HasFlagsVarialeType,
                        Sensitivity = (x, action) => (x as INotifyPropertyChanged)?.AddPropertyChangedHandler(_ => action(), Iec608705104DataPointParameters.TypeProperty.Name)
                    };
                }
                else if (prop.Equals(Iec608705104DataPointParameters.ThresholdProperty))
                {
                    // To be able to edit the value we'll user a string representation and truncate the resulting field only
                    // after the value has been changed.
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = GetThresholdString,
                        Setter = (x, value) =>
                        {
                            // Only a successful parse writes the float; invalid or half-typed text
                            // leaves the stored threshold unchanged, and a truncated value is
                            // stored in its truncated form.
                            if(TryParseThreshold(x, value, out var result, out var truncated))
                                Iec608705104DataPointParameters.ThresholdProperty.Set(x, result);
                        },
                        Validation = (x, value) =>
                        {
                            // A warning appears whenever the stored text would differ from what
                            // was typed, not only when the number changes: "1,5" parses as 1.5 but
                            // formats back as "1.5", so it warns even if the type's range keeps
                            // 1.5.
                            if (TryParseThreshold(x, value, out var result, out var truncated))
                                return (truncated) ? new WarningException(GT._("Value will be truncated")) : null;

                            // Empty, unparsable or separator-ending text is an error; the setter
                            // ignores the same input, so nothing invalid is stored.
                            return new ValidationException(GT._("Invalid value"));
                        },
                        VisibilityPredicate = HasThresholdType,
                        Sensitivity = (x, action) => (x as INotifyPropertyChanged)?.AddPropertyChangedHandler(_ => action(), Iec608705104DataPointParameters.TypeProperty.Name),
                        View = new ValidatedPropertyViewWrapper<string>(
                                new EditablePropertyViewWrapper<string>(
                                    new SimplePropertyView<string>(target, prop)))
                    };
                }
                else if (prop.Equals(Iec608705104DataPointParameters.DefaultIntervalProperty))
                {
                    // Default interval: the getter shows Aperiodic as Default, options come from a
                    // fixed list independent of the target, and the field is visible only for
                    // interval types.
                    return new SimplePropertyGridRules<Iec104IntervalType>
                    {
                        Getter = ResolveIntervalType, // To avoid initializing the default value in the data point creation
                        View = new EditablePropertyViewWrapper<Iec104IntervalType>(
                                 new EnumeratedPropertyViewWrapper<Iec104IntervalType>(
                                    new SimplePropertyView<Iec104IntervalType>(target, prop))),
                        OptionGenerator = GetDefaultIntervalGroups,
                        OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.Replace,
                        VisibilityPredicate = IsIntervalType,
                        SensitivityRefreshAction = SensitivityRefreshAction.DefaultRefresh,
                        Sensitivity = (x, action) => (x as INotifyPropertyChanged)
                           ?.AddPropertyChangedHandler(_ => action(), Iec608705104DataPointParameters.TypeProperty.Name)
                    };
                }

                // Properties without special handling get empty rules, leaving their default
                // presentation unchanged.
                return SimplePropertyGridRulesGenerator.EmptyRules<T>();
            }

            // This must be hold in a different method due to an issue with the .Net compiler avoiding
            // the capture of a member variable of type generic.
            // It may be related to https://github.com/dotnet/roslyn/issues/51380#issuecomment-773333776
            private static IDialogLogic<IEnumerable<Tuple<VariableModelReference, LibraryElementReference>>> CreateVariableDialogB(object x, PropertyDefinitionBase<VariableModelReference> vmProp)
            {
                var targets = ((object[])SimplePropertyGrid.UnwrapTarget(x)).OfType<Iec608705104DataPointParameters>().ToList();

                var dataPoints =
                        GlobalContext.LookupManager.GlobalLookup["solution_items"]
                        .WhereIsItem("hw.server.datapoint")
                        .OfType<Item>()
                        .Where(dp => targets.Contains(DataPointProperties.DataPointParameters.Get(dp)))
                        .Select(dp => dp.Parents().WhereIsItem("controller").FirstOrDefault())
                        .OfType<Item>()
                        .Distinct()
                        .ToList();

                var firstValue = targets.Select(dpParams => vmProp.Get(dpParams)).FirstOrDefault(value => value != null);

                if (dataPoints.Count == 1)
                {
                    var dataPoint = dataPoints.First();
                    if (dataPoint != null)
                    {
                        var validators = ValidationManager.Current.GetPropertyValidatorsForType(vmProp, typeof(VariableModel), null, new[] { "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup" }).ToArray();

                        bool validationVarialeTypeFunc(IDialogItemWrapper wrapper)
                        {
                            if (wrapper is IDialogItemWrapperWithVariableModel embWrapper)
                                return true;

                            return false;
                        }


                        return AddDataPointDialog.Create(dataPoint, firstValue,
                            selectionMode: System.Windows.Controls.DataGridSelectionMode.Single,
                            validationFilter: validationVarialeTypeFunc,
                            visibilityFilter: validationVarialeTypeFunc,
                            DefferedExtensions.GetRefSafe(dataPoint));
                    }
                }

                return null;
            }

            /// <summary>
            /// Create the dialogue for the variable selection
            /// </summary>
            private static IDialogLogic<IEnumerable<Tuple<VariableModelReference, LibraryElementReference>>> CreateVariableDialog(object x, PropertyDefinitionBase<VariableModelReference> vmProp)
            {
                // The unwrapped grid target is cast to an object array (the current selection);
                // entries that are not data point parameters are dropped.
                var targets = ((object[])SimplePropertyGrid.UnwrapTarget(x)).OfType<Iec608705104DataPointParameters>().ToList();
                // Distinct Type values across the selection; a candidate variable must pass
                // validation for every one of them.
                var types = targets.Select(t => Iec608705104DataPointParameters.TypeProperty.Get(t)).Distinct().ToList();
                // Finds each solution data point whose parameters object is among the targets and
                // maps it to the first controller item among its parents; Distinct collapses
                // points sharing a controller, so the count is the number of controllers involved.
                var dataPoints =
                        GlobalContext.LookupManager.GlobalLookup["solution_items"]
                        .WhereIsItem("hw.server.datapoint")
                        .OfType<Item>()
                        .Where(dp => targets.Contains(DataPointProperties.DataPointParameters.Get(dp)))
                        .Select(dp => dp.Parents().WhereIsItem("controller").FirstOrDefault())
                        .OfType<Item>()
                        .Distinct()
                        .ToList();

                // The dialog opens preselected on the first non-null current value in the
                // selection, even when several points hold different values.
                var firstValue = targets.Select(dpParams => vmProp.Get(dpParams)).FirstOrDefault(value => value != null);

                // Only a selection owned by exactly one controller gets a dialog; zero controllers
                // or points under several controllers return null.
                if (dataPoints.Count == 1)
                {
                    var dataPoint = dataPoints.First();
                    if (dataPoint != null)
                    {
                        // Validators registered for this property against VariableModel in the
                        // default validator group, evaluated once per dialog creation.
                        var validators = ValidationManager.Current.GetPropertyValidatorsForType(vmProp, typeof(VariableModel), null, new[] { "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup" }).ToArray();
                        // The same function serves as both visibility and validation filter, so a
                        // variable failing it is neither shown nor selectable.
                        bool validationVarialeTypeFunc(IDialogItemWrapper wrapper)
                        {
                            if (wrapper is IDialogItemWrapperWithVariableModel embWrapper)
                            {
                                var model = embWrapper.Model;
                                // A wrapper that carries no model is rejected.
                                if (model == null)
                                {
                                    return false;
                                }
                                // Avoid to let that the user selects a variable that would break the validation                          
                                foreach (var type in types)
                                    foreach (var validator in validators)
                                    {
                                        // Every validator is run against every distinct type: with
                                        // two types and three validators up to six checks, and the
                                        // first result at Error level or above rejects the
                                        // variable.
                                        var validationRes = validator.Validate(model, type);
                                        if (validationRes.Level >= ValidationResult.Levels.Error)
                                            return false;
                                    }

                                // The variable passed all validators for all selected types.
                                return true;
                            }

                            // Any wrapper that is not a variable-model wrapper is rejected.
                            return false;
                        }


                        // The controller item found above (held in dataPoint) scopes the dialog;
                        // single selection matches onResult keeping only the first tuple.
                        return AddDataPointDialog.Create(dataPoint, firstValue,
                            selectionMode: System.Windows.Controls.DataGridSelectionMode.Single,
                            validationFilter: validationVarialeTypeFunc,
                            visibilityFilter: validationVarialeTypeFunc,
                            DefferedExtensions.GetRefSafe(dataPoint));
                    }
                }

                // Reached when the selection has no single owning controller.
                return null;
            }

            /// <summary>
            /// Combines the stored group with the current Type through the helper, so the grid
            /// shows a group that fits the type rather than the raw stored value.
            /// </summary>
            private static Iec104ASDUReason ResolveGroupType(object target)
            {
                var type = Iec608705104DataPointParameters.TypeProperty.Get(target);
                var value = Iec608705104DataPointParameters.GroupProperty.Get(target);
                return Iec104Helpers.ResolveGroupType(type, value);
            }

            /// <summary>
            /// Supplies the option list for the group field; with the Replace operation an empty
            /// result empties the list.
            /// </summary>
            private static IEnumerable<Iec104ASDUReason> GetGroups(object target)
            {
                var type = Iec608705104DataPointParameters.TypeProperty.Get(target);
                // G20 is tested first, so a type matching both checks would get the G20 groups.
                if (Iec104Helpers.IsG20Type(type))
                    return Iec104Helpers.GetG20Groups();
                if (Iec104Helpers.IsG37Type(type))
                    return Iec104Helpers.GetG37Groups();

                // Any type outside G20 and G37 has no groups; the field is hidden for these types
                // anyway.
                return Array.Empty<Iec104ASDUReason>();
            }

            /// <summary>
            /// The target is ignored; every data point gets the same interval options.
            /// </summary>
            private static IEnumerable<Iec104IntervalType> GetDefaultIntervalGroups(object target)
            {
                return Iec104Helpers.GetDefaultIntervalGroups();
            }

            /// <summary>
            /// Visible exactly for the types for which GetGroups returns a helper-supplied list.
            /// </summary>
            private static bool HasG20OrG37Type(object target)
            {
                var type = Iec608705104DataPointParameters.TypeProperty.Get(target);
                return Iec104Helpers.IsG20Type(type) || Iec104Helpers.IsG37Type(type);
            }

            /// <summary>
            /// Threshold is shown only for types the helper marks as threshold types.
            /// </summary>
            private static bool HasThresholdType(object target)
            {
                return Iec104Helpers.IsThresholdType(Iec608705104DataPointParameters.TypeProperty.Get(target));
            }

            /// <summary>
            /// Default interval is shown only for types the helper marks as interval types.
            /// </summary>
            private static bool IsIntervalType(object target)
            {
                return Iec104Helpers.IsIntervalType(Iec608705104DataPointParameters.TypeProperty.Get(target));
            }

            /// <summary>
            /// Accepts both ',' and '.' as decimal separators and always parses with the invariant
            /// culture. Empty input and text ending in '.' or ',' are rejected, so a half-typed value like
            /// "1." or "1," is not stored and reformatted to "1" while the user is still typing.
            /// </summary>
            private static bool TryParseThreshold(object target, string value, out float result, out bool isTruncated)
            {
                // Do not try to parse if the value ends with '.' or ','
                if (!string.IsNullOrEmpty(value) && value[value.Length - 1] != '.' && value[value.Length - 1] != ',' &&
                    float.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var tmp))
                {
                    // Truncation depends on the current Type, so the same text can pass unchanged
                    // for one type and be truncated for another.
                    result = Iec104Helpers.TruncateThreshold(Iec608705104DataPointParameters.TypeProperty.Get(target), tmp);
                    // True if the number changed or if its invariant formatting differs from the
                    // typed text, as with "2.0" becoming "2".
                    isTruncated = result != tmp || value != result.ToString(CultureInfo.InvariantCulture);
                    return true;
                }

                // Out values must be assigned; callers only use them when the method returns true.
                result = 0;
                isTruncated = false;
                return false;
            }

            /// <summary>
            /// Stored Aperiodic is displayed as Default and every other value passes through; the
            /// getter never writes back.
            /// </summary>
            private static Iec104IntervalType ResolveIntervalType(object target)
            {
                var current = Iec608705104DataPointParameters.DefaultIntervalProperty.Get(target);

                if (current == Iec104IntervalType.Aperiodic)
                    return Iec104IntervalType.Default;

                return current;
            }

            /// <summary>
            /// Get the threshold withing the allowed values for the current type.
            /// </summary>
            private static string GetThresholdString(object target)
            {
                // The raw stored float, which may lie outside the current type's range, for
                // example after a Type change.
                var threshold = Iec608705104DataPointParameters.ThresholdProperty.Get(target);

                // Truncated only for display; the stored value is rewritten only when the user
                // edits the field through the setter.
                threshold = Iec104Helpers.TruncateThreshold(Iec608705104DataPointParameters.TypeProperty.Get(target), threshold);

                // Invariant formatting always uses '.', so the displayed text parses back through
                // TryParseThreshold.
                return threshold.ToString(CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Spontaneous is shown only for types the helper marks as supporting spontaneous
            /// transmission.
            /// </summary>
            private static bool HasSpontaneousType(object target)
            {
                return Iec104Helpers.IsSpontaneousType(Iec608705104DataPointParameters.TypeProperty.Get(target));
            }

            /// <summary>
            /// Timestamp variable is shown only for types the helper marks as time-tagged.
            /// </summary>
            private static bool HasTimeType(object target)
            {
                return Iec104Helpers.IsTimeType(Iec608705104DataPointParameters.TypeProperty.Get(target));
            }

            /// <summary>
            /// Communication-error variable is shown only for types the helper accepts.
            /// </summary>
            private bool HasCommErrorType(object target)
            {
                return Iec104Helpers.IsCommErrorType(Iec608705104DataPointParameters.TypeProperty.Get(target));
            }
            /// <summary>
            /// Flags variable is shown only for types the helper accepts.
            /// </summary>
            private bool HasFlagsVarialeType(object target)
            {
                return Iec104Helpers.IsFlagsVariableType(Iec608705104DataPointParameters.TypeProperty.Get(target));
            }
        }
    }
}
