using System;
using System.ComponentModel.Composition;

namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    /// <summary>
    /// Exports a method as a task body (a Delegate) under its task id, with the tasks it runs after;
    /// the base module registers it with the task manager (ITaskMetadata).
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class TaskAttribute : ExportAttribute
    {
        public TaskAttribute(string id, params string[] after)
            : this(id, false, after)
        {
        }

        public TaskAttribute(string id, bool serialized, params string[] dependsOn)
            : base(typeof(Delegate))
        {
            Id = id;
            Serialized = serialized;
            DependsOn = dependsOn ?? new string[0];
            File = string.Empty;
        }

        public TaskAttribute(string id, string pTaskDependsOn)
            : this(id, false, pTaskDependsOn)
        {
        }

        /// <summary>As above, with the source line the task stands at.</summary>
        public TaskAttribute(string id, string pTaskDependsOn, int line)
            : this(id, false, pTaskDependsOn)
        {
            Line = line;
        }

        public string Id { get; private set; }

        public bool Serialized { get; private set; }

        public string[] DependsOn { get; private set; }

        public string File { get; private set; }

        public int Line { get; private set; }
    }
}
