/*
 * Holds the solution item key string that identifies DpTable templates.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class SolutionItemKeysSCADA
    {

        public const string DpTableTemplate = "dp_table_template";
    }
}
