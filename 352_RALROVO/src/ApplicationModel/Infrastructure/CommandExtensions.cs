using System.Linq;
using System.Windows.Input;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// Which commands run (written from 419's solution commands, which close, save or
    /// archive differently when called from within another command).
    /// </summary>
    public static class CommandExtensions
    {
        /// <summary>Whether any command is being executed through the manager.</summary>
        public static bool IsActiveAnyCommand(CommandManager manager)
        {
            return manager != null && manager.IsActiveAnyCommand();
        }

        /// <summary>Whether the code runs within a command context of that command.</summary>
        public static bool IsActive(RoutedCommand command)
        {
            return ActivityContext.Current.OfType<CommandContext>().Any(context => context.Command == command);
        }
    }
}
