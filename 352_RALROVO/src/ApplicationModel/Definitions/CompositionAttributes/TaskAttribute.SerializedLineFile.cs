namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    // The forms the history engine's (330) deploy tasks are declared with: serialized or not,
    // one or two tasks they run after, and the source line and file the task stands at; and 255's serialized
    // task after two tasks at a position in the scheduler's order (as TaskAttribute.SerializedLine.cs for one).
    public partial class TaskAttribute
    {
        public TaskAttribute(string id, bool serialized, string pTaskDependsOn, int line, string file)
            : this(id, serialized, pTaskDependsOn)
        {
            Line = line;
            File = file;
        }

        public TaskAttribute(string id, bool serialized, string pTaskDependsOn1, string pTaskDependsOn2, int line, string file)
            : this(id, serialized, pTaskDependsOn1, pTaskDependsOn2)
        {
            Line = line;
            File = file;
        }

        public TaskAttribute(string id, bool serialized, string parent1, string parent2, int schedulerPosition)
            : this(id, serialized, parent1, parent2)
        {
            Order = schedulerPosition;
        }
    }
}
