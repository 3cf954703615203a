/*
 * Gives VariableModel items a property-grid rule for the temporary Unit property; all other
 * properties get empty rules. The Unit value is shown in an editable view wrapped in a reset view.
 * Both editing and resetting write through
 * VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction, and a reset passes
 * PropertyDefinitionBase.UnsetValue as the value.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesVariableModel
    {
        #region VariableModelRulesGenerator

        private class VariableModelRulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(PropertyGridRulesTemporaryProperties.Unit))
                {
                    // The rule stays generic in T rather than fixing string, so it follows
                    // whatever value type the Unit property declares.
                    return new SimplePropertyGridRules<T>
                    {
                        Setter = (obj, value) => RALROVO.SharkPLC.IDE.Views.VariableBrowser.VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(PropertyGridRulesTemporaryProperties.Unit, obj, value),
                        View = new ResetPropertyViewWrapper<T>(new EditablePropertyViewWrapper<T>(new SimplePropertyView<T>(target, prop)), obj => RALROVO.SharkPLC.IDE.Views.VariableBrowser.VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(PropertyGridRulesTemporaryProperties.Unit, obj, PropertyDefinitionBase.UnsetValue), true)
                    };
                }
                return EmptyRules<T>();
            }
        }

        #endregion

        /// <summary>
        /// Registered by the VariableModel type rather than by a definition name string.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(VariableModel))]
        private static SimplePropertyGridPart m_VariableModelRulesGenerator = new VariableModelRulesGenerator();
    }
}
