/*
 * Carries a variable's name and type name as two settable strings.
 */
namespace RALROVO.SharkPLC.IDE.Views.StCodeEditor
{
    internal class VariableCompletionContent
    {
      public string Name { get; set; }
      public string TypeName { get; set; }
    }
}
