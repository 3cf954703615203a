using System;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using Void = RALROVO.ApplicationModel.Infrastructure.Void;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// How the modules start a task bundle, written from their callers (the build, deploy, upload,
    /// debug and refactoring commands: bundle.Build(parameters[, argument]) then Start/Join,
    /// bundle.Invoke(...) giving the running bundle, await bundle.InvokeAsync(...) giving its context,
    /// TaskExtensions.Invoke&lt;Tparameter, Tresult, Targ&gt;(bundle, parameters, argument) in the static form).
    /// The argument is what the bundle's start task takes after the parameters: a bundle declared with
    /// Tuple&lt;T1&gt; takes a T1, one with Void takes none. The bundle is made by the task manager
    /// (TaskManager.BuildInvocation over the bundle's start task, the definition registered with [TaskBundle]).
    /// </summary>
    public static partial class TaskExtensions
    {
        static TaskBundle<Tparameter, Tresult> Create<Tparameter, Tresult>(TaskBundleDefinition definition, Tparameter parameters, params object[] arguments)
            where Tparameter : TaskBundleParameters
        {
            return (TaskBundle<Tparameter, Tresult>)GlobalContext.TaskManager.BuildInvocation(definition.StartTaskId, parameters, arguments);
        }

        #region Build: the bundle, not started

        public static TaskBundle<Tparameter, Tresult> Build<Tparameter, Tresult>(this TaskBundleDefinition<Tparameter, Tresult, Void> definition, Tparameter parameters)
            where Tparameter : TaskBundleParameters
        {
            return Create<Tparameter, Tresult>(definition, parameters);
        }

        public static TaskBundle<Tparameter, Tresult> Build<Tparameter, Tresult, Targ>(this TaskBundleDefinition<Tparameter, Tresult, Targ> definition, Tparameter parameters, Targ argument)
            where Tparameter : TaskBundleParameters
        {
            return Create<Tparameter, Tresult>(definition, parameters, argument);
        }

        public static TaskBundle<Tparameter, Tresult> Build<Tparameter, Tresult, T1>(this TaskBundleDefinition<Tparameter, Tresult, Tuple<T1>> definition, Tparameter parameters, T1 argument)
            where Tparameter : TaskBundleParameters
        {
            return Create<Tparameter, Tresult>(definition, parameters, argument);
        }

        #endregion

        #region Invoke: the bundle, started

        public static TaskBundle<Tparameter, Tresult> Invoke<Tparameter, Tresult>(this TaskBundleDefinition<Tparameter, Tresult, Void> definition, Tparameter parameters)
            where Tparameter : TaskBundleParameters
        {
            var bundle = definition.Build(parameters);
            bundle.Start();
            return bundle;
        }

        public static TaskBundle<Tparameter, Tresult> Invoke<Tparameter, Tresult, Targ>(this TaskBundleDefinition<Tparameter, Tresult, Targ> definition, Tparameter parameters, Targ argument)
            where Tparameter : TaskBundleParameters
        {
            var bundle = definition.Build(parameters, argument);
            bundle.Start();
            return bundle;
        }

        public static TaskBundle<Tparameter, Tresult> Invoke<Tparameter, Tresult, T1>(this TaskBundleDefinition<Tparameter, Tresult, Tuple<T1>> definition, Tparameter parameters, T1 argument)
            where Tparameter : TaskBundleParameters
        {
            var bundle = definition.Build(parameters, argument);
            bundle.Start();
            return bundle;
        }

        #endregion

        #region InvokeAsync: the started bundle's context, to await

        public static TaskBundleContext<Tparameter, Tresult> InvokeAsync<Tparameter, Tresult>(this TaskBundleDefinition<Tparameter, Tresult, Void> definition, Tparameter parameters)
            where Tparameter : TaskBundleParameters
        {
            return definition.Invoke(parameters).AsActivity();
        }

        public static TaskBundleContext<Tparameter, Tresult> InvokeAsync<Tparameter, Tresult, Targ>(this TaskBundleDefinition<Tparameter, Tresult, Targ> definition, Tparameter parameters, Targ argument)
            where Tparameter : TaskBundleParameters
        {
            return definition.Invoke(parameters, argument).AsActivity();
        }

        public static TaskBundleContext<Tparameter, Tresult> InvokeAsync<Tparameter, Tresult, T1>(this TaskBundleDefinition<Tparameter, Tresult, Tuple<T1>> definition, Tparameter parameters, T1 argument)
            where Tparameter : TaskBundleParameters
        {
            return definition.Invoke(parameters, argument).AsActivity();
        }

        #endregion

        /// <summary>The context of a started bundle (its activity, to continue or await on).</summary>
        public static TaskBundleContext<Tparameter, Tresult> AsActivity<Tparameter, Tresult>(this TaskBundle<Tparameter, Tresult> bundle)
            where Tparameter : TaskBundleParameters
        {
            return (TaskBundleContext<Tparameter, Tresult>)bundle.BundleActivityContext;
        }

        /// <summary>The context of a started bundle of any kind (419 awaits its save bundles so).</summary>
        public static TaskBundleContext AsActivity(this TaskBundle bundle)
        {
            return bundle.BundleActivityContext;
        }

        /// <summary>Whether a task of the running task's bundle has failed.</summary>
        public static bool SomeFailed(this TaskInstance task)
        {
            return task.ParentBundle.SomeFailed();
        }

        /// <summary>Whether a task of the bundle has failed (419 checks its save bundles so).</summary>
        public static bool SomeFailed(this TaskBundle bundle)
        {
            return bundle.Subtasks.Any(x => x.OperationResult == TaskOperationResult.Failed);
        }

        /// <summary>Marks the running task failed when the condition holds.</summary>
        public static void SetFailedIf(this TaskInstance task, bool condition)
        {
            if (condition)
                task.OperationResult = TaskOperationResult.Failed;
        }
    }
}
