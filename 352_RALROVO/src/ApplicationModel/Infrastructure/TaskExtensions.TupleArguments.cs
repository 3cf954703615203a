using System;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// A bundle declared with Tuple&lt;T1, T2, T3, T4&gt; takes its four arguments in turn
    /// (419's LoadTask.InvokeLoadMany), as the Tuple&lt;T1&gt; form takes its one.
    /// </summary>
    public static partial class TaskExtensions
    {
        public static TaskBundle<Tparameter, Tresult> Invoke<Tparameter, Tresult, T1, T2, T3, T4>(this TaskBundleDefinition<Tparameter, Tresult, Tuple<T1, T2, T3, T4>> definition, Tparameter parameters, T1 argument1, T2 argument2, T3 argument3, T4 argument4)
            where Tparameter : TaskBundleParameters
        {
            var bundle = Create<Tparameter, Tresult>(definition, parameters, argument1, argument2, argument3, argument4);
            bundle.Start();
            return bundle;
        }

        /// <summary>
        /// A bundle declared with Tuple&lt;T1, T2&gt; started with its two arguments, its
        /// context to await (419's, 371's and 375's ValidateVariableCollectionTask calls).
        /// </summary>
        public static TaskBundleContext<Tparameter, Tresult> InvokeAsync<Tparameter, Tresult, T1, T2>(this TaskBundleDefinition<Tparameter, Tresult, Tuple<T1, T2>> definition, Tparameter parameters, T1 argument1, T2 argument2)
            where Tparameter : TaskBundleParameters
        {
            var bundle = Create<Tparameter, Tresult>(definition, parameters, argument1, argument2);
            bundle.Start();
            return bundle.AsActivity();
        }

        /// <summary>The Tuple&lt;T1, T2&gt; bundle started (424's configuration download after detection).</summary>
        public static TaskBundle<Tparameter, Tresult> Invoke<Tparameter, Tresult, T1, T2>(this TaskBundleDefinition<Tparameter, Tresult, Tuple<T1, T2>> definition, Tparameter parameters, T1 argument1, T2 argument2)
            where Tparameter : TaskBundleParameters
        {
            var bundle = Create<Tparameter, Tresult>(definition, parameters, argument1, argument2);
            bundle.Start();
            return bundle;
        }

        /// <summary>The Tuple&lt;T1, T2, T3, T4&gt; bundle started, its context to await (424's module address task).</summary>
        public static TaskBundleContext<Tparameter, Tresult> InvokeAsync<Tparameter, Tresult, T1, T2, T3, T4>(this TaskBundleDefinition<Tparameter, Tresult, Tuple<T1, T2, T3, T4>> definition, Tparameter parameters, T1 argument1, T2 argument2, T3 argument3, T4 argument4)
            where Tparameter : TaskBundleParameters
        {
            return definition.Invoke(parameters, argument1, argument2, argument3, argument4).AsActivity();
        }

        /// <summary>The Tuple&lt;T1, T2, T3&gt; bundle started, its context to await (375's time setup).</summary>
        public static TaskBundleContext<Tparameter, Tresult> InvokeAsync<Tparameter, Tresult, T1, T2, T3>(this TaskBundleDefinition<Tparameter, Tresult, Tuple<T1, T2, T3>> definition, Tparameter parameters, T1 argument1, T2 argument2, T3 argument3)
            where Tparameter : TaskBundleParameters
        {
            var bundle = Create<Tparameter, Tresult>(definition, parameters, argument1, argument2, argument3);
            bundle.Start();
            return bundle.AsActivity();
        }

        /// <summary>The Tuple&lt;T1, T2&gt; bundle built, not started (375's system log download).</summary>
        public static TaskBundle<Tparameter, Tresult> Build<Tparameter, Tresult, T1, T2>(this TaskBundleDefinition<Tparameter, Tresult, Tuple<T1, T2>> definition, Tparameter parameters, T1 argument1, T2 argument2)
            where Tparameter : TaskBundleParameters
        {
            return Create<Tparameter, Tresult>(definition, parameters, argument1, argument2);
        }
    }
}
