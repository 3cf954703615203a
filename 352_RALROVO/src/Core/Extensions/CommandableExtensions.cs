using System;
using RALROVO.ApplicationModel;

namespace RALROVO.Core.Extensions
{
    public static class CommandableExtensions
    {
        /// <summary>Runs the action once the context has ended (see ActivityContextExtensions.ContinueInContext).</summary>
        public static void Continue<T>(T context, Action<T> action)
            where T : ActivityContextBase
        {
            context.ContinueInContext(action);
        }
    }
}
