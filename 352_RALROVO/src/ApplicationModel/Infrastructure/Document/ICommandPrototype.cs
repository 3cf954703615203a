/*
 * Creates an ICommand instance bound to the given target object.
 */
using System.Windows.Input;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public interface ICommandPrototype
    {
        ICommand GetCommandInstance(object target);
    }
}
