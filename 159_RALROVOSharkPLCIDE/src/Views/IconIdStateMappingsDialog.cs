using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Views
{
	/// <summary>
	/// Icon dialog over StateMappingsDialogBase; the base gets true as its last argument, which the
	/// shorter parameter list does not expose.
	/// </summary>
	public class IconIdStateMappingsDialog<TMappings, TMapping, TMappingView>
		: StateMappingsDialogBase<TMappings, TMapping, TMappingView>
		where TMappings : StateMappings<TMapping>, new()
		where TMapping : class, IStateMapping, new()
		where TMappingView : StateMappingViewBase<TMapping>, new()
	{

		/// <summary>
		///     Creates a new <see cref="IconIdStateMappingsDialog{TMappings,TMapping,TMappingView}" />
		/// </summary>
		/// <param name="stateMappings">
		///     the <see cref="StateMappings{TMapping}" /> to edit
		/// </param>
		/// <param name="typeRanges">
		///     the range of state IDs a mapping may have
		/// </param>
		/// <param name="mappingTypes">
		///     the possible mapping types for the dialog's combo boxes
		/// </param>
		/// <param name="extraValidationMethod">
		///     extra validation method that is called additionally, when validation is performed
		/// </param>
		/// <param name="isDefaultValueVisible">
		///     whether mapping properties may be handled as default state mapping
		/// </param>
		/// <param name="isUnknownValueVisible">
		///     whether the unknown state has a visible row
		/// </param>
		public IconIdStateMappingsDialog(TMappings stateMappings, IEnumerable<TypeNumberRangeInfo> typeRanges,
			IEnumerable<StateMappingType> mappingTypes, Func<TMappings, ValidationResult> extraValidationMethod,
			bool isDefaultValueVisible, bool isUnknownValueVisible)
			: base(stateMappings, typeRanges, mappingTypes, extraValidationMethod, isDefaultValueVisible,
				isUnknownValueVisible, true)
		{
		}

		/// <summary>
		///     Validates the given <see cref="StateMappings{TMapping}" />
		/// </summary>
		/// <param name="stateMappings">
		///     the <see cref="StateMappings{TMapping}" /> to validate
		/// </param>
		protected override void ValidateStateMappings(TMappings stateMappings)
		{
			// We don't need to check for duplicate bitmaps
		}

	}
}
