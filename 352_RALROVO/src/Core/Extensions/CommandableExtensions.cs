using System;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;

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

        /// <summary>Whether the command's registered implementation can run with the parameter.</summary>
        public static bool CanInvoke(this RoutedCommand command, object parameter = null)
        {
            var implementation = GlobalContext.CommandManager.GetCommand(command);
            return implementation != null && implementation.CanExecute(parameter);
        }

        /// <summary>
        /// Runs the command's registered implementation in a command context of its own and returns
        /// that context: awaiting it resumes when the command, its asynchronous parts included, is
        /// done.
        /// </summary>
        public static CommandContext Invoke(this RoutedCommand command, object parameter = null)
        {
            var manager = GlobalContext.CommandManager;
            var registration = manager.Registrations.FirstOrDefault(r => r.Id == command);
            var execution = manager.CreateExecuteContext(command, registration != null && registration.SupportsCancellation);
            using (execution.Item1)
            {
                var implementation = manager.GetCommand(command);
                if (implementation != null)
                    implementation.Execute(parameter);
            }
            return execution.Item2;
        }

        /// <summary>Invoke when the command can run; else a command context that has already ended.</summary>
        public static CommandContext InvokeIfCan(this RoutedCommand command, object parameter = null)
        {
            if (command.CanInvoke(parameter))
                return command.Invoke(parameter);

            var execution = GlobalContext.CommandManager.CreateExecuteContext(command, false);
            execution.Item1.Dispose();
            return execution.Item2;
        }
    }
}
