/*
 * Exposes the commands an object offers as an enumerable of ICommand.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace RALROVO.ApplicationModel
{
    public interface ICommandable
    {
        IEnumerable<ICommand> Commands { get; }
    }
}
