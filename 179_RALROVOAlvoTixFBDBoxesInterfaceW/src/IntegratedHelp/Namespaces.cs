// The editors import these two namespaces but use no type of them: the help resource classes
// (IntegratedHelp) and the macro namespace never came. The editors read the help through
// ResourceManagers by name and fall back to empty text when a help resource is missing.
namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp
{
}

namespace RALROVO.EvaluationEngine.Macro
{
}
