/*
 * Describes the units a bundle runs. A TaskDefinition wraps one delegate with its declared
 * dependencies, and its TaskList holds only itself. A MultiTaskDefinition combines several
 * TaskDefinitions, renames them with an index suffix and appends itself to the end of its
 * TaskList. Its generated Action gathers the children's results, flattened into one IEnumerable of
 * their common element type, or of object when the children disagree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Core.Utility;
using System.Reflection;

namespace RALROVO.ApplicationModel.Infrastructure
{
    public abstract class TaskDefinitionBase
    {
        public string Id { get; private set; }
        public string[] Dependencies { get; private set; }
        public string[] InvocationDependencies { get; protected set; }
        public Type ReturnType { get; protected set; }


        /// <summary>
        /// For a single task, just the task itself; for a composite, the children followed by the
        /// composite.
        /// </summary>
        public IEnumerable<TaskDefinitionBase> TaskList { get; protected set; }
        public bool AcceptsParameters { get; protected set; }
        public bool Serialized { get; protected set; }
        internal Delegate Action;//e.g. Action<>, Action<,>, or Func<>... 

        internal Func<object[], object[]> ParamConverters;

        public TaskDefinitionBase(Type returnType, string id, string[] deps, IEnumerable<TaskDefinitionBase> tasklist)
        {
            ReturnType = returnType;
            Id = id;
            TaskList = tasklist;
            Dependencies = deps;

            // Child ids get a position suffix: children "load" and "save" become "load 0" and
            // "save 1". This renames the child objects themselves.
            int index = 0;
            if (TaskList != null)
            {
                foreach (var task in TaskList)
                    task.Id = task.Id + " " + index++;

                // Throws if TaskList is empty; the return type becomes object when children mix
                // element types.
                ReturnType = GetElementType(TaskList.First().ReturnType);
                // A mixed ReturnType falls back to object, so child results are gathered as objects.
                ReturnType = TaskList.All(x => GetElementType(x.ReturnType) == ReturnType) ? ReturnType : typeof(object);
                // The composite waits on its children by their renamed ids.
                InvocationDependencies = TaskList.Select(x => x.Id).ToArray();

                //Setup the Action.
                if (ReturnType != typeof(void))
                {
                    // Binds ActionTemplate, closed over the common element type, to this instance,
                    // so the delegate has the same shape for every element type. Example: children
                    // returning int and int[] produce ActionTemplate<int> and a ReturnType of
                    // IEnumerable<int>.
                    Action = Delegate.CreateDelegate(
                        typeof(Func<Task<Option<object>>[], Option<object>>),
                        this,
                        GetType().GetMethod("ActionTemplate", BindingFlags.Instance | BindingFlags.NonPublic).MakeGenericMethod(new[] { ReturnType }));
                    ReturnType = typeof(IEnumerable<>).MakeGenericType(new Type[] { ReturnType });
                }
                else
                {
                    // Children that all return void give a composite whose Action yields an empty
                    // Option.
                    Action = (Func<Task<Option<object>>[], Option<object>>)ActionVoid;
                }
                // The composite comes last in its own TaskList.
                TaskList = TaskList.Concat(new TaskDefinitionBase[] { this });
            }
        }

        /// <summary>
        /// Unwraps one level: int[] and IEnumerable&lt;int&gt; both give int. List&lt;int&gt; is
        /// returned unchanged, because only the IEnumerable&lt;&gt; definition itself is matched.
        /// </summary>
        private Type GetElementType(Type t)
        {
            if (t.IsArray)
                return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                return t.GetGenericArguments()[0];
            return t;
        }

        protected Option<object> ActionTemplate<T>(Task<Option<object>>[] children)
        {
            // Reading x.Result blocks until each child has finished. A value that is not already
            // an IEnumerable<T> is wrapped in a one-element array, and an empty Option adds
            // nothing. Example: child results 1, [2, 3] and an empty Option give [1, 2, 3].
            return Option.Create<object>(children.Select((x) =>
            {
                if (x.Result.HasValue)
                {
                    if (!(x.Result.Value is IEnumerable<T>))
                        return new[] { (T)x.Result.Value };//Am array 1 long, cast to IEnumerable<T>
                    return (IEnumerable<T>)x.Result.Value;
                }
                else
                    return new T[] { };//empty array-ish
            }).SelectMany(y => (y)).ToArray());
        }


        protected Option<object> ActionVoid(Task<Option<object>>[] children)
        {
            return new Option<object>();
        }

        ///<summary>For debug purposes only.</summary>
        public override string ToString()
        {
            return Id;
        }
    }

    public class MultiTaskDefinition : TaskDefinitionBase
    {
        internal MultiTaskDefinition(Type returnType, string id, TaskDefinition[] td)
            : base(
                returnType, 
                id, 
                td.SelectMany(x => x.Dependencies).Distinct().ToArray(), 
                td.AsEnumerable()
            )
        { }
    }

    public class TaskDefinition : TaskDefinitionBase
    {
        public string File { get; protected set; }
        public int Line { get; protected set; }
        public TaskDefinition(Delegate taskBody, string id, bool serialized, string[] deps, string file, int line) :
            base(taskBody.Method.ReturnType, id, deps, null)
        {
            Serialized = serialized;
            Action = taskBody;
            // Holding only itself lets TaskBundle.Start treat a single task as its own start list.
            TaskList = Enumerable.Repeat(this, 1);

            InvocationDependencies = deps;

            var parraminfo = taskBody.Method.GetParameters();
            // AcceptsParameters is set only when the first parameter can take a
            // TaskBundleParameters instance.
            if (parraminfo.Length > 0 && typeof(TaskBundleParameters).IsAssignableFrom(parraminfo[0].ParameterType))
                AcceptsParameters = true;

            File = file;
            Line = line;
        }

        public override string ToString()
        {
            return Id + " at " + File + ":" + Line;
        }

    }
}
