namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    // The forms the build/deploy module's tasks (340) are declared with: the source line and
    // file the task stands at, with no, one or two tasks it runs after; and a task's order among the
    // others with the tasks it runs after (named arguments order:, after:).
    // The web editor's (393) tasks stand at their line after two, three or four tasks (the file optional).
    public partial class TaskAttribute
    {
        public TaskAttribute(string id, int line, string file)
            : this(id, false)
        {
            Line = line;
            File = file;
        }

        public TaskAttribute(string id, string pTaskDependsOn, int line, string file)
            : this(id, false, pTaskDependsOn)
        {
            Line = line;
            File = file;
        }

        public TaskAttribute(string id, string pTaskDependsOn1, string pTaskDependsOn2, int line, string file = "")
            : this(id, false, pTaskDependsOn1, pTaskDependsOn2)
        {
            Line = line;
            File = file;
        }

        public TaskAttribute(string id, string pTaskDependsOn1, string pTaskDependsOn2, string pTaskDependsOn3, int line, string file = "")
            : this(id, false, pTaskDependsOn1, pTaskDependsOn2, pTaskDependsOn3)
        {
            Line = line;
            File = file;
        }

        public TaskAttribute(string id, string pTaskDependsOn1, string pTaskDependsOn2, string pTaskDependsOn3, string pTaskDependsOn4, int line, string file = "")
            : this(id, false, pTaskDependsOn1, pTaskDependsOn2, pTaskDependsOn3, pTaskDependsOn4)
        {
            Line = line;
            File = file;
        }

        public TaskAttribute(string id, int order, params string[] after)
            : this(id, false, after)
        {
            Order = order;
        }

        public int Order { get; private set; }
    }
}
