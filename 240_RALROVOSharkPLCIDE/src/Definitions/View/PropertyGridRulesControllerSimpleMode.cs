/*
 * Hides the five MetaUserText properties of controller items in the property grid while simple
 * mode is current. In any other mode this rule hides nothing.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ControllerProperties;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesControllerSimpleMode
    {
        [ItemDefinition]
        [Definition("controller")]
        static SimplePropertyGridPart m_HidingPolicyDefinition = SimplePropertyGridPart.CreateHide((target, property) =>
        {
            // The mode is checked each time the predicate runs, not once when the definition
            // loads.
            if (GuiModesSimpleMode.SimpleMode.IsCurrent())
            {
                if (property == MetaUserText1) return true;
                if (property == MetaUserText2) return true;
                if (property == MetaUserText3) return true;
                if (property == MetaUserText4) return true;
                if (property == MetaUserText5) return true;
            }
            // Any other property, and every property outside simple mode, is left visible by this
            // part.
            return false;
        });
    }
}
