/*
 * Registers task and bundle definitions, checks them once into a dependency graph, and turns a
 * root task into a bundle of chained .NET tasks. Definitions can only be added before Initialize
 * runs. Initialize merges tasks that share an Id, links their dependencies, checks parameter and
 * return types, and then freezes the manager. BuildInvocation walks the cached ordering from a
 * root task and wraps each definition in a Task that waits on its dependencies' tasks. It returns
 * the bundle with its TaskMap filled in; root tasks are created here but not started.
 */
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.Core.Multithreading;
using RALROVO.Core.Utility;
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.ApplicationModel.Infrastructure
{
    [Export]
    public class TaskManager
    {
        private static readonly RalrovoTraceSource m_Trace = TraceManager.Get(typeof(TaskManager), "task", "debug");
        /// <summary>
        /// Every problem Initialize finds is written to this source before the matching exception
        /// is thrown.
        /// </summary>
        private static readonly RalrovoTraceSource m_OnModuleLoadedTrace = TraceManager.Get(typeof(TaskManager), "task", "onmodulechange", "debug");

        /// <summary>
        /// Static, so it is shared by all instances; Interlocked.Increment gives each built bundle
        /// a distinct id, starting at 1.
        /// </summary>
        private static int m_TaskCounter = 0;

        /// <summary>
        /// Raw registrations; several entries may share an Id and are merged in Initialize.
        /// </summary>
        private List<TaskDefinition> m_TaskList = new List<TaskDefinition>();
        private List<TaskBundleDefinition> m_BundleList = new List<TaskBundleDefinition>();

        /// <summary>
        /// Runs one task at a time, so continuations of definitions marked Serialized never overlap
        /// one another, even across bundles built by this manager.
        /// </summary>
        internal readonly TaskScheduler SerializingScheduler = new LimitedConcurrencyLevelTaskScheduler(1);

        /// <summary>
        /// Raised on the worker thread inside each non-multi task just before its action is
        /// invoked, with TaskInstance.Current already pointing at that task.
        /// </summary>
        public event EventHandler<TaskInstance> TaskStarting;
        /// <summary>
        /// Re-raised from the Starting event of every bundle that BuildInvocation returns.
        /// </summary>
        public event EventHandler<TaskBundle> TaskBundleStarting;

        /// <summary>
        /// Edges run from a dependency to its dependent; Initialize treats a false return from
        /// AddEdge as a cycle.
        /// </summary>
        private DependencyGraph<TaskDefinitionBase> m_Graph = new DependencyGraph<TaskDefinitionBase>();
        /// <summary>
        /// Invocation sequences keyed by start task id, filled lazily by GetOrdering.
        /// </summary>
        private Dictionary<string, TaskDefinitionBase[]> m_TaskInvocationSequence = new Dictionary<string, TaskDefinitionBase[]>();
        /// <summary>
        /// Null until Initialize; holds one entry per Id, either the single definition or a
        /// MultiTaskDefinition over all definitions with that Id.
        /// </summary>
        private Dictionary<string, TaskDefinitionBase> m_Tasks;
        private Dictionary<string, TaskBundleDefinition> m_Bundles;
        /// <summary>
        /// Set only at the end of a fully successful Initialize; after that both Register methods
        /// throw.
        /// </summary>
        private bool m_Initialized = false;
        private IDisposable m_ModulesChanged;

        protected TaskManager()
        {
            // Initialize runs on the UI thread for a modules-changed payload of false, and only
            // while the manager is still uninitialized.
            m_ModulesChanged = ApplicationEvents.ModulesChangedEvent.Subscribe(
                "Initializing taskmanager",
                x => Initialize(),
                ThreadOption.UIThread,
                x => x == false && m_Initialized == false);
        }

        public override string ToString()
        {
            // Lists each root task, meaning a task with no dependencies, with the ids in its
            // invocation sequence; m_Tasks must already be built.
            return (string.Join(Environment.NewLine,
                        from task in m_Tasks.Values
                        where task.Dependencies.Length == 0
                        select string.Format("[{0}\t->{1}\t\t{2}]",
                                task.Id,
                                Environment.NewLine,
                                string.Join(", ", from x in GetOrdering(task) select x.Id))));
        }

        /// <summary>
        /// Groups registrations by Id, wrapping groups of two or more in a MultiTaskDefinition, and
        /// then runs its checks in order: merged return types, dependency cycles, parameter
        /// matching, bundle names, bundle start and result tasks, and bundle result types. Each
        /// stage logs every problem it finds, then throws once. The graph stage needs the merged
        /// m_Tasks map first.
        /// </summary>
        public void Initialize()
        {
            //return if manager already initialized
            if (m_Initialized)
            {
                throw new NotSupportedException("manager has already been initialized");
            }

            //create multitasks and single-task map
            m_Tasks = (from task in m_TaskList
                       group task by task.Id into taskGroup
                       select new { Key = taskGroup.Key, Value = (TaskDefinitionBase)(taskGroup.ToArray().Length != 1 ? new MultiTaskDefinition(taskGroup.ToArray()[0].ReturnType, taskGroup.ToArray()[0].Id, taskGroup.ToArray()) : taskGroup.ToArray()[0]) })
                       .ToDictionary(k => k.Key, v => v.Value);

            //build dependency graph
            string msg = null;
            bool isInvalid = false;
            foreach (MultiTaskDefinition mtask in m_Tasks.Values.OfType<MultiTaskDefinition>())
            {
                // A null ReturnType on a merged task is reported as a return type mismatch,
                // listing the actions of its subtasks.
                bool hasCommonReturnType = mtask.ReturnType != null;
                isInvalid |= !hasCommonReturnType;
                if (!hasCommonReturnType)
                {
                    msg += Environment.NewLine + string.Format("return type mismatch for task {0}, subtasks\n\t{1}", mtask.Id, string.Join("\n\t", from x in mtask.TaskList select x.Action));
                    m_OnModuleLoadedTrace.TraceEvent(TraceEventType.Error, 0, msg);
                }
            }

            //return if some task contains return type mismatch
            if (isInvalid)
            {
                throw new InvalidOperationException(msg);
            }

            isInvalid = false;
            foreach (TaskDefinitionBase task in m_Tasks.Values)
            {
                foreach (string dependency in task.Dependencies)
                {
                    // Dependencies naming no registered Id are skipped here without error.
                    if (m_Tasks.ContainsKey(dependency))
                    {
                        bool hasAddedDependency = m_Graph.AddEdge(m_Tasks[dependency], task);
                        isInvalid |= !hasAddedDependency;
                        if (!hasAddedDependency)
                            m_OnModuleLoadedTrace.TraceEvent(TraceEventType.Error, 0, ToString());
                    }
                }
            }

            //return if the dependency graph contains cycles
            if (isInvalid)
            {
                throw new InvalidOperationException("there is an cycle among the task items");
            }

            isInvalid = false;
            // Only subtasks whose dependencies all resolve are checked. Dependencies returning
            // void are dropped. When AcceptsParameters is set, the first action parameter is
            // skipped because it receives the TaskBundleParameters. The remaining parameters pair
            // by position with the dependencies in declared order, and their counts must match.
            foreach (TaskDefinitionBase task in m_Tasks.Values)
            {
                foreach (var item in task.TaskList.OfType<TaskDefinition>())
                {
                    if (item.Dependencies.Count() != 0 && item.Dependencies.All(x => m_Tasks.ContainsKey(x)))
                    {
                        var dependencies = from x in item.Dependencies select m_Tasks[x] into t where t.ReturnType != typeof(void) select t;
                        var paramInfos = item.Action.Method.GetParameters().SkipWhile((x, i) => item.AcceptsParameters && i == 0);
                        // A parameter also matches through its element type: a dependency
                        // returning string satisfies a string[] or IEnumerable<string> parameter.
                        if (!paramInfos.Zip(dependencies, (p, a) => p.ParameterType.IsAssignableFrom(a.ReturnType) || GetElementType(p.ParameterType).IsAssignableFrom(a.ReturnType)).All(x => x)
                            || paramInfos.Count() != dependencies.Count())
                        {
                            isInvalid = true;
                            msg = Environment.NewLine + string.Format("parameter mismatch for task {0}", task.Id);
                            m_OnModuleLoadedTrace.TraceEvent(TraceEventType.Error, 0, msg);
                        }
                        else
                        {
                            // One converter per position: identity when the parameter type accepts
                            // the value directly, otherwise wrap it in a one-element array of the
                            // dependency's return type, so "abc" becomes a string[] holding "abc".
                            var convertersArr = paramInfos.Zip(dependencies, (p, a) => p.ParameterType.IsAssignableFrom(a.ReturnType) ? new Func<object, object>(x => x) : (GetElementType(p.ParameterType).IsAssignableFrom(a.ReturnType) ? new Func<object, object>(x => { var y = Array.CreateInstance(a.ReturnType, 1); y.SetValue(x, 0); return y; }) : null)).ToArray();
                            // Rewrites the given array in place; BuildInvocation passes it the
                            // values of dependency results that have a value, which line up with
                            // these converters.
                            item.ParamConverters = x =>
                                {
                                    for (int i = 0; i < x.Length; i++)
                                    {
                                        x[i] = convertersArr[i](x[i]);
                                    }
                                    return x;
                                };
                        }
                    }
                }
            }
            //return if some subtask doesn't match by parameter list to its declared dependencies's return types
            if (isInvalid)
            {
                throw new InvalidOperationException("some tasks doesn't match in parameters to return values of their declared dependencies" + msg);
            }

            // Bundles are keyed by StartTaskId, so duplicates are rejected before ToDictionary
            // would throw on them.
            if ((from x in m_BundleList select x.StartTaskId).Distinct().Count() != m_BundleList.Count)
                throw new InvalidOperationException("multiple bundles of the same name exist");

            m_Bundles = m_BundleList.ToDictionary(x => x.StartTaskId);
            isInvalid = false;
            foreach (var item in m_BundleList)
            {
                // A bundle's start task must exist, and so must its result task when HasResult is
                // set.
                if (!m_Tasks.ContainsKey(item.StartTaskId) || (item.HasResult && !m_Tasks.ContainsKey(item.ResultTaskId)))
                {
                    isInvalid = true;
                    msg += Environment.NewLine + string.Format("bundle [{0}] doesn't have associated existing start or result subtask", item.StartTaskId);
                    m_OnModuleLoadedTrace.TraceEvent(TraceEventType.Error, 0, msg);
                }
            }
            if (isInvalid)
                throw new InvalidOperationException(msg);

            isInvalid = false;
            foreach (var item in m_BundleList)
            {
                if (item.HasResult)
                {
                    TaskDefinitionBase result = m_Tasks[item.ResultTaskId];
                    // The bundle's declared ResultType must accept what its result task returns.
                    if (!item.ResultType.IsAssignableFrom(result.ReturnType))
                    {
                        isInvalid = true;
                        msg += Environment.NewLine + string.Format("bundle [{0}] return type is not assignable from return type of its associated result task", item.StartTaskId);
                        m_OnModuleLoadedTrace.TraceEvent(TraceEventType.Error, 0, msg);
                    }
                }
            }
            if (isInvalid)
                throw new InvalidOperationException(msg);

            m_Initialized = true;
        }

        private Type GetElementType(Type t)
        {
            // Examples: int[] gives int, IEnumerable<string> gives string, and List<int> stays
            // List<int> because only IEnumerable<> itself is unwrapped.
            return t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>) ? t.GetGenericArguments()[0] : t;
        }

        public TaskDefinitionBase GetTaskDefinition(string tid)
        {
            // Unknown ids throw KeyNotFoundException; calling this before Initialize fails because
            // the map is still null.
            return m_Tasks[tid];
        }

        public TaskBundleDefinition GetBundleDefinition(string tid)
        {
            return m_Bundles[tid];
        }

        public IEnumerable<TaskDefinitionBase> GetOrdering(TaskDefinitionBase t)
        {
            // The graph's ordering from the merged task is flattened through each entry's
            // TaskList, then stored under the task id so later calls reuse the same array.
            return m_TaskInvocationSequence.GetCreate(t.Id, () => m_Graph.GetOrdering(m_Tasks[t.Id]).SelectMany(x => x.TaskList).ToArray()).AsEnumerable();
        }

        public void RegisterTask(TaskDefinition task)
        {
            // Registration is closed once Initialize has succeeded.
            if (m_Initialized)
                throw new InvalidOperationException();

            m_TaskList.Add(task);
        }

        public void RegisterBundle(TaskBundleDefinition bundle)
        {
            if (m_Initialized)
                throw new InvalidOperationException();

            m_BundleList.Add(bundle);
        }

        public TaskBundle BuildInvocation(string startSubtaskId, CancellationToken ct, params object[] otherparameters)
        {
            // Wraps the token in a fresh TaskBundleParameters.
            return BuildInvocation(startSubtaskId, new TaskBundleParameters(ct), otherparameters);
        }

        /// <summary>
        /// Builds, without starting any root task, a Task for each definition in the start task's
        /// sequence and returns the bundle that owns them. otherparameters reach only root actions.
        /// </summary>
        public TaskBundle BuildInvocation(string startSubtaskId, TaskBundleParameters parameters, params object[] otherparameters)
        {
            TaskDefinitionBase startTask = m_Tasks[startSubtaskId];
            TaskBundleDefinition bundle = m_Bundles.ContainsKey(startSubtaskId) ? m_Bundles[startSubtaskId] : null;
            // Only root tasks can start a bundle.
            if (startTask.Dependencies.Length != 0)
            {
                throw new ArgumentException();
            }
            // Supporting activity contexts are captured on the calling thread and handed to the
            // bundle.
            var supportingCtx = ActivityContext.Supporting(ActivityContext.Current).ToArray();
            Dictionary<string, TaskInstance> taskmap = new Dictionary<string, TaskInstance>();
            int taskid = Interlocked.Increment(ref m_TaskCounter);
            TaskBundle taskbundle = bundle != null ? bundle.CreateBundle(taskid, parameters, supportingCtx) : new TaskBundle(taskid, null, parameters, supportingCtx);
            // taskmap lookups below require every dependency to appear earlier in this sequence
            // than its dependents.
            foreach (TaskDefinitionBase orderedTask in GetOrdering(startTask))
            {
                // Captured by the delegate and assigned below once the Task exists; by then no
                // delegate has run, because roots are unstarted and continuations wait on them.
                TaskInstance taskinstance = null;
                var hasreturnval = orderedTask.Action.Method.ReturnType != typeof(void);
                Func<Task<Option<object>>[], Option<object>> commonDelegate = taskDependenciesResults =>
                {
                    // The previous current instance is saved so the finally block can restore it
                    // on this thread.
                    var oldTaskInstance = TaskInstance.CurrentInternal;
                    TaskInstance.CurrentInternal = taskinstance;
                    var ctxt = ActivityContext.MakeCurrent(taskinstance.Contexts);
                    try
                    {
                        TaskInstance.Current.m_StartTime = Stopwatch.GetTimestamp();
                        var taskStarting = TaskStarting;
                        if (taskStarting != null)
                            taskStarting(this, TaskInstance.Current);

                        object retobj = null;
                        // A null argument marks a root task, which receives the caller's
                        // otherparameters, preceded by the bundle parameters when
                        // AcceptsParameters is set.
                        if (taskDependenciesResults == null)
                        {
                            retobj = orderedTask.AcceptsParameters ? orderedTask.Action.DynamicInvoke(Enumerable.Repeat<object>(parameters, 1).Concat(otherparameters).ToArray()) :
                                            orderedTask.Action.DynamicInvoke(otherparameters);
                        }
                        else
                        {
                            // Results without a value, from void dependencies, are filtered out,
                            // which matches the void filter in Initialize so the converter
                            // positions line up.
                            retobj = orderedTask.Action.DynamicInvoke(
                                    orderedTask.AcceptsParameters ? Enumerable.Repeat(parameters, 1).Concat(orderedTask.ParamConverters(taskDependenciesResults.Where(ytask => ytask.Result.HasValue != false).Select(ytask => ytask.Result.Value).ToArray())).ToArray() :
                                                orderedTask.ParamConverters(taskDependenciesResults.Where(ytask => ytask.Result.HasValue != false).Select(ytask => ytask.Result.Value).ToArray()));
                        }
                        TaskInstance.Current.OperationResult = TaskOperationResult.Succeeded;
                        // Void actions return an empty Option, which dependents then filter out.
                        return
                            hasreturnval ? Option.Create(retobj) : default(Option<object>);
                    }
                    catch (MemberAccessException) { throw; }
                    catch (TargetInvocationException)
                    {
                        // Exceptions thrown by the action itself arrive from DynamicInvoke wrapped
                        // in TargetInvocationException.
                        TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
                        throw;
                    }
                    catch (Exception)
                    {
                        TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
                        throw;
                    }
                    finally
                    {
                        // Runs after success and failure alike, so completion always ends at 100.
                        TaskInstance.Current.CompletionStatus = 100;
                        TaskInstance.CurrentInternal = oldTaskInstance;
                        ctxt.Dispose();
                    }
                };

                Task<Option<object>> task;

                if (orderedTask is MultiTaskDefinition)
                {
                    // For a merged task, its Action itself is the continuation over all dependency
                    // tasks; it gets no cancellation token or serializing scheduler, and none of
                    // the setup in commonDelegate.
                    task = Task.Factory.ContinueWhenAll(orderedTask.InvocationDependencies.Select(y => taskmap[y].Task).ToArray(), (Func<Task<Option<object>>[], Option<object>>)orderedTask.Action);
                }
                else if (orderedTask.Dependencies.Length == 0)
                {
                    // Root tasks are created unstarted and carry the bundle's cancellation token.
                    task = new Task<Option<object>>(() => commonDelegate(null), parameters.CancellationToken);
                }
                else
                {
                    // Dependents run once every dependency task completes, on the one-at-a-time
                    // scheduler when Serialized is set.
                    task = Task.Factory.ContinueWhenAll(orderedTask.InvocationDependencies.Select(y => taskmap[y].Task).ToArray(), commonDelegate, parameters.CancellationToken, TaskContinuationOptions.None, orderedTask.Serialized ? SerializingScheduler : TaskScheduler.Default);
                }

                taskinstance = new TaskInstance(taskbundle, orderedTask, task);
                // Add throws if the same Id appears twice in the sequence.
                taskmap.Add(orderedTask.Id, taskinstance);
            }

            taskbundle.TaskMap = taskmap;
            taskbundle.StartTask = startTask;
            // Each bundle forwards its Starting event through this manager's TaskBundleStarting,
            // with the manager as sender.
            taskbundle.Starting += (s, args) =>
            {
                var bundleStarting = TaskBundleStarting;
                if (bundleStarting != null)
                    bundleStarting(this, args);
            };

            return taskbundle;
        }
    }
}
