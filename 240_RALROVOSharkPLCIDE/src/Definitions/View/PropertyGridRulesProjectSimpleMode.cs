/*
 * Hides the ProjectKind property of project items in the property grid while simple mode is
 * current. Every other property, and ProjectKind in other modes, is left visible by this rule.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesProjectSimpleMode
    {
        [ItemDefinition]
        [Definition("project")]
        static SimplePropertyGridPart m_HidingPolicyDefinition = SimplePropertyGridPart.CreateHide((target, property) =>
        {
            if (GuiModesSimpleMode.SimpleMode.IsCurrent() && (property == ProjectProperties.ProjectKind)) return true;

            return false;
        });
    }
}
