/*
 * Defines a computed, read-only property that reports whether a variable model is already
 * referenced by a history log.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using System;

using static RALROVO.Core.Extensions.DefferedExtensions;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	public static class HistoryTemporaryProperties
	{
		#region Temporary PropertyDefinitions

		/// <summary>
		/// The value is true only for a VariableModel with an existing reference that is used in
		/// history; anything else yields false, and setting it throws NotSupportedException.
		/// </summary>
		public static TemporaryPropertyDefinition<bool, object> UsedInHistoryLog =
			new TemporaryPropertyDefinition<bool, object>("Temporary.UsedInHistoryLog",
				model => model is VariableModel vm && vm.TryGetExistingRef(out VariableModelReference vref) && vref.IsUsedInHistory(),
				(x, y) => throw new NotSupportedException());

		#endregion Temporary PropertyDefinitions
	}
}
