/*
 * Dialog for editing a StateMappings collection of StateMapping rows, built on a generic base
 * dialog. It adds Add and Remove commands to the base commands, turns validator errors into
 * localized messages that clear the dialog result, and converts between StateMappings and row
 * views. Rows get their OrderIndex from their position when loaded, and new rows go after the
 * highest OrderIndex. Create uses StateMappings.Default when no mappings are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using STLib = RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class StateMappingsDialog : StateMappingsDialogBase<StateMappings, StateMapping, StateMappingView>
    {
        public StateMappingsDialog(STLib.Type[] types, StateMappings stateMappings, Func<StateMappings, ValidationResult> extraValidationMethod)
            : base(types, stateMappings, extraValidationMethod) { }


        public static StateMappingsDialog Create(STLib.Type[] types, StateMappings stateMappings, Func<StateMappings, ValidationResult> extraValidationMethod)
        {
            return new StateMappingsDialog(types, stateMappings ?? StateMappings.Default, extraValidationMethod);
        }

        protected override void InitializeCommands()
        {
            // The base commands are registered first, and these two are appended after them.
            base.InitializeCommands();

            CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<object>(StateMappingsDialogCommands.Add, x =>
                {
                    // If NextValue is outside the valid ranges, the new row falls back to 0. The
                    // row's text is the value's string, so a next value of 4 gives the row "4"
                    // with value 4.
                    decimal value = NextValue;
                    if (!CheckValueIsWithinRanges(value))
                        value = 0;

                    var stateListItem = new StateMapping(value.ToString(), value, true);
                    // Example: if the highest OrderIndex is 7, the new row gets 8. An empty list
                    // gives 0. Indices are not renumbered, so gaps left by removals remain.
                    var lastItem = Mappings.OrderBy(m => m.OrderIndex).LastOrDefault();
                    int newItemOrderIndex = lastItem == null ? 0 : lastItem.OrderIndex + 1;
                    // Every other row is deselected so that only the new row ends up selected.
                    Mappings.Where(i => i.IsSelected).ToList().ForEach(i => i.IsSelected = false);

                    var stateMappingView = new StateMappingView(stateListItem, newItemOrderIndex);
                    Mappings.Add(stateMappingView);
                    SelectedItem = stateMappingView;
                    ScrollIntoView = stateMappingView;
                    stateMappingView.IsSelected = true;
                }, x => true),

                new RoutedCommandModel<object>(StateMappingsDialogCommands.Remove, x =>
                {
                    var removedItems = Mappings.Where(i => i.IsSelected).ToArray();
                    // The can-execute predicate enables this command only while some row is
                    // selected, so First has an element to return.
                    int firstRemovedItemIndex = removedItems.OrderBy(i => i.OrderIndex).First().OrderIndex;

                    Mappings.RemoveRange(removedItems);

                    // Select the first remaining item at or after the position of the removed items, otherwise the last remaining item
                    var stateListItemView = Mappings
                        .Where(i => i.OrderIndex >= firstRemovedItemIndex)
                        .OrderBy(i => i.OrderIndex)
                        .FirstOrDefault();

                    // Example: with orders 0 to 4, removing 2 and 3 selects 4. Removing 3 and 4
                    // finds nothing at or after 3, so it selects 2. Removing every row leaves the
                    // selection null.
                    stateListItemView ??= Mappings.OrderBy(i => i.OrderIndex).LastOrDefault();

                    SelectedItem = stateListItemView;
                    ScrollIntoView = stateListItemView;
                }, commandTarget => Mappings.Any(i => i.IsSelected)),
            });
        }

        protected override void ValidateStateMappings(StateMappings stateMappings)
        {
            // A null result means the mappings are valid, and nothing is changed here.
            StateMappingsErrorInfo errorInfo = StateMappingsValidator.Current.Validate(stateMappings, VariableTypes);

            if (errorInfo != null)
            {
                switch (errorInfo.Kind)
                {
                    // Every error branch also sets HasResult to false and Result to null, so an
                    // invalid set of mappings yields no dialog result.
                    case StateMappingsErrorKind.DuplicateValue:
                        ErrorMessage = SH.Format(
                            GT._("{0} mappings have the same value: {1}"),
                            errorInfo.DuplicityCount!.Value,
                            errorInfo.Value);
                        HasResult = false;
                        Result = null;
                        break;

                    case StateMappingsErrorKind.OutOfRangeValue:
                        ErrorMessage = SH.Format(
                            GT._("Value {0} is out of range. Valid values of type '{1}' are from {2} to {3}."),
                            errorInfo.Value,
                            errorInfo.Type!.NameIdentifier.Value,
                            errorInfo.MinValue,
                            errorInfo.MaxValue);
                        HasResult = false;
                        Result = null;
                        break;

                    case StateMappingsErrorKind.Other:
                        // For this kind, the first entry of DuplicitiesTexts is used as the whole
                        // message.
                        ErrorMessage = errorInfo.DuplicitiesTexts.First();
                        HasResult = false;
                        Result = null;
                        break;

                    case StateMappingsErrorKind.DecimalValue:
                        ErrorMessage = SH.Format(
                            GT._("Only non-decimal values are allowed for non-decimal variables ({0})."),
                            errorInfo.DuplicitiesTexts.First());
                        HasResult = false;
                        Result = null;
                        break;

                    default:
                        // An error kind without a branch above throws instead of being ignored.
                        throw new Exception($"Unknown error type: {errorInfo.Kind}");
                }
            }
        }

        /// <summary>
        /// A null sequence is replaced by StateMappings.Default.
        /// </summary>
        protected override StateMappings GetStateMappings(IEnumerable<StateMapping> mappings) => new(mappings ?? StateMappings.Default);

        /// <summary>
        /// Each mapping's position in the sequence becomes its row's OrderIndex, starting at 0.
        /// </summary>
        protected override IEnumerable<StateMappingView> GetStateMappingViews(StateMappings stateMappings) =>
            (stateMappings ?? StateMappings.Default).Select((mapping, index) => new StateMappingView(mapping, index));
    }
}
