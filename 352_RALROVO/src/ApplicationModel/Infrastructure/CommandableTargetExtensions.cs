using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// (written from its callers in 424 and 255: an editor asked to select an element, to open its
    /// port monitor): the target's own implementation of the command run when it can run with the parameter
    /// (CommandableExtensions.CanInvoke/Invoke on the target); else a command context that has already ended,
    /// as the routed command's InvokeIfCan gives.
    /// </summary>
    public static class CommandableTargetExtensions
    {
        public static CommandContext InvokeIfCan(this object target, RoutedCommand command, object parameter = null)
        {
            if (target.CanInvoke(command, parameter))
                return target.Invoke(command, parameter);

            var execution = GlobalContext.CommandManager.CreateExecuteContext(command, false);
            execution.Item1.Dispose();
            return execution.Item2;
        }
    }
}
