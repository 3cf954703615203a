namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    public partial class TaskAttribute
    {
        /// <summary>A serialized task after one task, with the source line it stands at (the deploy tasks of 255, 265, 315, 320, 323).</summary>
        public TaskAttribute(string id, bool serialized, string pTaskDependsOn, int line)
            : this(id, serialized, new[] { pTaskDependsOn })
        {
            Line = line;
        }
    }
}
