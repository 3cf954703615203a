/*
 * Command with BeforeExecute, which returns a bool, and AfterExecute hooks taking the command
 * parameter.
 */
using System.Windows.Input;

namespace RALROVO.ApplicationModel.Infrastructure
{
    public interface IGuardedCommand : ICommand
    {
        bool BeforeExecute(object parameter);
        void AfterExecute(object parameter);
    }
}
