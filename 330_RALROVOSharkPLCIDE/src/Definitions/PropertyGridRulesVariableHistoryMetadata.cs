/*
 * Controls editing of the history-import flag in the property grid for variables and FBD nodes.
 * The flag is editable only when the target resolves to a variable whose base type can be
 * imported, or when the flag is already set. Changes go through the undo helpers, so they can be
 * undone and redone.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	public static class PropertyGridRulesVariableHistoryMetadata
	{
		#region VariableHistoryMetadataRules

		public class VariableHistoryMetadataRules : SimplePropertyGridRulesGenerator
		{
			private Action<object> CreateResetPropertyDelegate<T>(PropertyDefinitionBase<T> prop)
			{
				return obj => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(prop, obj, PropertyDefinitionBase.UnsetValue);
			}

			private static bool ValidTypeForHistoryImport(object obj)
			{
				// An FbdNode is resolved to the variable model behind it. A node without one, or
				// any other object, ends up as null and returns false.
				var vm = obj switch
				{
					FbdNode f => f.GetVariableModel()?.Element,
					VariableModel x => x,
					_ => null
				};
				if(vm is not null)
				{
					// Only elementary, string or enumerated base types qualify; any other base
					// type returns false.
					var btype = vm.Type.GetTypeBaseType();
					return btype is ElementaryType or StringType or EnumeratedType;
				}
				return false;
			}

			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				if (prop.Equals(VariableHistoryMetadataProperties.HistoryImportProperty))
				{
					return new SimplePropertyGridRules<bool>()
					{
						Setter = (obj, value) =>
						{
							// Writing through the undo helper records the change, so it can be
							// undone and redone.
							VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(VariableHistoryMetadataProperties.HistoryImportProperty, obj, value);
						},
						WriteabilityPredicate = (obj) =>
						{
							// The second check keeps a flag that is already set writable even on
							// an unsuitable type, so it can still be cleared.
							return ValidTypeForHistoryImport(obj) || VariableHistoryMetadataProperties.GetHistoryImportDeferred(obj);
						}
					};
				}
				return EmptyRules<T>();
			}
		}

		[ItemDefinition()]
		[Definition(typeof(VariableModel))]
		[Definition(typeof(FbdNode))]
		static SimplePropertyGridPart m_VariableHistoryMetadataGridRules =
			new VariableHistoryMetadataRules();

		#endregion VariableHistoryMetadataRules
	}
}
