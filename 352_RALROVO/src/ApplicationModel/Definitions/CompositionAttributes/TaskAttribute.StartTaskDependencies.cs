namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    // The form the SCADA export's tasks (156) are declared with, by name: the task (startTaskName:)
    // and the tasks it runs after (dependencies:, one or several). The trailing optional argument only keeps
    // these apart from the positional forms (id, after) and (id, pTaskDependsOn), which calls without names take.
    public partial class TaskAttribute
    {
        public TaskAttribute(string startTaskName, string[] dependencies, bool serialized = false)
            : this(startTaskName, serialized, dependencies)
        {
        }

        public TaskAttribute(string startTaskName, string dependencies, bool serialized = false)
            : this(startTaskName, serialized, dependencies)
        {
        }
    }
}
