/*
 * Holds a shared static table of Solutronic variable definitions, which starts empty.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Solutronic.Editor
{
    class SolutronicEditorDefinition
    {
        public static SolutronicVariableDefinition[] SolutronicVariablesDefinition =
            new SolutronicVariableDefinition[0];
    }
}
