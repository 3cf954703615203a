/*
 * Attaches a length warning to a controller's history runtime id in the property grid; every other
 * property gets empty rules.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using System;
using System.ComponentModel;

using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	static class PropertyGridRulesControllerHistoryRules
	{
		#region ControllerHistoryRules

		public class ControllerHistoryRules : SimplePropertyGridRulesGenerator
		{
			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				if (prop.Equals(HistoryLogProperties.RuntimeId))
				{
					return new SimplePropertyGridRules<string>
					{
						Validation = (x, value) =>
						{
							// A null value passes because the null-conditional comparison is
							// false, and a 32-character id triggers the warning, which is returned
							// rather than thrown.
							if (value?.Length > 31)
								return new WarningException(_("Value should not exceed 31 characters"));

							return null;
						}
					};
				}
				return EmptyRules<T>();
			}
		}

		/// <summary>
		/// These attributes register the generator as a property grid part for items of the
		/// "controller" definition.
		/// </summary>
		[ItemDefinition]
		[Definition("controller")]
		static SimplePropertyGridPart m_ControllerHistoryRules =
			new ControllerHistoryRules();

		#endregion ControllerHistoryRules
	}
}
