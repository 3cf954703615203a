using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.Core.Extensions
{
    public static partial class TaskExtensions
    {
        /// <summary>
        /// A bundle already built (Build(parameters, argument)) started, its context to await
        /// (419's table export; 283's, 332's, 369's, 375's and 424's commands await their bundles so).
        /// </summary>
        public static TaskBundleContext<Tparameter, Tresult> InvokeAsync<Tparameter, Tresult>(this TaskBundle<Tparameter, Tresult> bundle)
            where Tparameter : TaskBundleParameters
        {
            bundle.Start();
            return bundle.AsActivity();
        }
    }
}
