// The item type ids and lookup names the build commands use, which no part declares;
// written from their callers, with the strings the other modules use for the same ids
// (IsItem("controller"), WhereIsItem("project"), IsItem("terminal"), GlobalLookup["solution_items"]).
namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class CmxNames
    {
        public static class Item
        {
            public const string Project = "project";
            public const string Controller = "controller";
            public const string Terminal = "terminal";
        }

        public static class Items
        {
            public const string SolutionItems = "solution_items";
        }
    }
}
