using System;

namespace RALROVO.ApplicationModel.Infrastructure
{
    // issue 17: written from its callers (419's rename setter and paste, 315's template paste).
    public static class CommandContextExtensions
    {
        /// <summary>
        /// Runs the action once the command context is done (disposed): at once when it already is.
        /// </summary>
        public static void AttachInContextPost(this CommandContext context, Action<CommandContext> action)
        {
            context.Disposed += ctx => action((CommandContext)ctx);
        }
    }
}
