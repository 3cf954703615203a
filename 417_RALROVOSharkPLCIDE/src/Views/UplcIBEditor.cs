/*
 * Editor that Module registers under DefaultViewKey; it passes its target objects to the base
 * editor, whose item rows come from AssignedPropertiesUplcIBItemEditor.
 */
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views
{
    class UplcIBEditor : AssignedPropertiesEditor<AssignedPropertiesUplcIBItemEditor>
    {

        public const string DefaultViewKey = "AssignableProperties_uPLCInternalBus";

        public UplcIBEditor(object[] targets) : base(targets)
        { }

    }
}
