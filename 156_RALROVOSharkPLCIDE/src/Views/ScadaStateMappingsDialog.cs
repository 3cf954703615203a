using System;
using System.Collections.Generic;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Views;

/// <summary>
/// Control for editing a list of scada state mappings
/// </summary>
public class ScadaStateMappingsDialog<TMappings, TMapping, TMappingView>
	: StateMappingsDialogBase<TMappings, TMapping, TMappingView>
	where TMappings : StateMappings<TMapping>, new()
	where TMapping : class, IStateMapping, new()
	where TMappingView : StateMappingViewBase<TMapping>, new()
{
	/// <param name="stateMappings">Initial values</param>
	/// <param name="typeRanges">Available type number ranges</param>
	/// <param name="mappingTypes">Mapping types this dialog supports</param>
	/// <param name="extraValidationMethod">Extra validation method a <see cref="StateMappings{TStateMapping}"/> must pass to be accepted</param>
	/// <param name="isDefaultValueVisible">visible</param>
	/// <param name="isUnknownValueVisible">visible</param>
	public ScadaStateMappingsDialog(TMappings stateMappings, IEnumerable<TypeNumberRangeInfo> typeRanges, IEnumerable<StateMappingType> mappingTypes, Func<TMappings, ValidationResult> extraValidationMethod, bool isDefaultValueVisible, bool isUnknownValueVisible) : base(stateMappings, typeRanges, mappingTypes, extraValidationMethod, isDefaultValueVisible, isUnknownValueVisible, true)
	{
	}

	/// <summary>
	/// Validates the state mappings
	/// </summary>
	protected override void ValidateStateMappings(TMappings stateMappings)
	{
		// No generic validation possible here.
	}
}
