using System;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.Core.Extensions
{
    public static class CommandableExtensions
    {
        /// <summary>Runs the action once the context has ended (see ActivityContextExtensions.ContinueInContext).</summary>
        public static void Continue<T>(this T context, Action<T> action)
            where T : ActivityContextBase
        {
            context.ContinueInContext(action);
        }

        /// <summary>Whether the command's registered implementation can run with the parameter.</summary>
        public static bool CanInvoke(this RoutedCommand command, object parameter = null)
        {
            var implementation = GetImplementation(command);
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
                var implementation = GetImplementation(command);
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

        /// <summary>
        /// The target's own implementation of the command can run with the parameter (419 asks
        /// it of an item so): an item's as its definition assigns it (Item.CanInvoke); for another
        /// commandable target, its command attached to the routed command.
        /// </summary>
        public static bool CanInvoke(this object target, RoutedCommand command, object parameter)
        {
            if (target is Item item)
                return item.CanInvoke(command, parameter);
            var cmd = GetTargetCommand(target, command);
            return cmd != null && cmd.CanExecute(parameter);
        }

        /// <summary>
        /// Runs the target's own implementation of the command in a command context of its own and
        /// returns that context (an item's: Item.Invoke).
        /// </summary>
        public static CommandContext Invoke(this object target, RoutedCommand command, object parameter = null)
        {
            if (target is Item item)
                return item.Invoke(command, parameter);
            var manager = GlobalContext.CommandManager;
            var execution = manager.CreateExecuteContext(command, false);
            using (execution.Item1)
            {
                var cmd = GetTargetCommand(target, command);
                if (cmd != null && cmd.CanExecute(parameter))
                    cmd.Execute(parameter);
            }
            return execution.Item2;
        }

        /// <summary>
        /// (283's Create Global runs AddItem after its dialog): the command's implementations as they
        /// stand now serve its invocations for the rest of the current command context (a dialog shown meanwhile
        /// changes the lookup they are gathered from). Outside a command context it does nothing.
        /// </summary>
        public static void FreezeImplementation(this RoutedCommand command)
        {
            var context = CommandContext.Current;
            var current = GlobalContext.CommandManager.GetCommand(command) as Microsoft.Practices.Composite.Presentation.Commands.CompositeCommand;
            if (context == null || current == null)
                return;
            var frozen = new ApplicationModel.Infrastructure.CompositeCommand();
            foreach (var implementation in current.RegisteredCommands)
                frozen.RegisterCommand(implementation);
            context.Workspace[FrozenImplementationKey + command.Name] = frozen;
        }

        private const string FrozenImplementationKey = "FrozenImplementation.";

        /// <summary>The command's implementation frozen in the current command context, else the registered one.</summary>
        private static ICommand GetImplementation(RoutedCommand command)
        {
            return CommandContext.CurrentWorkspace.TryGetValue(FrozenImplementationKey + command.Name, out var frozen)
                ? (ICommand)frozen
                : GlobalContext.CommandManager.GetCommand(command);
        }

        private static ICommand GetTargetCommand(object target, RoutedCommand command)
        {
            var own = (target as RALROVO.ApplicationModel.ICommandable)?.Commands
                .FirstOrDefault(c => c is IRoutedCommandAttacheable a && a.Command == command);
            if (own != null || target == null)
                return own;
            // Else the implementation its definition assigns it, as an item's (371's debug scope:
            // Definition(typeof(DebugScope)))
            return DefinitionManager.Current.GetDefinition(target)?.AssignedCommands.OfType<IRoutedCommandAttacheable>()
                .Where(x => x.Command == command).OfType<ICommandPrototype>()
                .Select(x => x.GetCommandInstance(target)).FirstOrDefault();
        }
    }
}
