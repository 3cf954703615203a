/*
 * Defines the typed shapes of a task bundle. A definition names the start task and, when there is
 * a result, the task whose value becomes the bundle's result. Its CreateBundle factory builds the
 * matching generic TaskBundle. Parameter objects carry the cancellation token that the bundle
 * registers with in its constructor. Definitions without a result use Void as the result type, and
 * the typed bundle reads its Result from the subtask named by ResultTaskId.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.Core.Utility;
using RALROVO.Core.Logging;
using System.Threading;
using RALROVO.Core.Extensions;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// Marker type for "no result". The private constructor means no instance can be created from
    /// outside, so a Void result is always null.
    /// </summary>
    public class Void
    {
        Void() { }
    }

    public class TaskBundleParameters
    {
        public readonly CancellationToken CancellationToken;
        public TaskBundleParameters(CancellationToken token) { CancellationToken = token; }
        /// <summary>
        /// A default CancellationToken can never be cancelled, so bundles built with these
        /// parameters end only through their tasks.
        /// </summary>
        public TaskBundleParameters() { CancellationToken = new CancellationToken(); }
        /// <summary>
        /// Lets a plain CancellationToken be passed wherever parameters are expected, by wrapping
        /// it in a new instance.
        /// </summary>
        public static implicit operator TaskBundleParameters(CancellationToken token) { return new TaskBundleParameters(token); }
    }

    public abstract class TaskBundleDefinition
    {
        public string StartTaskId
        {
            get;
            private set;
        }
        public string ResultTaskId
        {
            get;
            private set;
        }
        public abstract bool HasResult
        {
            get;
        }
        public abstract Type ResultType { get; }
        internal TaskBundleDefinition(string starttask, string resulttask)
        {
            StartTaskId = starttask;
            // ResultTaskId is null for definitions without a result.
            ResultTaskId = resulttask;
        }

        internal abstract TaskBundle CreateBundle(int id, TaskBundleParameters parameters, IEnumerable<ActivityContextBase> contexts);
    }

    /// <summary>
    /// Shorthand that fixes both the result type and the remaining type argument to Void.
    /// </summary>
    public class TaskBundleDefinition<Tparameter> : TaskBundleDefinition<Tparameter, Void>
        where Tparameter : TaskBundleParameters
    {
        public TaskBundleDefinition(string starttask)
            : base(starttask)
        {
        }
    }

    public class TaskBundleDefinition<Tparameter, Targ> : TaskBundleDefinition<Tparameter, Void, Targ>
        where Tparameter: TaskBundleParameters
    {
        public override bool HasResult
        {
            get
            {
                return false;
            }
        }

        public override Type ResultType
        {
            get
            {
                return typeof(void);
            }
        }

        /// <summary>
        /// Passes null as the result task id, so Result never looks up a subtask for these
        /// definitions.
        /// </summary>
        public TaskBundleDefinition(string starttask)
            : base(starttask, null)
        {
        }
    }

    public class TaskBundleDefinition<Tparameter, Tresult, Targ> : TaskBundleDefinition
        where Tparameter: TaskBundleParameters
    {
        public override bool HasResult
        {
            get
            {
                return true;
            }
        }

        public override Type ResultType
        {
            get
            {
                return typeof(Tresult);
            }
        }

        public TaskBundleDefinition(string starttask, string resultTask)
            : base(starttask, resultTask)
        { }

        internal override TaskBundle CreateBundle(int id, TaskBundleParameters parameters, IEnumerable<ActivityContextBase> contexts)
        {
            // parameters must be an instance of Tparameter; otherwise the cast throws
            // InvalidCastException before the bundle is built.
            return new TaskBundle<Tparameter, Tresult>(id, this, (Tparameter)parameters, contexts);
        }
    }

    /// <summary>
    /// A Task that is collection of related tasks within a module
    /// </summary>
    public class TaskBundle<Tparameter, Tresult> : TaskBundle where Tparameter : TaskBundleParameters
    {
        public Tparameter Parameters { get; private set; }

        public Tresult Result
        {
            get
            {
                // Void results return without touching TaskMap. Otherwise the ResultTaskId must be
                // a key of TaskMap or the lookup throws. Task.Result blocks until that subtask
                // completes and rethrows its failure as an AggregateException.
                if (typeof(Tresult) == typeof(Void))
                    return default(Tresult);//Null value (i.e. void)
                else
                    return (Tresult)TaskMap[Definition.ResultTaskId].Task.Result.Value;
            }
        }



        protected override TaskBundleContext CreateActivityContext()
        {
            return new TaskBundleContext<Tparameter, Tresult>(this);
        }

        internal TaskBundle(int id, TaskBundleDefinition definition, Tparameter parameters, IEnumerable<ActivityContextBase> contexts)
            : base(id, definition, parameters, contexts)
        {
            Parameters = parameters;//store for easier/clearer access
        }
    }
}
