/*
 * Edits an ordered list of text-to-value mappings in a dialog. The base class receives the
 * variable types, the starting mappings and an extra validation callback, and the overrides here
 * supply its row views, rebuild mappings from them and validate them. Add and Remove commands are
 * appended to the base command list. Each validation failure becomes a localized error message and
 * clears the result.
 */
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System;
using System.Collections.Generic;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
	public class HmiStatesMappingDialog : HmiStatesMappingDialogBase<HmiStateMappings, HmiStateMapping, HmiStatesMappingView>
	{        
		public HmiStatesMappingDialog(Type[] types, HmiStateMappings stateMappings, Func<HmiStateMappings, Tuple<bool, string>> extraValidationMethod)
			: base(types, stateMappings, extraValidationMethod)
		{
        }

        /// <summary>
        /// Creates new HmiStateMappingsDialog.
        /// </summary>
        public static HmiStatesMappingDialog Create(Type[] types, HmiStateMappings stateMappings, Func<HmiStateMappings, Tuple<bool, string>> extraValidationMethod)
		{
			// A null mappings argument is replaced with the default set, so the dialog never
			// starts without a collection.
			return new HmiStatesMappingDialog(types, stateMappings ?? HmiStateMappings.Default, extraValidationMethod);
		}

		protected override void InitializeCommands()
		{
			// The base commands are added first, and the two commands below are appended after
			// them.
			base.InitializeCommands();
			CommandList.AddRange(new[] {
				new RoutedCommandModel<object>(StatesMappingDialogCommands.Add,
					x =>
					{
						var newValue = NextValue;

						// A candidate value outside the range allowed for the variable types falls
						// back to 0.
						if (!CheckValueIsWithinRanges(newValue))
						{
							newValue = 0;
						}

						// The new row's text starts as the value's string form, so a value of 5
						// gets the text "5".
						var newMap = new HmiStateMapping(newValue.ToString(), newValue);
						var lastOrDefault = StateMappings.OrderBy(m => m.OrderIndex).LastOrDefault();
						// The new row goes one past the highest existing order index, or 0 in an
						// empty list. Indices 0, 1 and 4 give 5.
						var newOrderIndex = lastOrDefault != null ? lastOrDefault.OrderIndex + 1 : 0;
						// Other rows are deselected so the added row becomes the only selection.
						StateMappings.Where(i => i.IsSelected).ToList().ForEach(i => i.IsSelected = false);
						var newItem = new HmiStatesMappingView(newMap, newOrderIndex);
						StateMappings.Add(newItem);
						SelectedItem = newItem;
						ScrollIntoView = newItem;
						newItem.IsSelected = true;
					},
					x => true),
				new RoutedCommandModel<object>(StatesMappingDialogCommands.Remove,
					x =>
					{
						var selected = StateMappings.Where(i => i.IsSelected).ToArray();
						// First() would throw on an empty selection. The can-execute predicate
						// below enables the command only while some row is selected.
						var firstRemovedItemIndex = selected.OrderBy(i => i.OrderIndex).First().OrderIndex;
						StateMappings.RemoveRange(selected);

						// Selection moves to the first remaining row at or after the first removed
						// position. Removing indices 2 and 3 from 0 to 5 selects index 4.
						// Remaining indices are not renumbered. If nothing follows, the last row
						// is selected, or null when the list is now empty.
						var next = StateMappings.Where(i => i.OrderIndex >= firstRemovedItemIndex).OrderBy(i => i.OrderIndex).FirstOrDefault();
						if (next == null)
							next = StateMappings.OrderBy(i => i.OrderIndex).LastOrDefault();

						SelectedItem = next;
						ScrollIntoView = next;
					},
					x => StateMappings.Any(i => i.IsSelected)),
			});
		}

		protected override void ValidateStateMappings(HmiStateMappings stateMappings)
		{
			// A null result means the mappings are valid, and the error message and result are
			// left as they are.
			StatesMappingErrorInfo stateValidation = StatesMappingValidator.Current.Validate(stateMappings, VariableTypes);
			if (stateValidation != null)
			{
				switch (stateValidation.Kind)
				{
					case StatesMappingErrorKind.DuplicateValue:
						// One or more state mappings have duplicate value.
						ErrorMessage = GT._("{0} mappings have the same value: {1}").Format(stateValidation.DuplicityCount.Value, stateValidation.Value);
						HasResult = false;
						Result = null;
						return;
					case StatesMappingErrorKind.OutOfRangeValue:
						// One or more state mapping has value outside allowed range.
						ErrorMessage = GT._("Value {0} is out of range. Valid values of type '{1}' are from {2} to {3}.").Format(stateValidation.Value, stateValidation.Type.NameIdentifier.Value, stateValidation.MinValue, stateValidation.MaxValue);
						HasResult = false;
						Result = null;
						return;
					case StatesMappingErrorKind.Other:
						// State mappings contain duplicit texts.
						ErrorMessage = stateValidation.DuplicitiesTexts.First();
						HasResult = false;
						Result = null;
						return;
					case StatesMappingErrorKind.DecimalValue:
						// Only non-decimal values are allowed for non-decimal variables (int word).
						ErrorMessage = GT._("Only non-decimal values are allowed for non-decimal variables ({0}).").Format(stateValidation.DuplicitiesTexts.First());
						HasResult = false;
						Result = null;
						return;
					default:
						// Any kind not handled above throws instead of being silently accepted.
						throw new Exception("Unknown error type: " + stateValidation.Kind);
				}
			}
		}

		protected override HmiStateMappings GetStateMappings(IEnumerable<HmiStateMapping> mappings)
		{
			// A null sequence falls back to the default mappings.
			return new HmiStateMappings(mappings ?? HmiStateMappings.Default);
		}

		protected override IEnumerable<HmiStatesMappingView> GetStateMappingViews(HmiStateMappings stateMappings)
		{
			// Order indices follow enumeration position starting at 0, so the first mapping gets
			// 0.
			return (stateMappings ?? HmiStateMappings.Default).Select((mapping, index) => new HmiStatesMappingView(mapping, index));
		}
	}
}
